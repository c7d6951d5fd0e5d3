/*
 * Extension and static helpers for Unity transforms and rigidbodies. They cover depth-first
 * searches for children by name, a yaw-only field-of-view test, handing velocity from one body to
 * another, per-frame eased turning toward a point, a component lookup up the parent chain, a
 * scene-wide object lookup, and per-axis rotation about a point. The helpers share no state.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Helper methods for working with Transforms.
/// </summary>
public static class TransformUtils
{
    /// <summary>
    /// Depth-first in child order: a child is tested before its own subtree, and the transform
    /// itself is never tested. For root→A→X plus root→B named X, the X under A is returned before
    /// B. Returns null if there is no match.
    /// </summary>
    public static Transform FindChildRecursive( this Transform transform, string name )
    {
        for ( int cIndex = 0; cIndex < transform.transform.childCount; ++cIndex ) {
            Transform child = transform.transform.GetChild( cIndex );
            if ( child.name == name ) {
                return child;
            }
            Transform match = FindChildRecursive( child, name );
            if ( match != null ) {
                return match;
            }
        }
        return null;
    }
    /// <summary>
    /// Collects every match in the same depth-first order, excluding the transform itself; the
    /// result is an empty array when nothing matches.
    /// </summary>
    public static Transform[] FindChildrenRecursive( this Transform transform, string name )
    {
        List<Transform> children = new List<Transform>();
        FindChildrenRecursive( transform, name, children );
        return children.ToArray();
    }
    
    private static void FindChildrenRecursive( Transform transform, string name, List<Transform> children )
    {
        for ( int cIndex = 0; cIndex < transform.transform.childCount; ++cIndex ) {
            Transform child = transform.transform.GetChild( cIndex );
            if ( child.name == name ) {
                children.Add( child );
            }
            FindChildrenRecursive( child, name, children );
        }
    }
    
    /// <summary>
    /// Compares only yaw. A folded angle above 180 becomes 360 minus the angle, so 350 becomes 10.
    /// The result is tested against half of fieldOfView, so 90 accepts up to 45 degrees on either
    /// side.
    /// </summary>
    public static bool IsInFieldOfView( this Transform transform, Vector3 target, float fieldOfView )
    {
        Vector3 vector = target - transform.position;
        Quaternion quaternion = Quaternion.LookRotation( vector, Vector3.up );
        float angle = EvlanixMath.ClampAngle( quaternion.eulerAngles.y - transform.eulerAngles.y );
        if ( angle > 180.0f ) {
            angle = 360.0f - angle;
        }
        return angle <= fieldOfView / 2.0f;
    }
    
    /// <summary>
    /// Target is set before source is zeroed; if both are the same body, it ends up at rest.
    /// </summary>
    public static void TransferVelocity( Rigidbody source, Rigidbody target )
    {
        target.velocity = source.velocity;
        target.angularVelocity = source.angularVelocity;
        source.velocity = Vector3.zero;
        source.angularVelocity = Vector3.zero;
    }
    
    public static void SmoothLookAt( this Transform transform, Vector3 target )
    {
        SmoothLookAt( transform, target, 6.0f );
    }
    
    /// <summary>
    /// Eases a fraction of the remaining turn each call: at 60 fps with damping 6, t is 0.1, so 10%
    /// of the remaining angle is closed per frame; a t of 1 or more snaps straight to the target.
    /// </summary>
    public static void SmoothLookAt( this Transform transform, Vector3 target, float damping )
    {
        Quaternion rotation = Quaternion.LookRotation( target - transform.position );
        transform.rotation = Quaternion.Slerp( transform.rotation, rotation, Time.deltaTime * damping );
    }
    
    /// <summary>
    /// Checks this transform first, then each parent upward, and returns null if none has a T.
    /// </summary>
    public static T GetComponentInParents<T>( this Transform transform ) where T : Component
    {
        T component = transform.GetComponent<T>();
        if ( component == null && transform.parent != null ) {
            component = GetComponentInParents<T>( transform.parent );
        }
        return component;
    }
    
    /// <summary>
    /// Returns the first object FindSceneObjectsOfType gives; this code sets no order. When none is
    /// found, it returns false and sets obj to null.
    /// </summary>
    public static bool TryFindSceneObjectOfType<T>( out T obj ) where T : Object
    {
        T[] objects = (T[])Object.FindSceneObjectsOfType( typeof( T ) );
        if ( objects.Length == 0 ) {
            obj = null;
            return false;
        }
        obj = objects[ 0 ];
        return true;
    }
	
    /// <summary>
    /// The axis parameter is the point rotated around. Rotations are applied about world X, then Y,
    /// then Z, skipping zero components; the order matters because rotations do not commute.
    /// </summary>
    public static void RotateAround( this Transform transform, Vector3 axis, Vector3 angles )
    {
        if( angles.x != 0 ) {
            transform.RotateAround( axis, Vector3.right, angles.x );
        }
        if( angles.y != 0 ) {
            transform.RotateAround( axis, Vector3.up, angles.y );
        }
        if( angles.z != 0 ) {
            transform.RotateAround( axis, Vector3.forward, angles.z );
        }
    }
}
