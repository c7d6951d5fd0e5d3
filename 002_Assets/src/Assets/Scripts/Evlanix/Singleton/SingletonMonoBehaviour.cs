/*
 * Keeps one static reference for each SingletonMonoBehaviour<T> type. The first component to run
 * Awake claims it, and later Awakes leave it unchanged. OnDestroy clears it only when the
 * destroyed component is the stored one. T must be the subclass itself, because Awake casts this
 * to T.
 */
using UnityEngine;

/// <summary>
/// Using base code from this thread:
/// http://forum.unity3d.com/threads/singletons-for-unity-is-the-client-to-destroy-it.162837/
/// </summary>
public abstract class SingletonMonoBehaviour<T> : MonoBehaviour
{
    private static T _instance;
    
    protected SingletonMonoBehaviour() {}
    
    protected virtual void Awake()
    {
        if( _instance == null || _instance.Equals( default(T)))
        {
            _instance = (T)(object)this;
        }
    }

    protected virtual void OnDestroy()
    {
        if( (object)_instance == (object)this )
            _instance = default(T);
    }
    
    public static T instance
    {
        get
        {
            return _instance;
        }
    }

}
