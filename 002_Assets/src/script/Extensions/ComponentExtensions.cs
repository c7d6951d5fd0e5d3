using UnityEngine;

public static class ComponentExtensions
{
    // The component on this object, else the nearest one up the hierarchy.
    public static T GetComponentInCurrentOrParent<T>(this Component component) where T : Component
    {
        for (var t = component.transform; t != null; t = t.parent)
        {
            var found = t.GetComponent<T>();
            if (found != null) { return found; }
        }
        return null;
    }
}
