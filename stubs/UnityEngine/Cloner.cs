// Stand-in for Unity's Instantiate: clones a GameObject hierarchy, copies serialized fields and remaps references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_stubs = typeof(Object).Assembly;
        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (ReferenceEquals(original, null) || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component) source = ((Component)original).gameObject;
            if (source == null)
            {
                Object copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> pairs = new List<Component>();
            GameObject clone = CloneTree(source, null, map, pairs);
            for (int i = 0; i < pairs.Count; i += 2)
            {
                CopyFields(pairs[i], pairs[i + 1], map);
                Normalize(pairs[i + 1], 0);
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            t._localScale = source.transform._localScale;
            t.position = setPose ? position : source.transform.position;
            t.rotation = setPose ? rotation : source.transform.rotation;
            Engine.SetInScene(clone, true);
            if (clone.activeInHierarchy) Engine.Activate(clone);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<object, object> map, List<Component> pairs)
        {
            GameObject go = new GameObject(src.name, false);
            go.tag = src.tag; go.layer = src.layer; go.hideFlags = src.hideFlags;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            Transform t = go.transform, st = src.transform;
            t._localPosition = st._localPosition; t._localRotation = st._localRotation; t._localScale = st._localScale;
            if (parent != null) { t._parent = parent.transform; parent.transform._children.Add(t); }
            foreach (Component c in src._components)
            {
                if (c._destroyed || c is Transform) continue;
                Component nc = Engine.CreateComponent(go, c.GetType());
                go._components.Add(nc);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)nc)._enabled = b._enabled;
                map[c] = nc;
                pairs.Add(c); pairs.Add(nc);
            }
            foreach (Transform child in st._children) CloneTree(child.gameObject, go, map, pairs);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0, IsStub(f.DeclaringType)));
        }

        static bool IsStub(Type t) { return t.Assembly == s_stubs; }

        // Unity never hands a deserialized script null strings, arrays, lists or [Serializable] objects.
        internal static void Normalize(object target, int depth)
        {
            if (depth > 6) return;
            foreach (FieldInfo f in CopiedFields(target.GetType()))
            {
                if (IsStub(f.DeclaringType)) continue;
                Type t = f.FieldType;
                object v = f.GetValue(target);
                if (v != null)
                {
                    if (!t.IsValueType && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !IsStub(t) && !t.IsGenericType) Normalize(v, depth + 1);
                    continue;
                }
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType) v = Activator.CreateInstance(t);
                else if (!typeof(Object).IsAssignableFrom(t)) { v = NewInstance(t); Normalize(v, depth + 1); }
                if (v != null) f.SetValue(target, v);
            }
        }

        static FieldInfo[] CopiedFields(Type type)
        {
            lock (s_fieldCache)
            {
                FieldInfo[] cached;
                if (s_fieldCache.TryGetValue(type, out cached)) return cached;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Fields))
                        if (ShouldCopy(f)) list.Add(f);
                return s_fieldCache[type] = list.ToArray();
            }
        }

        static bool ShouldCopy(FieldInfo f)
        {
            if (f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (IsStub(f.DeclaringType)) return true;
            if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) return false;
            return IsSerializable(f.FieldType, true);
        }

        static bool IsFramework(Type t)
        {
            string n = t.Assembly.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n.StartsWith("System") || n.StartsWith("Microsoft");
        }

        static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || IsFramework(t)) return false;
            return IsStub(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CopyValue(object value, Dictionary<object, object> map, int depth, bool stub)
        {
            if (value == null) return null;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
            object mapped;
            if (map.TryGetValue(value, out mapped)) return mapped;
            if (value is Object || depth > 8) return value;
            if (t.IsArray)
            {
                Array a = (Array)value;
                if (a.Rank != 1) return a.Clone();
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[value] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, stub), i);
                return na;
            }
            if (t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(List<>) || (stub && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))))
            {
                object nc = Activator.CreateInstance(t);
                map[value] = nc;
                IDictionary dict = value as IDictionary;
                if (dict != null)
                    foreach (DictionaryEntry e in dict) ((IDictionary)nc)[CopyValue(e.Key, map, depth + 1, stub)] = CopyValue(e.Value, map, depth + 1, stub);
                else
                    foreach (object item in (IList)value) ((IList)nc).Add(CopyValue(item, map, depth + 1, stub));
                return nc;
            }
            if (IsStub(t))
            {
                if (t.IsValueType) return value;
                object copy = s_memberwiseClone.Invoke(value, null);
                map[value] = copy;
                for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(Fields))
                        if (!f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                            f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1, true));
                return copy;
            }
            if (stub || IsFramework(t) || !t.IsDefined(typeof(SerializableAttribute), false)) return value;
            object n = t.IsValueType ? value : NewInstance(t);
            // Each source object is copied once and that copy is reused, so two fields that shared
            // one [Serializable] object still share one copy. Unity's serializer would give each
            // field its own copy.
            if (!t.IsValueType) map[value] = n;
            foreach (FieldInfo f in CopiedFields(t))
                f.SetValue(n, CopyValue(f.GetValue(value), map, depth + 1, false));
            return n;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (Exception) { return RuntimeHelpers.GetUninitializedObject(t); }
        }
    }
}
