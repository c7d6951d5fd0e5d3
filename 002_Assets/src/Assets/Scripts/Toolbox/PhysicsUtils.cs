/*
 * Downward ground checks and trigger-skipping casts for character controllers and capsule
 * colliders. Each "below" helper derives a ray origin, sphere centre or capsule endpoints from the
 * collider. It then either calls Unity's Physics cast directly or, when ignoreTriggers is set,
 * goes through the matching IgnoreTriggers method. That method re-casts past each trigger it hits
 * until it finds a non-trigger collider or runs out of distance. Bool overloads report whether
 * something was hit, and Collider overloads return the collider or null.
 */
using UnityEngine;

public static class PhysicsUtils
{
    /// <summary>
    /// Gap stepped past a trigger's hit point before re-casting, so the next cast does not start on
    /// the trigger's surface. A trigger within this gap of the cast's end stops the search with no
    /// hit: for distance 1 and a trigger at 0.95, 1 - 1.05 &lt; 0.
    /// </summary>
    static float TIGGER_COLLISION_SKIP_DISTANCE = 0.1f;

    public static Collider GetColliderBelowByRayCast(CharacterController source, float distance, bool ignoreTriggers)
    {
        return GetColliderBelowByRayCast(source.GetBottomWorldPosition(), distance, ignoreTriggers);
    }

    public static Collider GetColliderBelowByRayCast(Vector3 origin, float distance, bool ignoreTriggers)
    {
        // A mask of -1 sets every bit, so all layers are tested. With ignoreTriggers false,
        // whether triggers are hit is left to Unity's default query setting.
        if (ignoreTriggers)
        {
            return RayCastIgnoreTriggers(origin, Vector3.down, distance, -1);
        }

        RaycastHit hit = new RaycastHit();
        bool hasHit = Physics.Raycast(new Ray(origin, Vector3.down), out hit, distance);
        return hasHit ? hit.collider : null;
    }

    public static bool IsColliderBelowByRayCast(Vector3 origin, float distance, bool ignoreTriggers)
    {
        if (ignoreTriggers)
        {
            return RayCastIgnoreTriggers(origin, Vector3.down, distance, -1) != null;
        }
        return Physics.Raycast(origin, Vector3.down, distance);
    }

