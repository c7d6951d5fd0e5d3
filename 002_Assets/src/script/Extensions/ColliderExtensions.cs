/*
 * Converts a collider's local center into world space with TransformPoint, so the transform's
 * position, rotation and scale all apply. TryGetWorldCenterPosition dispatches on the concrete
 * type and handles only capsule, box and sphere colliders. Any other collider, such as a
 * MeshCollider, yields false and Vector3.zero.
 */
using UnityEngine;

/// <summary>
/// All Colliders
/// </summary>
public static class ColliderExtensions
{
    public static Vector3 GetWorldCenterPosition(this CapsuleCollider collider)
    {
        return collider.transform.TransformPoint(collider.center);
    }

    public static Vector3 GetWorldCenterPosition(this SphereCollider collider)
    {
        return collider.transform.TransformPoint(collider.center);
    }

    public static Vector3 GetWorldCenterPosition(this BoxCollider collider)
    {
        return collider.transform.TransformPoint(collider.center);
    }

    public static bool TryGetWorldCenterPosition(this Collider collider, out Vector3 position)
    {
        if(collider is CapsuleCollider)
        {
            position = ((CapsuleCollider)collider).GetWorldCenterPosition();
            return true;
        }
        else if (collider is BoxCollider)
        {
            position = ((BoxCollider)collider).GetWorldCenterPosition();
            return true;
        }
        else if (collider is SphereCollider)
        {
            position = ((SphereCollider)collider).GetWorldCenterPosition();
            return true;
        }
        else
        {
            position = Vector3.zero;
            return false;
        }
    }
}
