// Stand-in of the Unity engine (not the engine itself): making components as a scene load leaves
// them, and copying whole hierarchies for Instantiate with inner references pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Copier
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();

        // Scripts may have a private constructor or only one that takes arguments.
        internal static Component CreateComponent(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? (Component)ctor.Invoke(null) : (Component)RuntimeHelpers.GetUninitializedObject(type);
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsNotSerialized && !f.IsInitOnly && !f.IsLiteral) yield return f;
        }

        // The engine's own components keep all their state; scripts keep what the engine serializes.
        static bool Serialized(FieldInfo f) =>
            f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField), false);

        // The game's and the engine's own [Serializable] types; the framework's collections other than
        // List are not serialized by the engine.
        static bool UserSerializable(Type t) => t.IsSerializable && t.Assembly != typeof(object).Assembly;

        static bool SerializableValueType(Type t) =>
            t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) ||
            (t.IsClass && UserSerializable(t) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t));

        // Serialized arrays, lists, strings and serializable classes start empty, not null.
        internal static void FillSerializedDefaults(object target, int depth = 0)
        {
            if (depth > 6) return;
            foreach (FieldInfo f in AllFields(target.GetType()))
            {
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value != null)
                {
                    if (t.IsClass && SerializableValueType(t) && !t.IsArray && !t.IsGenericType) FillSerializedDefaults(value, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (SerializableValueType(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object made = Activator.CreateInstance(t);
                    if (!t.IsGenericType) FillSerializedDefaults(made, depth + 1);
                    f.SetValue(target, made);
                }
            }
        }

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent = null) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, null, map);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);

            foreach (Transform t in copy.transform.Hierarchy()) World.Register(t.gameObject);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (!World.loading && copy.activeInHierarchy)
                foreach (Transform t in copy.transform.Hierarchy().ToList())
                    if (t.gameObject.activeInHierarchy) World.Activate(t.gameObject);
            return (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, true) { tag = source.tag };
            copy.activeFlag = source.activeFlag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            Transform t = copy.transform;
            if (parent != null) { parent.children.Add(t); SetParentRef(t, parent); }
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            foreach (Component c in source.components.Skip(1))
            {
                Component made = CreateComponent(c.GetType());
                made.gameObjectRef = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform.children) CopyHierarchy(child.gameObject, t, map);
            return copy;
        }

        static void SetParentRef(Transform t, Transform parent) =>
            typeof(Transform).GetField("parentRef", Fields).SetValue(t, parent);

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in AllFields(from.GetType()))
            {
                if (!Serialized(f)) continue;
                object value = CopyValue(f.GetValue(from), map, 0);
                if (value != Skip) f.SetValue(to, value);
            }
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            // Nesting deeper than six levels is dropped here: the value is left null, or inside a
            // struct it keeps the source's value. Unity's serializer goes ten levels deep.
            if (depth > 6) return Skip;
            if (value is Array array)
            {
                Array made = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) made.SetValue(Plain(CopyValue(array.GetValue(i), map, depth + 1)), i);
                return made;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList made = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) made.Add(Plain(CopyValue(item, map, depth + 1)));
                return made;
            }
            if (!UserSerializable(t) || value is Delegate) return Skip;
            object clone = t.IsValueType ? CopyBoxed(value) : RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in AllFields(t))
            {
                object inner = CopyValue(f.GetValue(value), map, depth + 1);
                f.SetValue(clone, inner == Skip ? (t.IsValueType ? f.GetValue(value) : null) : inner);
            }
            return clone;
        }

        static object Plain(object v) => v == Skip ? null : v;

        static object CopyBoxed(object boxed) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(boxed, null);
    }
}
