using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Program.Tests
{
    /// <summary>Fills the members Newtonsoft writes with values unlike the defaults (each one different), for round-trip tests.</summary>
    internal class DataFiller
    {
        private int next = 1;

        /// <summary>The members Newtonsoft writes (attributed, or public and not ignored), with the key each goes under.</summary>
        internal static IEnumerable<(MemberInfo member, string key)> JsonMembers(Type type)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var m in type.GetFields(all).Cast<MemberInfo>().Concat(type.GetProperties(all)))
            {
                if (m.IsDefined(typeof(JsonIgnoreAttribute)) || m.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) continue;
                var attr = m.GetCustomAttribute<JsonPropertyAttribute>();
                bool isPublic = m is FieldInfo f ? f.IsPublic : ((PropertyInfo)m).GetMethod?.IsPublic == true && ((PropertyInfo)m).SetMethod?.IsPublic == true;
                if (attr == null && !isPublic) continue;
                if (typeof(UnityEngine.Object).IsAssignableFrom(MemberType(m))) continue;
                yield return (m, attr?.PropertyName ?? m.Name);
            }
        }

        internal static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        internal static object Get(MemberInfo m, object o) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);

        private static void Set(MemberInfo m, object o, object v)
        {
            if (m is FieldInfo f) f.SetValue(o, v);
            else if (((PropertyInfo)m).CanWrite) ((PropertyInfo)m).SetValue(o, v);
        }

        internal object Fill(Type type, object target)
        {
            foreach (var (m, _) in JsonMembers(type)) Set(m, target, Make(MemberType(m), Get(m, target)));
            // An enum kept as text behind an ignored property gets a valid name through that property.
            foreach (var p in type.GetProperties().Where(p => p.PropertyType.IsEnum && p.CanWrite && p.IsDefined(typeof(JsonIgnoreAttribute))))
                p.SetValue(target, Make(p.PropertyType, null));
            return target;
        }

        private object Make(Type t, object current)
        {
            int k = next++;
            if (t == typeof(float)) return k + 0.25f;
            if (t == typeof(double)) return k + 0.25;
            if (t == typeof(int)) return k + 1;
            if (t == typeof(long)) return (long)k + 1;
            if (t == typeof(bool)) return !(bool)current;
            if (t == typeof(string)) return "v" + k;
            if (t.IsEnum) { var values = Enum.GetValues(t); return values.GetValue(Math.Min(1, values.Length - 1)); }
            if (t == typeof(UnityEngine.Color)) return new UnityEngine.Color(k % 8 * 0.125f, 0.5f, 0.25f, 0.75f);
            if (t == typeof(UnityEngine.Vector2)) return new UnityEngine.Vector2(k, k + 0.5f);
            if (t == typeof(UnityEngine.Vector3)) return new UnityEngine.Vector3(k, k + 0.5f, k + 0.25f);
            if (t.IsArray)
            {
                int length = current is Array a && a.Length > 0 ? a.Length : 2;
                var arr = Array.CreateInstance(t.GetElementType(), length);
                for (int i = 0; i < length; i++) arr.SetValue(Make(t.GetElementType(), null), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                list.Add(Make(t.GetGenericArguments()[0], null));
                return list;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return null;
            return Fill(t, current ?? Activator.CreateInstance(t));
        }
    }
}
