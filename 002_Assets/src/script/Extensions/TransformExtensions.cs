/*
 * Adds hierarchy searches by name, look and rotation helpers, a velocity hand-off between
 * rigidbodies, and lookups for components and scene objects. The name searches walk children
 * depth-first, testing each child before its own descendants, and never test the starting
 * transform itself. GetLookAngle feeds IsInFieldOfView, and both rely on EvlanixMath.ClampAngle to
 * bring each Euler difference into 0..360.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class TransformExtensions
{

    /// <summary>
    /// Returns the first match in that depth-first order, so a matching grandchild under the first
    /// child wins over a matching second child. Returns null when no descendant matches.
    /// </summary>
    public static Transform FindChildRecursive(this Transform transform, string name)
    {
        for (int i = 0; i < transform.transform.childCount; i++)
        {
            Transform child = transform.transform.GetChild(i);
            if (child.name == name)
            {
                return child;
            }

            Transform foundChild = child.FindChildRecursive(name);
            if (foundChild != null)
            {
                return foundChild;
            }
        }

        return null;
    }

    public static Transform[] FindChildrenRecursive(this Transform transform, string name)
    {
        var children = new List<Transform>();
        FindChildrenRecursive(transform, name, children);
        return children.ToArray();
    }

    /// <summary>
    /// Keeps searching inside a matching child, so nested objects that share the name are all
    /// collected, in depth-first order.
    /// </summary>
    private static void FindChildrenRecursive(Transform transform, string name, List<Transform> children)
    {
        for (int i = 0; i < transform.transform.childCount; i++)
        {
            Transform child = transform.transform.GetChild(i);
            if (child.name == name)
            {
                children.Add(child);
            }

            FindChildrenRecursive(child, name, children);
        }
    }

    /// <summary>
    /// Uses only the yaw part of the look angle and turns values over 180 negative so both sides
    /// compare alike. A yaw of 350 becomes -10, which falls inside a 90 degree field of view, whose
    /// limit is 45.
    /// </summary>
    public static bool IsInFieldOfView(this Transform transform, Vector3 target, float fieldOfView)
    {
        Vector3 angle = transform.GetLookAngle(target, Vector3.up);
        float threshold = Mathf.Abs(angle.y > 180.0f ? angle.y - 360.0f : angle.y);
        return threshold <= fieldOfView / 2.0f;
    }

    /// <summary>
    /// Gets the angle, relative to the xyz axis of rotation', the provided transform will need to rotate
    /// in order to face the provided target't position.
    /// ( Shortest clockwise and counter-clockwise direction for each axis of rotation )
    /// </summary>
    /// <param name="transform"></param>
    /// <param name="target"></param>
    /// <returns>A vector3 containing the x, y and z clockwise and counter-clockwise shortest rotation to face the target point</returns>
    public static Vector3 GetLookAngle(this Transform transform, Vector3 target)
    {
        return transform.GetLookAngle(target, Vector3.up);
    }

    public static Vector3 GetLookAngle(this Transform transform, Vector3 target, Vector3 upwards)
    {
        // http://answers.unity3d.com/questions/1066126/quaterniontoaxisangle-transfer-inaccuracy.html
        Vector3 difference = target - transform.position;
        Quaternion quaternionRotation = Quaternion.LookRotation(difference, upwards);
        // Subtracts the current Euler angles per axis and wraps each result once with ClampAngle.
        // For y, a target yaw of 10 with a current yaw of 350 gives -340, which wraps to 20.
        Vector3 endRotation = quaternionRotation.eulerAngles - transform.eulerAngles;
        endRotation = EvlanixMath.ClampAngle(endRotation);
        return endRotation;
    }

    /// <summary>
    /// The axis argument is used as the pivot point. Rotations run about world right, up and
    /// forward in that order and skip zero components; the order matters because rotations do not
    /// commute.
    /// </summary>
    public static void RotateAround(this Transform transform, Vector3 axis, Vector3 angles)
    {
        if (angles.x != 0)
        {
            transform.RotateAround(axis, Vector3.right, angles.x);
        }
        if (angles.y != 0)
        {
            transform.RotateAround(axis, Vector3.up, angles.y);
        }
        if (angles.z != 0)
        {
            transform.RotateAround(axis, Vector3.forward, angles.z);
        }
    }

    /// <summary>
    /// Not an extension method. Velocities are copied before they are zeroed; if source and target
    /// are the same body, it ends at rest.
    /// </summary>
    public static void TransferVelocity(Rigidbody source, Rigidbody target)
    {
        target.velocity = source.velocity;
        target.angularVelocity = source.angularVelocity;
        source.velocity = Vector3.zero;
        source.angularVelocity = Vector3.zero;
    }

    public static void SmoothLookAt(this Transform transform, Vector3 target)
    {
        transform.SmoothLookAt(target, 6.0f);
    }

    /// <summary>
    /// Each call turns Time.deltaTime * damping of the remaining rotation, so it must run every
    /// frame. At 60 fps with the default damping of 6, that is 10 percent per frame, and Slerp
    /// clamps the factor at 1.
    /// </summary>
    public static void SmoothLookAt(this Transform transform, Vector3 target, float damping)
    {
        var targetRotation = Quaternion.LookRotation(target - transform.position);

        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
    }

    /// <summary>
    /// Checks the transform itself first, then each parent in turn up to the root, and returns null
    /// when none of them has the component.
    /// </summary>
    public static T GetComponentInParents<T>(this Transform transform) where T : Component
    {
        T component = transform.GetComponent<T>();
        if (component == null && transform.parent != null)
        {
            component = transform.parent.GetComponentInParents<T>();
        }

        return component;
    }

    /// <summary>
    /// Finds the first scene object of the given type, returning false when there is none.
    /// </summary>
    public static bool TryFindSceneObjectOfType<T>(out T obj) where T : UnityEngine.Object
    {
        var instances = (T[])UnityEngine.Object.FindSceneObjectsOfType(typeof(T));
        if(instances.Length == 0 )
        {
            obj = null;
            return false;
        }

        obj = instances[0];
        return true;
    }
}
