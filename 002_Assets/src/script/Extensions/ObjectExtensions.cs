using UnityEngine;

public static class ObjectExtensions
{
    // Object.Instantiate typed to the component cloned.
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Component
    {
        return ((GameObject)Object.Instantiate(original.gameObject, position, rotation)).GetComponent<T>();
    }

    // A clone of the prefab placed under the parent at the local position and rotation, keeping the prefab's local scale.
    public static T Instantiate<T>(this T prefab, Vector3 localPosition, Quaternion localRotation, Transform parent) where T : Component
    {
        T clone = (T)Object.Instantiate(prefab);
        clone.transform.parent = parent;
        clone.transform.localPosition = localPosition;
        clone.transform.localRotation = localRotation;
        clone.transform.localScale = prefab.transform.localScale;
        return clone;
    }
}
