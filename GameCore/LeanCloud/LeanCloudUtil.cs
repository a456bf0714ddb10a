/*
 * Maps NetObj instances to and from LeanCloud LCObject records by reflection over public fields,
 * and wraps save and delete calls. Serialize copies each eligible field into an LCObject,
 * replacing NetFile and nested NetObj values (also inside lists) with their raw LeanCloud
 * counterparts, and stores the record on obj.rawObject. Deserialize walks the same fields in
 * reverse, rebuilding wrappers and converting mismatched types, and also records the source
 * LCObject on the result. The save helpers serialize before calling Save, so each save sends the
 * current field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using LeanCloud;
using LeanCloud.Storage;
using UnityEngine;

namespace GameCore {
    public static class LeanCloudUtil {
        /// <summary>
        /// The callback runs on the main thread with the failed save's first inner exception, or
        /// NetCallResult.Success when the task has no exception.
        /// </summary>
        public static void UpdateToServerContinueInMainThread(this NetObj obj, Action<NetCallResult> result = null) {
            obj.Serialize(obj?.netId).Save().ContinueWithInMainThread(task => {
                result?.Invoke(task.Exception?.InnerException ?? NetCallResult.Success);
            });
        }

        public static async Task UpdateToServer(this NetObj obj) {
            await obj.Serialize(obj?.netId).Save();
        }

        public static async Task TryDeleteFromServer(params NetObj[] objs) {
            // Each object contributes both its record and its file, and nulls are dropped, so
            // objects holding only one of them still work; a null objs array skips the delete
            // entirely.
            LCObject[] lcobjs = objs?.SelectMany(x => new[] { x?.rawObject, x?.rawFile }).Where(x => x != null)
                .ToArray();
            if (lcobjs.IsNotNullOrEmpty()) {
                await LCObject.DeleteAll(lcobjs);
            }
        }

        /// <summary>
        /// The file is deleted before the record, each only when present.
        /// </summary>
        public static async Task DeleteFromServer(this NetObj obj) {
            if (obj?.rawFile != null) {
                await obj?.rawFile.Delete();
            }

            if (obj?.rawObject != null) {
                await obj?.rawObject.Delete();
            }
        }

        public static LCObject Serialize(this NetObj obj) => obj.Serialize(obj?.netId);

        public static LCObject Serialize(this NetObj obj, string objId) {
            if (obj == null) {
                return default;
            }

            var type = obj.GetType();
            LCObject rawObject = default;
            // A NetUser keeps its existing rawObject and ignores objId; other types get a new
            // unsaved record when objId is empty, or a reference to the existing record with that
            // id, so a later Save updates it.
            if (obj is NetUser) {
                rawObject = (obj as NetUser)?.rawObject;
            } else {
                rawObject = objId.IsNullOrEmpty()
                    ? new LCObject(type.Name)
                    : LCObject.CreateWithoutData(type.Name, objId);
            }

            type.GetFieldDict().Foreach(kv => {
                var field = kv.Value;
                if (!field.IsPublic) {
                    return;
                }

                // Auto-property backing fields are skipped, so only plainly declared fields are
                // sent.
                if (field.Name.EndsWith($"k__BackingField")) {
                    return;
                }

                // Fields marked NetReadonly are still filled by Deserialize but are never written
                // back.
                if (field.GetCustomAttribute<NetReadonlyAttribute>(true) != null) {
                    return;
                }

                var value = field.GetValue(obj);

                if (value is NetFile netFile) {
                    value = netFile.rawFile;
                } else if (field.FieldType.Is(typeof(NetObj))) {
                    value = (value as NetObj)?.rawObject;
                } else if (field.FieldType.Is(typeof(System.Collections.IList))) {
                    value = (value as System.Collections.IList)?.Cast<object>()?.Select(x => {
                        if (x is NetFile listNetFile) {
                            return listNetFile.rawFile;
                        }

                        if (x is NetObj listNetObj) {
                            return listNetObj.rawObject;
                        }

                        return x;
                    })?.ToList();
                }

                rawObject[field.Name] = value;
            });
            obj.rawObject = rawObject;
            return rawObject;
        }

        public static T Deserialize<T>(this LCObject rawObj) where T : NetObj, new() {
            var res = rawObj.Deserialize(typeof(T), () => new T());
            return res != null ? (T)res : null;
        }

        static object Deserialize(this LCObject rawObj, Type type, Func<object> createObj) {
            var netObj = createObj();
            type.GetFieldDict().Foreach(kv => {
                var field = kv.Value;
                if (!field.IsPublic) {
                    return;
                }

                try {
                    var value = rawObj[field.Name];

                    // A missing or null key leaves the field at the value set by the constructor.
                    if (value == null) {
                        return;
                    }

                    object fieldValue = null;
                    if (field.FieldType.Is(typeof(NetFile))) {
                        var rawFile = value as LCFile;
                        fieldValue = new NetFile {
                            rawFile = rawFile
                        };
                    } else if (field.FieldType.Is(typeof(NetObj))) {
                        var rawNetObj = value as LCObject;
                        fieldValue = rawNetObj?.Deserialize(field.FieldType,
                            () => Activator.CreateInstance(field.FieldType));
                    } else if (field.FieldType.Is(typeof(List<string>))) {
                        fieldValue = (value as List<object>)?.Cast<string>()?.ToList();
                    } else if (field.FieldType.Is(typeof(System.Collections.IList))) {
                        fieldValue = DeserializeList(value as List<object>, field.FieldType);
                    } else {
                        fieldValue = rawObj[field.Name];
                    }

                    // Mismatched values go through Convert.ChangeType; for example a long 5 read
                    // for an int field becomes the int 5.
                    if (fieldValue != null && fieldValue.GetType() != field.FieldType) {
                        fieldValue = ConvertType(fieldValue, field.FieldType);
                    }

                    field.SetValue(netObj, fieldValue);
                } catch (Exception e) {
                    Debug.LogErrorFormat("Failed to Deserialize for class '{0}', field '{1}', \n{2}",
                        field.DeclaringType,
                        field.Name, e);
                }
            });

            if (netObj is NetObj obj) {
                obj.rawObject = rawObj;
            }

            return netObj;
        }

        static object DeserializeList(List<object> rawObj, Type type) {
            var list = Activator.CreateInstance(type) as System.Collections.IList;
            rawObj?.Cast<object>().Foreach(x => {
                if (x is LCFile rawFile) {
                    x = new NetFile {
                        rawFile = rawFile
                    };
                } else if (x is LCObject rawNetObj) {
                    // The element type comes from the list type's first generic argument, so
                    // nested records are rebuilt as that type, while files become NetFile and
                    // other elements are added unchanged.
                    var elementType = type.GetGenericArguments().FirstOrDefault();
                    x = rawNetObj.Deserialize(elementType, () => Activator.CreateInstance(elementType)) as NetObj;
                }

                list.Add(x);
            });
            return list;
        }

        static object ConvertType(object obj, Type type) {
            return Convert.ChangeType(obj, type);
        }

        /// <summary>
        /// Empty text and "0" both become null, so "0" returns null, "12" returns "12", and null
        /// returns null.
        /// </summary>
        public static string NullIfEmptyOrZero(this string v) {
            if (v == "" || v == "0") {
                return null;
            }

            return v;
        }
    }
}
