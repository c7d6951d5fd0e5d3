/*
 * Runs in edit mode too. Ticking _test recomputes the distance from the transform to the capsule's
 * base, then logs the ray-cast grounded result and the collider-below result.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CapsuleGroundedTest : MonoBehaviour
{
	public bool _test;
	public float _groundBufferDistance;
	public float _levelBlockBelowDistance = 1f;

	private float _distanceFromCenterToBase;

	private void Update()
	{
		if (!_test)
			return;

		_test = false;

		var capsuleCollider = (CapsuleCollider) collider;

		// Half the height minus center y plus the buffer. For example, height 2, center y 0.5 and
		// buffer 0.1 give 1 - 0.5 + 0.1 = 0.6.
		_distanceFromCenterToBase = capsuleCollider.height / 2f - capsuleCollider.center.y + _groundBufferDistance;

		float distance = 5f * _levelBlockBelowDistance;

		Log.Debug(this, "IsGrounded: {0}, IsColliderBelow(distance:={1}): {2}", IsGrounded, distance, IsColliderBelow(distance, true));
	}
	
	public bool IsColliderBelow(float distance, bool ignoreTriggers)
	{
		return PhysicsUtils.IsColliderBelowByRayCast(transform.position, distance + _distanceFromCenterToBase, ignoreTriggers);
	}

	public bool IsGrounded
	{
		get
		{
			// Uses the distance cached by the last test, which is zero before the first test runs.
			return PhysicsUtils.RayCastIgnoreTriggers(transform.position, -transform.up, _distanceFromCenterToBase, -1) != null;
		}
	}
}