    /// <summary>
    /// Follows the same walk as the Collider overload but reports success and the final hit. When
    /// it stops at a trigger too close to the end, it returns false while hit still holds that
    /// trigger.
    /// </summary>
    public static bool RayCastIgnoreTriggers(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
    {
        hit = new RaycastHit();
        if (Physics.Raycast(origin, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    return RayCastIgnoreTriggers(hit.point + direction * TIGGER_COLLISION_SKIP_DISTANCE, direction, out hit, distance - hit.distance, layerMask);
                }
                return false;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first non-trigger collider along the ray within distance, recursing once per
    /// trigger crossed. It returns null on a miss or when a trigger leaves no room past the gap.
    /// </summary>
    public static Collider RayCastIgnoreTriggers(Vector3 origin, Vector3 direction, float distance, int layerMask)
    {
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(origin, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                // A recast happens only if something remains after the gap: distance 2 with a
                // trigger 0.5 away leaves 2 - 0.6 = 1.4, so the ray restarts 0.1 beyond the hit
                // point.
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    return RayCastIgnoreTriggers(hit.point + direction * TIGGER_COLLISION_SKIP_DISTANCE, direction, distance - hit.distance, layerMask);
                }
                return null;
            }
            return hit.collider;
        }
        return null;
    }

    public static bool IsColliderBelowByCapsuleCast(this CharacterController source, float distance, bool ignoreTriggers)
    {
        Vector3 origin = source.GetWorldCenterPosition();
        // The capsule endpoints sit a quarter of the height on either side of the centre along the
        // controller's local up, so height 2 gives points 0.5 above and below. The cast itself
        // still goes straight down in world space.
        float castOffset = source.height / 4;

        Vector3 castUpPosition = origin + source.transform.TransformDirection(Vector3.up) * castOffset;
        Vector3 castDownPosition = origin + source.transform.TransformDirection(Vector3.down) * castOffset;

        return IsColliderBelowByCapsuleCast(castUpPosition, castDownPosition, source.radius, distance, ignoreTriggers);
    }

    public static bool IsColliderBelowByCapsuleCast(this CapsuleCollider source, float distance, bool ignoreTriggers)
    {
        Vector3 origin = source.GetWorldCenterPosition();
        float castOffset = source.height / 4;

        Vector3 originUp = Vector3.up;

        // CapsuleCollider.direction is 0 for the X axis, 1 for Y and 2 for Z. Y is kept for 1 and
        // for any other value, so the endpoints follow the capsule's own long axis.
        if (source.direction == 0)
        {
            originUp = Vector3.right;
        }
        else if (source.direction == 2)
        {
            originUp = Vector3.forward;
        }

        Vector3 castUpPosition = origin + source.transform.TransformDirection(originUp) * castOffset;
        Vector3 castDownPosition = origin + source.transform.TransformDirection(-originUp) * castOffset;

        return IsColliderBelowByCapsuleCast(castUpPosition, castDownPosition, source.radius, distance, ignoreTriggers);
    }

    public static bool IsColliderBelowByCapsuleCast(Vector3 point1, Vector3 point2, float radius, float distance, bool ignoreTriggers)
    {
        if (ignoreTriggers)
        {
            return CapsuleCastIgnoreTriggers(point1, point2, radius, Vector3.down, distance, -1) != null;
        }

        return Physics.CapsuleCast(point1, point2, radius, Vector3.down, distance);
    }

    public static bool CapsuleCastIgnoreTriggers(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
    {
        hit = new RaycastHit();
        if (Physics.CapsuleCast(point1, point2, radius, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    // Both endpoints advance by the hit distance plus the gap, and distance
                    // shrinks by the same amount. Each recursion therefore consumes more than 0.1,
                    // which bounds the depth by distance / 0.1.
                    point1 = point1 + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    point2 = point2 + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    distance = distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);

                    return CapsuleCastIgnoreTriggers(point1, point2, radius, direction, out hit, distance, layerMask);
                }
                return false;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collider counterpart of the overload above: returns the first non-trigger collider swept
    /// within distance, or null.
    /// </summary>
    public static Collider CapsuleCastIgnoreTriggers(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float distance, int layerMask)
    {
        RaycastHit hit = new RaycastHit();
        if (Physics.CapsuleCast(point1, point2, radius, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    point1 = point1 + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    point2 = point2 + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    distance = distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);

                    return CapsuleCastIgnoreTriggers(point1, point2, radius, direction, distance, layerMask);
                }
                return null;
            }
            return hit.collider;
        }
        return null;
    }

    public static Collider GetColliderBelowBySphereCast(CharacterController source, float distance, bool ignoreTriggers)
    {
        Vector3 origin = source.GetWorldCenterPosition();
        float castOffset = source.height / 4;
        // The sphere starts a quarter of the height below the centre, along the controller's local
        // down.
        Vector3 castDownPosition = origin + source.transform.TransformDirection(Vector3.down) * castOffset;
        // This overload passes a mask built by LayerMaskUtil.NewWithoutLayers from the
        // controller's own layer; the controller overload of IsColliderBelowBySphereCast passes no
        // such mask.
        int layerMask = (int)LayerMaskUtil.NewWithoutLayers(source.gameObject.layer);

        return GetColliderBelowBySphereCast(castDownPosition, source.radius, distance, ignoreTriggers, layerMask);
    }

	/// <summary>
	/// When the caller omits layerMask it defaults to -1, testing all layers, and it applies on
	/// both the trigger-skipping and the direct path.
	/// </summary>
	public static Collider GetColliderBelowBySphereCast(Vector3 origin, float radius, float distance, bool ignoreTriggers, int layerMask = -1)
	{
		if (ignoreTriggers)
		{
			return SphereCastIgnoreTriggers(origin, radius, Vector3.down, distance, layerMask);
		}

		RaycastHit hit = new RaycastHit();
		Ray ray = new Ray(origin, Vector3.down);
		bool hasHit = Physics.SphereCast(ray, radius, out hit, distance, layerMask);
		return hasHit ? hit.collider : null;
	}

    public static bool IsColliderBelowBySphereCast(CharacterController source, float distance, bool ignoreTriggers)
    {
        Vector3 origin = source.GetWorldCenterPosition();
        float castOffset = source.height / 4;
        // The sphere starts a quarter of the height below the centre, as in
        // GetColliderBelowBySphereCast, but no layer is excluded.
        Vector3 castUpPosition = origin + source.transform.TransformDirection(Vector3.down) * castOffset;

        return IsColliderBelowBySphereCast(castUpPosition, source.radius, distance, ignoreTriggers);
    }

    public static bool IsColliderBelowBySphereCast(Vector3 origin, float radius, float distance, bool ignoreTriggers)
    {
        if (ignoreTriggers)
        {
            return SphereCastIgnoreTriggers(origin, radius, Vector3.down, distance, -1) != null;
        }

        Ray ray = new Ray(origin, Vector3.down);
        return Physics.SphereCast(ray, radius, distance);
    }

    public static bool SphereCastIgnoreTriggers(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float distance, int layerMask)
    {
        hit = new RaycastHit();
        if (Physics.SphereCast(origin, radius, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    // The centre moves past the trigger by the hit distance plus the gap, and the
                    // remaining distance shrinks by the same amount.
                    origin = origin + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    distance = distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);

                    return SphereCastIgnoreTriggers(origin, radius, direction, out hit, distance, layerMask);
                }
                return false;
            }
            return true;
        }

        return false;
    }

    public static Collider SphereCastIgnoreTriggers(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask)
    {
        RaycastHit hit = new RaycastHit();
        if (Physics.SphereCast(origin, radius, direction, out hit, distance, layerMask))
        {
            if (hit.collider.isTrigger)
            {
                if (distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE) > 0)
                {
                    origin = origin + direction * (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);
                    distance = distance - (hit.distance + TIGGER_COLLISION_SKIP_DISTANCE);

                    return SphereCastIgnoreTriggers(origin, radius, direction, distance, layerMask);
                }
                return null;
            }
            return hit.collider;
        }
        return null;
    }
}
