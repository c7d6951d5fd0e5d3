using UnityEngine;

// The enemies' mover: a capsule moved by deltas that stops on the floor below, turns slowly and tests the ground by ray.
[RequireComponent(typeof(CapsuleCollider))]
public class RigidbodyCharacterController : MonoBehaviour
{
    public float _groundBufferDistance = 0.1f;

    private CapsuleCollider _capsuleCollider;

    public CapsuleCollider CapsuleCollider
    {
        get
        {
            if (_capsuleCollider == null)
            {
                _capsuleCollider = GetComponent<CapsuleCollider>();
            }
            return _capsuleCollider;
        }
    }

    public float DistanceFromCenterToBase
    {
        get { return CapsuleCollider.height / 2f - CapsuleCollider.center.y + _groundBufferDistance; }
    }

    public bool IsGrounded
    {
        get { return PhysicsUtils.RayCastIgnoreTriggers(transform.position, -transform.up, DistanceFromCenterToBase, -1) != null; }
    }

    public bool IsColliderBelow(float distance, bool ignoreTriggers)
    {
        return PhysicsUtils.IsColliderBelowByRayCast(transform.position, distance + DistanceFromCenterToBase, ignoreTriggers);
    }

    // Moves by delta; a fall ends standing on the first solid collider below.
    public void Move(Vector3 delta)
    {
        Vector3 position = transform.position + new Vector3(delta.x, 0f, delta.z);
        if (delta.y < 0f)
        {
            RaycastHit hit;
            float reach = DistanceFromCenterToBase - _groundBufferDistance;
            if (PhysicsUtils.RayCastIgnoreTriggers(position, Vector3.down, out hit, reach - delta.y, -1))
            {
                position.y = Mathf.Max(position.y + delta.y, hit.point.y + reach);
                transform.position = position;
                return;
            }
        }
        position.y += delta.y;
        transform.position = position;
    }

    // The step towards target at speed units a second, horizontal unless includeHeight.
    public Vector3 GetMovementDelta(Vector3 target, float speed, bool includeHeight)
    {
        Vector3 direction = target - transform.position;
        if (!includeHeight)
        {
            direction.y = 0f;
        }
        float step = speed * Time.deltaTime;
        return direction.magnitude <= step ? direction : direction.normalized * step;
    }

    // Turns about y towards target by at most degreesPerSecond this frame.
    public void LookAtSlowly(Vector3 target, float degreesPerSecond)
    {
        Vector3 direction = target - transform.position;
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
        {
            return;
        }
        float current = transform.eulerAngles.y;
        float wanted = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        float difference = Mathf.DeltaAngle(current, wanted);
        float turn = Mathf.Clamp(difference, -degreesPerSecond * Time.deltaTime, degreesPerSecond * Time.deltaTime);
        transform.rotation = Quaternion.Euler(0f, current + turn, 0f);
    }
}
