/*
 * One-shot inspector check that logs whether a collider lies below within _distance using a
 * capsule cast. The cast comes from the CharacterController when one is present and from the
 * CapsuleCollider otherwise. Ticking the flag runs the check once and clears it.
 */
using UnityEngine;

public class CapsuleCastTest : MonoBehaviour
{
	public float _distance = 5f;
	public bool _isColliderBelowWithinDistance;

	private CharacterController _characterController;
	private CapsuleCollider _capsuleCollider;

	private void Awake()
	{
		_characterController = GetComponent<CharacterController>();
		_capsuleCollider = GetComponent<CapsuleCollider>();
	}

	private void Update()
	{
		if (!_isColliderBelowWithinDistance)
			return;

		_isColliderBelowWithinDistance = false;

		if (_characterController != null)
			Log.Debug(this, "CharacterController: IsColliderBelowWithinDistance({0}): {1}", _distance, _characterController.IsColliderBelowByCapsuleCast(_distance, true));
		else
			Log.Debug(this, "CapsuleCollider: IsColliderBelowWithinDistance({0}): {1}", _distance, _capsuleCollider.IsColliderBelowByCapsuleCast(_distance, true));
	}
}
