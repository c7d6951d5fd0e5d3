// Stand-in for ClockStone's ObjectPoolController and PoolableObject: reuses deactivated instances of pooled prefabs.
using System.Collections.Generic;
using UnityEngine;

public class PoolableObject : MonoBehaviour
{
    internal ObjectPoolController.ObjectPool _pool;
    internal bool _isAvailable;

    protected virtual void Awake() { }
    protected virtual void Start() { }
    protected virtual void OnDestroy() { }

    // Children refused here keep their state; pooling only toggles the root object, so every child keeps it anyway.
    public virtual bool CanDeactivate(GameObject obj) { return true; }
}

public static class ObjectPoolController
{
    static readonly Dictionary<GameObject, ObjectPool> _pools = new Dictionary<GameObject, ObjectPool>();

    public static GameObject Instantiate(GameObject prefab)
    {
        if (prefab == null) return null;
        var poolable = prefab.GetComponent<PoolableObject>();
        if (poolable == null) return (GameObject)Object.Instantiate(prefab);
        return _GetPool(poolable).GetPooledInstance(prefab.transform.position, prefab.transform.rotation);
    }

    public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab == null) return null;
        var poolable = prefab.GetComponent<PoolableObject>();
        if (poolable == null) return (GameObject)Object.Instantiate(prefab, position, rotation);
        return _GetPool(poolable).GetPooledInstance(position, rotation);
    }

    public static void Destroy(GameObject obj)
    {
        if (obj == null) return;
        var poolable = obj.GetComponent<PoolableObject>();
        if (poolable != null && poolable._pool != null) poolable._pool.release(poolable);
        else Object.Destroy(obj);
    }

    public static ObjectPool _GetPool(PoolableObject prefab)
    {
        ObjectPool pool;
        var key = prefab.gameObject;
        if (!_pools.TryGetValue(key, out pool)) _pools[key] = pool = new ObjectPool(key);
        return pool;
    }

    public class ObjectPool
    {
        readonly GameObject _prefab;
        readonly List<PoolableObject> _instances = new List<PoolableObject>();

        internal ObjectPool(GameObject prefab) { _prefab = prefab; }

        public GameObject GetPooledInstance(Vector3 position, Quaternion rotation)
        {
            _instances.RemoveAll(i => i == null);
            foreach (var instance in _instances)
                if (instance._isAvailable) return reuse(instance, position, rotation);
            var go = (GameObject)Object.Instantiate(_prefab, position, rotation);
            var poolable = go.GetComponent<PoolableObject>();
            poolable._pool = this;
            _instances.Add(poolable);
            return go;
        }

        public void _SetAllAvailable()
        {
            foreach (var instance in _instances.ToArray())
                if (instance != null) release(instance);
        }

        internal void release(PoolableObject poolable)
        {
            if (poolable._isAvailable) return;
            poolable._isAvailable = true;
            var go = poolable.gameObject;
            if (go.activeInHierarchy) go.BroadcastMessage("OnDestroy", SendMessageOptions.DontRequireReceiver);
            go.SetActive(false);
        }

        // A reused instance gets Awake, OnEnable and then Start again, as a new one would.
        GameObject reuse(PoolableObject poolable, Vector3 position, Quaternion rotation)
        {
            poolable._isAvailable = false;
            var go = poolable.gameObject;
            go.transform.position = position;
            go.transform.rotation = rotation;
            foreach (var behaviour in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                bool willBeActive = true;
                for (var t = behaviour.transform; t != go.transform && willBeActive; t = t.parent)
                    willBeActive = t.gameObject.activeSelf;
                if (willBeActive) behaviour._awoken = behaviour._started = false;
            }
            go.SetActive(true);
            return go;
        }
    }
}
