/*
 * Tests pushing a CharacterController off slide obstacles. Each controller hit stores the hit
 * normal, flattened horizontally, as a slide offset and starts a single check coroutine. Every
 * fixed update, that coroutine casts a ray down near the hit point until the ground below is no
 * longer tagged ObstacleSlide. LateUpdate applies gravity plus the offset scaled by a quarter of
 * gravity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class CharacterControllerSlideTest : MonoBehaviour
{
	public float _gravity = 20f;

	private CharacterController _characterController;
	private bool _isSlideEndCheckRunning;
	private Vector3 _slideOffset = Vector3.zero;

	private void Awake()
	{
		_characterController = GetComponent<CharacterController>();
	}
	
	private void OnControllerColliderHit(ControllerColliderHit hit)
	{
		_slideOffset = hit.normal;
		// Zeroing y keeps the push horizontal. For example, a normal of (0.6, 0.8, 0) becomes
		// (0.6, 0, 0).
		_slideOffset.y = 0f;

		StartSlideEndCheck(hit);
	}

	private void StartSlideEndCheck(ControllerColliderHit hit)
	{
		// Only one check runs at a time, but later hits still overwrite the offset.
		if (_isSlideEndCheckRunning)
			return;

		_isSlideEndCheckRunning = true;
		StartCoroutine(SlideEndCheck(hit.point - transform.position));
	}

	private IEnumerator SlideEndCheck(Vector3 slideHitTransformRaycastOffset)
	{
		// Raising the origin by 1 starts the 5-unit downward ray above the contact point so it can
		// hit that surface.
		slideHitTransformRaycastOffset += new Vector3(0f, 1f, 0f);
		bool isHittingSlide = true;
		var hit = new RaycastHit();

		while (isHittingSlide)
		{
			yield return new WaitForFixedUpdate();

			var ray = new Ray(transform.position + slideHitTransformRaycastOffset, Vector3.down);
			if (Physics.Raycast(ray, out hit, 5f))
			{
				var objectTag = ObjectTagHelper.GetObjectTag(hit.collider);
				isHittingSlide = objectTag == ObjectTag.ObstacleSlide;
			}
			else
			{
				isHittingSlide = false;
			}
		}

		// If we have cleared the slide area change the movement to default forward.
		_slideOffset = Vector3.zero;
		_isSlideEndCheckRunning = false;
	}

	private void LateUpdate()
	{
		Log.Debug(this, _slideOffset != Vector3.zero ? "Slide Frame" : "Not Slide Frame");

		// Apply gravity
		Vector3 moveDelta = new Vector3(0f, -_gravity, 0f);
		// With gravity 20 and offset (0.6, 0, 0), the move per second is (0.6 × 5, -20, 0) = (3,
		// -20, 0).
		moveDelta += _slideOffset * (_gravity / 4f);

		_characterController.Move(moveDelta * Time.deltaTime);
	}
}
