// Stand-in for UnityEngine.Object: identity, destroyed-object null semantics, Instantiate (cloning with reference remapping), Destroy, Find.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        int _id = Interlocked.Increment(ref s_nextId);
        internal bool _destroyed;
        string _name = "";
        public HideFlags hideFlags;

        public string name
        {
            get { Component c = this as Component; return c != null && c._gameObject != null ? c._gameObject.name : _name; }
            set { Component c = this as Component; if (c != null && c._gameObject != null) c._gameObject.name = value; else _name = value; }
        }
        public int GetInstanceID() { return _id; }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { if (other != null && !(other is Object)) return false; return this == (Object)other; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy._id = Interlocked.Increment(ref s_nextId);
            copy._destroyed = false;
            return copy;
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, true, position, rotation);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.QueueDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, whereas Unity refuses to destroy
        /// assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        /// <summary>
        /// In this stub any GameObject is flagged, child or root, with no warning; Unity applies
        /// DontDestroyOnLoad only to root objects and warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            if (go != null) go._dontDestroyOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> result = new List<Object>();
            bool wantGo = typeof(GameObject).IsAssignableFrom(type) && type != typeof(Object);
            foreach (GameObject go in Engine.s_sceneObjects.ToArray())
            {
                if (go._destroyed || !go._inScene || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) result.Add(go);
                if (wantGo) continue;
                foreach (Component c in go._components)
                    if (!c._destroyed && type.IsInstanceOfType(c)) result.Add(c);
            }
            if (!typeof(Object).IsAssignableFrom(type)) return result.ToArray();
            Object[] typed = (Object[])Array.CreateInstance(type, result.Count);
            result.CopyTo(typed);
            return typed;
        }
        public static Object[] FindSceneObjectsOfType(Type type) { return FindObjectsOfType(type); }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
}
