// Stand-in for LeanCloud (the LeanCloud storage client, LeanCloud.Storage): LCObject, LCFile and LCUser.
// No server is contacted: objects are kept as JSON files under Application.persistentDataPath/.leancloud/ (see LCStore.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LeanCloud.Storage
{
    public class LCObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public string ClassName { get; }
        public string ObjectId { get; internal set; }
        public DateTime CreatedAt { get; internal set; }
        public DateTime UpdatedAt { get; internal set; }

        public LCObject(string className)
        {
            ClassName = className;
        }

        public static LCObject CreateWithoutData(string className, string objectId) => LCStore.Create(className, objectId);

        public object this[string key]
        {
            get => data.TryGetValue(key, out var value) ? value : null;
            set => data[key] = value;
        }

        public Task<LCObject> Save() => LCStore.Run(() =>
        {
            LCStore.Save(this);
            return this;
        });

        public Task Delete() => LCStore.Run(() => LCStore.Delete(this));

        public static Task DeleteAll(IEnumerable<LCObject> objects) => LCStore.Run(() =>
        {
            foreach (var obj in objects.ToList())
                LCStore.Delete(obj);
            return true;
        });
    }

    public class LCFile : LCObject
    {
        internal byte[] bytes;

        public string Name => this["name"] as string;
        public Uri Url { get; internal set; }

        internal LCFile() : base(LCStore.fileClass) { }

        public LCFile(string name, byte[] bytes) : base(LCStore.fileClass)
        {
            this["name"] = name;
            this.bytes = bytes;
        }

        public Task<LCFile> Save(Action<long, long> onProgress = null) => LCStore.Run(() =>
        {
            LCStore.Save(this);
            onProgress?.Invoke(bytes?.LongLength ?? 0, bytes?.LongLength ?? 0);
            return this;
        });
    }

    public class LCUser : LCObject
    {
        internal LCUser() : base(LCStore.userClass) { }

        public bool IsAnonymous => this["authData"] is Dictionary<string, object> authData && authData.ContainsKey("anonymous");
    }
}
