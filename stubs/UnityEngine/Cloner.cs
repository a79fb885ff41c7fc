// Stand-in for the Unity engine's Instantiate: clones an object with its children and components, as the engine's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp && !(original is Transform) || original is GameObject || original is Transform)
            {
                var go = original is GameObject g ? g : ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var clone = CloneHierarchy(go, map);
                clone.name = go.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
                    else if (pair.Key is Transform st) CopyTransform(st, (Transform)pair.Value, map);
                if (parent != null) clone.transform.SetParentInternal(parent, worldStays);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
                if (clone.activeInHierarchy) Lifecycle.ActivationChanged(clone, true);
                return original is GameObject ? clone : (Object)map[original];
            }
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            var ctor = original.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            ctor?.Invoke(copy, null);
            CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, true);
            dst.SetActiveSilently(src.activeSelf);
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            foreach (var c in src.AllComponents)
            {
                if (c is Transform t)
                {
                    Transform dt = dst.transform;
                    if (dt.GetType() != t.GetType()) dt = (Transform)dst.AddComponent(t.GetType());
                    map[t] = dt;
                    continue;
                }
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = dst;
                dst.AddSilently(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.Children.ToArray())
            {
                var cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParentInternal(dst.transform, false);
            }
            return dst;
        }

        private static void CopyTransform(Transform src, Transform dst, Dictionary<object, object> map)
        {
            CopyFields(src, dst, map);
            dst.localPosition = src.localPosition;
            dst.localRotation = src.localRotation;
            dst.localScale = src.localScale;
        }

        private static readonly HashSet<string> skipped = new HashSet<string> { "owner", "destroyed", "instanceId", "objectName", "parentTransform", "children", "components" };

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool stub = t.Assembly == typeof(Object).Assembly;
                    if (f.IsInitOnly || stub && skipped.Contains(f.Name) || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)) || stub;
                    if (f.IsDefined(typeof(CompilerGeneratedAttribute)) && !stub && !f.IsDefined(typeof(SerializeField))) continue;
                    if (!serialized) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            var type = value.GetType();
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string || depth > 8) return value;
            if (value is Delegate) return null;
            if (type.IsArray)
            {
                var arr = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            if (type.IsValueType) return value;
            if (type.IsSerializable)
            {
                // as the engine's serializer, a class without a parameterless constructor is copied too
                var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
