// Stand-in for LeanCloud (the LeanCloud storage client): where the objects are kept, under Application.persistentDataPath/.leancloud/:
//   <ClassName>/<objectId>.json   one object: objectId, createdAt, updatedAt and its fields
//                                 (pointers {"__type":"Pointer","className","objectId"}, files {"__type":"File","objectId"},
//                                  dates {"__type":"Date","iso"})
//   _File/<objectId>.json         a file's record (name, url, size); its bytes in files/<objectId>/<name>
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace LeanCloud.Storage
{
    internal static class LCStore
    {
        internal const string fileClass = "_File";
        internal const string userClass = "_User";
        const int objectNotFound = 101;

        static readonly object gate = new object();
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        static string root => Path.Combine(Application.persistentDataPath, ".leancloud");
        internal static string ClassFolder(string className) => Path.Combine(root, className);
        static string ObjectFile(string className, string id) => Path.Combine(ClassFolder(className), id + ".json");
        static string FileFolder(string id) => Path.Combine(root, "files", id);

        // The client's calls are asynchronous; here the work is done at once and the task carries its result or error.
        internal static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static LCObject Create(string className, string objectId = null)
        {
            LCObject obj = className == fileClass ? new LCFile() : className == userClass ? new LCUser() : new LCObject(className);
            obj.ObjectId = objectId;
            return obj;
        }

        internal static void Save(LCObject obj)
        {
            lock (gate)
            {
                foreach (var nested in obj.data.Values.SelectMany(Nested).Where(x => x != obj && x.ObjectId == null))
                    Save(nested);

                var now = DateTime.UtcNow;
                now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerMillisecond));
                JObject json;
                if (obj.ObjectId == null)
                {
                    obj.ObjectId = Guid.NewGuid().ToString("N").Substring(0, 24);
                    obj.CreatedAt = now;
                    json = new JObject();
                }
                else
                {
                    json = Load(obj.ClassName, obj.ObjectId) ?? throw new LCException(objectNotFound, $"Object not found: {obj.ClassName} {obj.ObjectId}");
                    obj.CreatedAt = Date(json["createdAt"]);
                }
                obj.UpdatedAt = now;

                if (obj is LCFile file && file.bytes != null)
                {
                    var name = Path.GetFileName(file.Name ?? "");
                    var path = Path.Combine(FileFolder(obj.ObjectId), name.Length > 0 ? name : "file");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, file.bytes);
                    file.Url = new Uri(Path.GetFullPath(path));
                    file["url"] = file.Url.AbsoluteUri;
                    file["size"] = file.bytes.LongLength;
                }

                foreach (var kv in obj.data)
                    json[kv.Key] = Encode(kv.Value);
                json["objectId"] = obj.ObjectId;
                json["createdAt"] = Iso(obj.CreatedAt);
                json["updatedAt"] = Iso(now);
                Directory.CreateDirectory(ClassFolder(obj.ClassName));
                File.WriteAllText(ObjectFile(obj.ClassName, obj.ObjectId), json.ToString());
            }
        }

        static IEnumerable<LCObject> Nested(object value) =>
            value is LCObject obj ? new[] { obj }
            : value is IDictionary dict ? dict.Values.Cast<object>().SelectMany(Nested)
            : value is IEnumerable list && !(value is string) ? list.Cast<object>().SelectMany(Nested)
            : Enumerable.Empty<LCObject>();

        internal static bool Delete(LCObject obj)
        {
            if (obj?.ObjectId == null) return false;
            lock (gate)
            {
                var path = ObjectFile(obj.ClassName, obj.ObjectId);
                var existed = File.Exists(path);
                File.Delete(path);
                if (obj is LCFile && Directory.Exists(FileFolder(obj.ObjectId)))
                    Directory.Delete(FileFolder(obj.ObjectId), true);
                return existed;
            }
        }

        internal static JObject Load(string className, string id)
        {
            var path = ObjectFile(className, id);
            lock (gate) return File.Exists(path) ? JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), settings) : null;
        }

        internal static List<JObject> LoadAll(string className)
        {
            lock (gate)
            {
                var folder = ClassFolder(className);
                if (!Directory.Exists(folder)) return new List<JObject>();
                return Directory.GetFiles(folder, "*.json")
                    .Select(x => JsonConvert.DeserializeObject<JObject>(File.ReadAllText(x), settings))
                    .ToList();
            }
        }

        // Builds an object from its record; pointers named in `include` are fetched, other pointers hold their id only.
        internal static LCObject Build(string className, JObject json, ICollection<string> include = null, ICollection<string> select = null)
        {
            var obj = Create(className, (string)json["objectId"]);
            Fill(obj, json, include, select);
            return obj;
        }

        static void Fill(LCObject obj, JObject json, ICollection<string> include = null, ICollection<string> select = null)
        {
            obj.CreatedAt = Date(json["createdAt"]);
            obj.UpdatedAt = Date(json["updatedAt"]);
            foreach (var p in json.Properties())
            {
                if (p.Name == "objectId" || p.Name == "createdAt" || p.Name == "updatedAt") continue;
                if (select != null && select.Count > 0 && !select.Contains(p.Name)) continue;
                obj.data[p.Name] = Decode(p.Value, include?.Contains(p.Name) == true);
            }
            if (obj is LCFile file && file["url"] is string url)
                file.Url = new Uri(url);
        }

        internal static object Decode(JToken token, bool fetch = false)
        {
            switch (token)
            {
                case JArray array:
                    return array.Select(x => Decode(x, fetch)).ToList();
                case JObject json when (string)json["__type"] == "Pointer" || (string)json["__type"] == "File":
                    var className = (string)json["__type"] == "File" ? fileClass : (string)json["className"];
                    var obj = Create(className, (string)json["objectId"]);
                    var record = fetch || obj is LCFile ? Load(className, obj.ObjectId) : null;
                    if (record != null) Fill(obj, record);
                    return obj;
                case JObject json when (string)json["__type"] == "Date":
                    return Date(json["iso"]);
                case JObject json:
                    return json.Properties().ToDictionary(x => x.Name, x => Decode(x.Value));
                case JValue value when value.Type == JTokenType.Integer:
                    var n = Convert.ToInt64(value.Value);
                    return n >= int.MinValue && n <= int.MaxValue ? (object)(int)n : n;
                case JValue value:
                    return value.Value;
                default:
                    return null;
            }
        }

        static JToken Encode(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case LCFile file:
                    return new JObject { ["__type"] = "File", ["objectId"] = file.ObjectId };
                case LCObject obj:
                    return new JObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
                case DateTime date:
                    return new JObject { ["__type"] = "Date", ["iso"] = Iso(date) };
                case string s:
                    return s;
                case IDictionary dict:
                    var json = new JObject();
                    foreach (DictionaryEntry kv in dict) json[kv.Key.ToString()] = Encode(kv.Value);
                    return json;
                case IEnumerable list:
                    return new JArray(list.Cast<object>().Select(Encode));
                default:
                    return JToken.FromObject(value);
            }
        }

        static string Iso(DateTime date) => date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        static DateTime Date(JToken token) =>
            token?.Type == JTokenType.String ? DateTime.Parse((string)token, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal) : default;
    }
}
