/*
 * Describes a field that scripts can attach to game objects: a FieldScript holds an init callback,
 * the object type it applies to, and string generic arguments. TryInit runs the callback only for
 * objects of that type, passing an InitFieldContext that carries the field, the owning object and
 * an optional value. The context exposes the generic arguments and typed views of both objects,
 * logging a cast error and returning default when a type does not match.
 */
using GameCore;
using System;
using System.Globalization;
using UnityEngine;
using g = GameCore.GameData;

namespace GameCore {
    /// <summary>
    /// 脚本中可以访问的字段值接口
    /// </summary>    
    public class FieldScript : ConfigScript {
        /// <summary>
        /// Called only through TryInit; when null, TryInit does nothing.
        /// </summary>
        public Action<InitFieldContext> init;
        public Type objectType;
        public string[] genericArgs;    // 可用`GetGenericArgXXX`获取

        public FieldScript(string id) : base(id) {
        }

        public string GetGenericArgString(int index) =>
            genericArgs.Elem(index);
        /// <summary>
        /// Returns 0 when the argument string does not parse as an integer, so a real 0 can't be
        /// told apart from a failed parse.
        /// </summary>
        public int GetGenericArgInt(int index) =>
            int.TryParse(GetGenericArgString(index), out var r) ? r : 0;
        /// <summary>
        /// Parsed with the invariant culture, accepting decimals, exponents and thousands
        /// separators, so "1,234.5" gives 1234.5; anything unparsable gives 0.
        /// </summary>
        public double GetGenericArgNumber(int index) =>
            double.TryParse(GetGenericArgString(index), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var r) ? r : 0d;

        public void TryInit<T>(T obj, object value = null) {
            if (!obj.Is(objectType))
                return;
            init?.Invoke(new InitFieldContext() { fieldScript = this, selfObject = obj, valueObject = value });
        }

        /// <summary>
        /// Shallow copy: the clone shares the genericArgs array and the init delegate with the
        /// original.
        /// </summary>
        public FieldScript Clone() => (FieldScript)base.MemberwiseClone();

        public override string ToString() => $"{id}, genericArgs:{genericArgs}, initer:{init}, objectType:{objectType}";
    }

    /// <summary>
    /// 字段初始化函数的 输入参数
    /// </summary>
    public partial struct InitFieldContext {
        public FieldScript fieldScript;
        public object selfObject;
        public object valueObject;

        public string fieldId => fieldScript?.id;


        public string genericArg0String => fieldScript.GetGenericArgString(0);
        public double genericArg0Number => fieldScript.GetGenericArgNumber(0);
        public string genericArg1String => fieldScript.GetGenericArgString(1);


        public double GetGenericArgNumber(int index) => fieldScript.GetGenericArgNumber(index);
        public int GetGenericArgInt(int index) => fieldScript.GetGenericArgInt(index);
        public string GetGenericArgString(int index) => fieldScript.GetGenericArgString(index);

        /// <summary>
        /// These views cast selfObject, the object being initialized; the Var and ConfigFieldValue
        /// views cast valueObject instead.
        /// </summary>
        public Character character => CastSelfObject<Character>();
        public Buff buff => CastSelfObject<Buff>();
        public EquippedField equippedField => CastSelfObject<EquippedField>();
        public Var<GroupedStringList> groupedStringListVar => CastValueObject<Var<GroupedStringList>>();
        public Var<double> numberVar => CastValueObject<Var<double>>();
        public Var<string> stringVar => CastValueObject<Var<string>>();
        public Item item => CastSelfObject<Item>();
        public PlayerCharacter playerCharacter => CastSelfObject<PlayerCharacter>();
        public ConfigFieldValue configFieldValue => CastValueObject<ConfigFieldValue>();
        public ItemFieldConditionEquipContext itemFieldConditionEquipContext => CastSelfObject<ItemFieldConditionEquipContext>();

        /// <summary>
        /// On a mismatch, including a null selfObject, logs the field id and both types and returns
        /// default(T).
        /// </summary>
        T CastSelfObject<T>() {
            if (selfObject is T ret)
                return ret;
            else {
                Debug.LogError($"Cast selfObject failed, type mismatch: '{fieldScript.id}', src type:'{selfObject?.GetType()}', dest type:'{typeof(T)}', instance:'{selfObject}', objectType:'{fieldScript?.objectType}'");
                return default;
            }
        }
        T CastValueObject<T>() {
            if (valueObject is T ret)
                return ret;
            else {
                Debug.LogError($"Cast valueObject failed, type mismatch: '{fieldScript.id}', src type:'{valueObject?.GetType()}', dest type:'{typeof(T)}', instance:'{valueObject}', objectType:'{fieldScript?.objectType}'");
                return default;
            }
        }
    }
}
