/*
 * Holds an inspector-filled array of MonoBehaviours and hands them out by exact type. Awake stores
 * the manager in a static, and InstanceReference<T> uses it to look up its T on first access and
 * cache the result. Instance must not be read before the manager's Awake has run, which IsAwake
 * reports; otherwise the static reference is still null.
 */
using UnityEngine;
 
 /// <summary>
 /// To use: place InactiveSingletonMonoBehaviorManager prefab into the scene once. Then use InactiveSingletonMonoBehaviorManager.InstanceReference<MyDesiredType>.Instance to retrieve an inactive monobehavior instance. 
 /// </summary>
public class InactiveSingletonMonoBehaviorManager : MonoBehaviour {
    public MonoBehaviour[] _instances;
 
    public static bool IsAwake { get; private set; }
 
    private static InactiveSingletonMonoBehaviorManager _instance;
 
    public class InstanceReference<T> where T : MonoBehaviour {
        private T _instance;
        private bool _hasCheckedForInstance;
        
        public bool HasInstance {
            get {
                return Instance != null;
            }
        }
        
        public T Instance {
            get {
                // The flag is set before the lookup, so a failed lookup caches null and its
                // warning is logged only once.
                if (!_hasCheckedForInstance) {
                    _hasCheckedForInstance = true;
                    _instance = InactiveSingletonMonoBehaviorManager._instance.GetInstance<T>();
                }
 
                return _instance;
            }
        }
    }
 
    void Awake () {
        IsAwake = true;
 
        _instance = this;
    }
 
    T GetInstance<T> () where T : MonoBehaviour {
        foreach (var monobehavior in _instances) {
            // Exact type comparison: a subclass of T in the array does not match.
            if (monobehavior.GetType() == typeof(T)) {
                return (T)monobehavior;
            }
        }
 
        Log.Warning (this, "Failed to find inactive singleton monobehaviour instance of type {0}",typeof(T));
 
        return null;
    }
}
