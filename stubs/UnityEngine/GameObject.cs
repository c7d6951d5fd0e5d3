// Stand-in for UnityEngine.GameObject: component list, activation, tags, lookup, messages by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal bool _inScene, _activeSelf = true, _dontDestroyOnLoad, _destroying;
        Transform _transform;
        public int layer;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _transform = (Transform)Engine.CreateComponent(this, typeof(Transform));
            _components.Add(_transform);
            if (inScene) { _inScene = true; Engine.s_sceneObjects.Add(this); }
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        /// <summary>
        /// Any string is stored here, and null becomes Untagged, whereas Unity rejects a tag that
        /// is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value ?? "Untagged"; } }
        /// <summary>
        /// A tag that is not defined simply compares unequal here, where Unity logs an error.
        /// </summary>
        public bool CompareTag(string t) { return _tag == t; }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (_inScene && was != now) { if (now) Engine.Activate(this); else Engine.Deactivate(this); }
        }
        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in _transform.ChildrenSnapshot()) child.gameObject.SetActiveRecursively(state);
            SetActive(state);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            string collider = type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? "CapsuleCollider" : type == PrimitiveType.Plane || type == PrimitiveType.Quad ? "MeshCollider" : "BoxCollider";
            foreach (string n in new string[] { "MeshFilter", "MeshRenderer", collider })
            {
                // Collider and renderer types are looked up by name and skipped if this assembly
                // lacks them, and no mesh or material is assigned, whereas Unity's primitives
                // always come with a mesh, a default material and their collider.
                Type t = typeof(GameObject).Assembly.GetType("UnityEngine." + n);
                if (t != null) go.AddComponent(t);
            }
            return go;
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add " + type);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            if (type == typeof(Transform)) return _transform;
            Component c = Engine.CreateComponent(this, type);
            _components.Add(c);
            if (_inScene) Engine.ComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default(T) : (T)c; }
        public Component GetComponent(string type)
        {
            foreach (Component c in _components)
                if (!c._destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }
        public Component[] GetComponents(Type type) { return Collect<Component>(type, false, 0); }
        public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, 0); }
        public Component GetComponentInChildren(Type type)
        {
            Component[] all = Collect<Component>(type, false, 1);
            return all.Length > 0 ? all[0] : null;
        }
        public T GetComponentInChildren<T>() { object c = GetComponentInChildren(typeof(T)); return c == null ? default(T) : (T)c; }
        public Component[] GetComponentsInChildren(Type type) { return Collect<Component>(type, false, 1); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect<Component>(type, includeInactive, 1); }
        public T[] GetComponentsInChildren<T>() { return Collect<T>(typeof(T), false, 1); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(typeof(T), includeInactive, 1); }
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!t._gameObject.activeInHierarchy) continue;
                Component c = t._gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T GetComponentInParent<T>() { object c = GetComponentInParent(typeof(T)); return c == null ? default(T) : (T)c; }

        T[] Collect<T>(Type type, bool includeInactive, int depth)
        {
            List<T> result = new List<T>();
            CollectInto(result, type, includeInactive, depth > 0);
            return result.ToArray();
        }
        void CollectInto<T>(List<T> result, Type type, bool includeInactive, bool recurse)
        {
            if (recurse && !includeInactive && !activeInHierarchy) return;
            foreach (Component c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) result.Add((T)(object)c);
            if (!recurse) return;
            foreach (Transform child in _transform._children) child._gameObject.CollectInto(result, type, includeInactive, true);
        }

        public void SendMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver, 0); }
        public void SendMessage(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver, 0); }
        public void SendMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, 0); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, 0); }
        public void SendMessageUpwards(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver, -1); }
        public void SendMessageUpwards(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver, -1); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, -1); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, -1); }
        public void BroadcastMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver, 1); }
        public void BroadcastMessage(string methodName, object value) { Send(methodName, value, true, SendMessageOptions.RequireReceiver, 1); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Send(methodName, null, false, options, 1); }
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options, 1); }

        void Send(string methodName, object value, bool hasValue, SendMessageOptions options, int direction)
        {
            List<GameObject> targets = new List<GameObject>();
            if (direction < 0) for (Transform t = _transform; t != null; t = t._parent) targets.Add(t._gameObject);
            else if (direction > 0) AddTree(targets);
            else targets.Add(this);
            bool received = false;
            foreach (GameObject go in targets)
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go._components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb._destroyed) continue;
                    MethodInfo m = Engine.FindMessage(mb.GetType(), methodName, value, hasValue);
                    if (m == null) continue;
                    received = true;
                    Engine.Invoke(mb, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        void AddTree(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform child in _transform._children) child._gameObject.AddTree(list);
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.s_sceneObjects)
            {
                if (go._destroyed || !go._inScene || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go._transform;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t._parent;
                    ok = t != null && t._gameObject.name == parts[i];
                }
                if (ok && (!rootOnly || t._parent == null)) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { GameObject[] all = FindGameObjectsWithTag(tag); return all.Length > 0 ? all[0] : null; }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        /// <summary>
        /// A tag that is not defined yields an empty array here (and null from FindWithTag), where
        /// Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Engine.s_sceneObjects)
                if (!go._destroyed && go._inScene && go._tag == tag && go.activeInHierarchy) result.Add(go);
            return result.ToArray();
        }
    }
}
