/*
 * Extension helpers for reflection and attribute lookup. Member lists are collected recursively up
 * the base-type chain, base members first, and cached per type in static dictionaries that are
 * never cleared. GetValue and SetValue then read or write whichever field or property a caller
 * picked from such a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GameCore
{
    public static class ReflectionExtension
    {
        private static Dictionary<Type, MemberInfo[]> members = new Dictionary<Type, MemberInfo[]>();

        /// <summary>
        /// FlattenHierarchy adds public and protected static members of base types to any lookup
        /// that uses these flags.
        /// </summary>
        public static readonly BindingFlags fullBinding
            = BindingFlags.Public
            | BindingFlags.NonPublic
            | BindingFlags.Instance
            | BindingFlags.Static
            | BindingFlags.FlattenHierarchy;

        public static readonly BindingFlags instanceBindingFlags
            = BindingFlags.Public
            | BindingFlags.NonPublic
            | BindingFlags.Instance
            | BindingFlags.FlattenHierarchy;

        // get|set value
        public static object GetValue(this MemberInfo mem, object self)
        {
            // Only properties and fields are handled. Methods, events and other members throw
            // NotSupportedException. For static members, self may be null.
            if (mem is PropertyInfo info1)
            {
                return info1.GetValue(self);
            }
            if (mem is FieldInfo info2)
            {
                return info2.GetValue(self);
            }
            throw new NotSupportedException();
        }

        public static void SetValue(this MemberInfo mem, object self, object value)
        {
            if (mem is PropertyInfo info1)
            {
                info1.SetValue(self, value);
                return;
            }
            if (mem is FieldInfo info2)
            {
                info2.SetValue(self, value);
                return;
            }
            throw new NotSupportedException();
        }

        // method

        public static object InvokeMethod(this Type type, object obj, string methodName, params object[] parameters)
        {
            // The first method with this name and the same parameter count wins, and argument
            // types are not compared. A params call with no arguments passes an empty array, which
            // matches zero-parameter methods and is turned into null for Invoke.
            return type.GetMethods(fullBinding)
                .FirstOrDefault(x => x.Name == methodName && x.GetParameters().Length == parameters?.Length)
                .Invoke(obj, parameters == null || parameters.Length == 0 ? null : parameters);
        }

        // IEnumerable

        public static IEnumerable<T> OrderByDeclaringType<T>(this IEnumerable<T> infos) where T : MemberInfo
        {
            // The key puts the declaring type first and the member's own token second. For
            // example, type token 2 with member token 5 gives 2005, which sorts before every
            // member of type token 3 while member tokens stay below 1000.
            return infos.OrderBy(x => x.DeclaringType.MetadataToken * 1000 + x.MetadataToken);
        }

        public static Type GetGenericArgument(this Type type)
        {
            // Returns only the first argument, so Dictionary<string,int> gives string. A
            // non-generic type gives null.
            return type.IsGenericType == false ? null : type.GetGenericArguments()[0];
        }

        // attribute

        public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo memberInfo, bool inherit = true)
            where T : Attribute
        {
            try
            {
                // A null member gives null rather than an empty sequence. Any exception from
                // attribute loading is logged through Debug.LogException and also yields null.
                return memberInfo != null ? memberInfo.GetCustomAttributes(typeof(T), inherit).Cast<T>() : null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // members

        public static MemberInfo[] GetMembersIncludingBaseTypes(this Type type)
        {
            // Passes a factory to GetOrSet on the members dictionary keyed by the type.
            return members.GetOrSet(type, () => type._GetMembersIncludingBaseTypes().ToArray());
        }

        /// <summary>
        /// Recursing into BaseType before listing its own members puts the most basic type's
        /// members first. A null type ends the recursion past the root.
        /// </summary>
        private static IEnumerable<MemberInfo> _GetMembersIncludingBaseTypes(this Type type)
        {
            if(type == null)
            {
                yield break;
            }
            
            foreach(var x in _GetMembersIncludingBaseTypes(type.BaseType))
            {
                yield return x;
            }

            foreach(var x in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // GetMembers also returns public inherited members. Keeping only members whose
                // DeclaringType is this type lists each one at the level that declares it. An
                // override is declared by the derived type, so it appears again at that level.
                if(x.DeclaringType != type)
                {
                    continue;
                }
                yield return x;
            }
        }

        // member attribute

        public static T GetCustomAttribute<T>(this MemberInfo member, bool inherit = true) where T : class
        {
            // T is only constrained to class, so a T that no attribute can be gives null through
            // the as cast.
            return member.GetCustomAttributes(typeof(T), inherit).FirstOrDefault() as T;
        }

        public static bool TryGetCustomAttribute<T>(this MemberInfo member, out T r, bool inherit = true) where T : class
        {
            r = GetCustomAttribute<T>(member, inherit);
            return r != null;
        }

        // property

        public static IEnumerable<MethodInfo> GetAllMethods(this Type type)
        {
            return type.GetAllMembers().OfType<MethodInfo>();
        }

        public static IEnumerable<FieldInfo> GetAllFields(this Type type)
        {
            return type.GetAllMembers().OfType<FieldInfo>();
        }

        public static IEnumerable<PropertyInfo> GetAllProperties(this Type type)
        {
            return type.GetAllMembers().OfType<PropertyInfo>();
        }

        private static Dictionary<Type, MemberInfo[]> allMembers = new Dictionary<Type, MemberInfo[]>();

        public static MemberInfo[] GetAllMembers(this Type type)
        {
            // On a miss, the assignment stores the built array and also yields it as the result.
            return allMembers.TryGetValue(type, out var members) == false
                ? allMembers[type] = type._GetAllMembers().ToArray()
                : members;
        }

        /// <summary>
        /// FindMembers requires a filter. This one accepts every member that the type and binding
        /// criteria already select.
        /// </summary>
        private static readonly MemberFilter allMemberFilter = new MemberFilter((objMemberInfo, objSearch) => true);

        private static IEnumerable<MemberInfo> _GetAllMembers(this Type type)
        {
            // Null, object and interface types return nothing, so members of object are never
            // included.
            if (type == null || type == typeof(object) || type.IsInterface)
            {
                return Enumerable.Empty<MemberInfo>();
            }

            var baseMembers = _GetAllMembers(type.BaseType);
            var interfaceMembers = type.GetInterfaces().SelectMany(x => _GetAllMembers(x));
            // DeclaredOnly limits each level to its own fields, methods and properties, instance
            // and static, of any visibility. Repeats come only from the recursion.
            MemberInfo[] members = type.FindMembers(
                MemberTypes.Field | MemberTypes.Method | MemberTypes.Property,
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                allMemberFilter, null);

            // Removes compiler-generated members, such as auto-property backing fields, from the
            // combined base-first sequence.
            return baseMembers.Concat(interfaceMembers).Concat(members)
                .Where(x => x.GetCustomAttribute<System.Runtime.CompilerServices.CompilerGeneratedAttribute>(true) == null);
        }
    }
}
