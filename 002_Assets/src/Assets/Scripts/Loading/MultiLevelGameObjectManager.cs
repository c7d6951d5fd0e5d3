/*
 * Keeps one persistent instance per object name across scene loads. A static list records the
 * names of managers and prefabs already created. A later manager whose name is recorded destroys
 * itself, and each prefab not yet recorded is instantiated once as a persistent child of the
 * manager.
 */
using System.Collections.Generic;
using UnityEngine;

public class MultiLevelGameObjectManager : MonoBehaviour
{
    private static bool _isFirstInstance = false;
    private static IList<string> _isLoadedRecord = new List<string>();

    public GameObject[] _gameObjectPrefabs;

    private void Awake()
    {
        if (!_isFirstInstance)
        {
            _isFirstInstance = true;
        }

        if (_isLoadedRecord.Contains(gameObject.name))
        {
            Log.Warning(this, "An instance of {0} already exists from a previous scene, destroying the new instance to avoid conflicts", gameObject.name);
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(this);

        foreach (GameObject gameObjectPrefab in _gameObjectPrefabs)
        {
            // Prefabs are keyed by name, so of two different prefabs sharing a name only the first
            // is created.
            if (!_isLoadedRecord.Contains(gameObjectPrefab.gameObject.name))
            {
                _isLoadedRecord.Add(gameObjectPrefab.gameObject.name);
                InstantiateAndConfigure(gameObjectPrefab);
            }
        }

        _isLoadedRecord.Add(gameObject.name);
    }

    protected virtual GameObject InstantiateAndConfigure(GameObject prefab)
    {
        GameObject objectInstance = (GameObject)GameObject.Instantiate(prefab);
        objectInstance.name = prefab.name;
        objectInstance.transform.parent = transform;
        DontDestroyOnLoad(objectInstance);
        return objectInstance;
    }
}
