using System;
using System.Linq;
using UnityEngine;

public static class ControllerColliderHitExtensions {

	#region collision detection

	/* NOTE:
	 * If hit == colliderHit occurs, CharacterMotor will call Collider.GetPenetrationDistance() to address the unit
	 * back from that collider and the character may lose ground contact if further from the ground than "feelersize" (N newton)
	 * Only possible, because we ignore slopes with Slope Limit 90 and always call Move() with false surface distance... 
	 * But should not happen with walls if we set Radius smaller than 1 (the pivot of our character!)
	 * This is a silent bug in the Unity C# CharacterMotor component. It will somehow help, if setting the x axis to zero.
	 */

	// prevent unity character controller from teleporting us back if colliding with side. Gets called on every single update!!!!
	// Returns: true if a valid frontal collision was detected, false otherwise.
	public static bool CollidedFront(this ControllerColliderHit hit) {
		// Treats a hit as frontal only if it lies ahead in z, above the lower body and within 45°,
		// and a short raycast confirms it.
		if (hit == null) {
			Log.Error(string.Empty, "Unable to check for frontal collider hit when hit is null");
			return false;
		}

		Vector3 colliderY0 = hit.controller.GetWorldCenterPosition();
		// 1.) check if collider is in front - NOTE: With Unity's CharacterController.velocity we could check if this i really happens while moving towards or against the normal only (no precision/speed advantage)
		if(hit.point.z > colliderY0.z && Vector3.Distance(colliderY0, hit.point) < hit.controller.radius * 2f) {
			// 2.) only for real collisions
			if(hit.point.y > colliderY0.y - (hit.controller.height / 2f - hit.controller.radius*1.25f)) {
				// The angle is measured in the z-x plane, so vertical offset does not affect it.
				float collisionAngle = Mathf.Rad2Deg * EvlanixMath.GetAngle(new Vector2(colliderY0.z, colliderY0.x), new Vector2(hit.point.z, hit.point.x));
				collisionAngle = Mathf.Abs(collisionAngle);
				Log.Debug(hit, "Collision Angle: {0}", collisionAngle);
				float goodAngle = 45;
				bool isValid = collisionAngle < goodAngle;
				if(isValid) {
					// 4.) vertical fast move backwards thru collider check (prevents preemptive raycasts == illegal direction collision detection without raycast or velocity.z)
					// angle is good, but is the hero actually penetrating (happens in fast runs)? we need to prevent teleporting backwards in such a case
					LayerMask layerMask = LayerMaskUtil.NewWithLayers(hit.collider.gameObject.layer);
					Vector3 direction;
					float finalRayLength = 0.5f;
					Vector3 target;
					if(hit.collider.TryGetWorldCenterPosition(out target)) {
						direction = target - hit.point;
					}else{
						direction = hit.collider.transform.position - hit.point;
					}
					direction.Normalize();
					Vector3 origin;
					// Starts 0.25 before the hit point and runs 0.5 toward the collider centre,
					// straddling the surface.
					origin = hit.point + direction * -(finalRayLength / 2f);	// half the way outside point, half within = full hit if valid
					RaycastHit[] hits = Physics.RaycastAll(origin, direction, finalRayLength, layerMask.value);
					Debug.DrawRay(origin, direction * finalRayLength, Color.red, 10);
					// Only a ray hit on this same collider confirms the contact. Other colliders
					// on that layer do not count.
					isValid = hits.Where(item => item.collider == hit.collider).Count() > 0;
					if(!isValid) {
						Log.Warning(hit, "Detected an invalid collision due to unity being WRONG!!! Ignoring it...");
					}
				}
				return isValid;
			}
		}
		return false;
	}

	public static void VisualizeInEditor(this ControllerColliderHit hit) {
	}

	//http://answers.unity3d.com/questions/239079/my-charactercontroller-slides-down-colliders.html
	//http://api.unity3d.com/viewer/?page=CharacterController&revision=5.1f2
	// detect if side was collided ONLY, for any reason, even if feeler causes collision and it should not?!!
	// Returns: true if the collision is a true sideway collision
	public static bool CollidedSides(this ControllerColliderHit hit) {
		// Any non-zero x offset from the controller centre counts, however small.
		Vector3 direction = hit.point - (hit.controller.transform.position + hit.controller.center);
		bool sidesCollision = direction.x != 0;	// if a .y and .z component, then character is falling / rising - we are only interested in x tho
		return sidesCollision;
	}

	// Returns: true if the collision is a sideway collision at the base
	public static bool CollidedBottom(this ControllerColliderHit hit) {
		// The y of the lower hemisphere centre. Example: position y 0, center y 1, height 2,
		// radius 0.5 gives 0.5.
		float localBottomBoundY = hit.controller.transform.position.y + hit.controller.center.y - (hit.controller.height / 2f - hit.controller.radius);
		return hit.point.y <= localBottomBoundY;
	}
	
	// Returns: how fast this character should slide off of this slope, based on gravity
	public static Vector3 GetSlideVelocity(this ControllerColliderHit hit, float gravity) {
		// Only the horizontal part of the normal is kept, so flat ground with normal (0,1,0)
		// yields zero.
		Vector3 adjustedVelocity = hit.normal * gravity;
		adjustedVelocity.y = 0;
		return adjustedVelocity;
	}
	
	// stop sliding from edges if a valid colider hit was detected
	// treat slide direction as hitrection and calculate angle between that and x axis!
	// Returns: true if this unity mesh collider has a valid collision hit
	public static bool IsValidMeshColliderSlide(this ControllerColliderHit hit) {
		// Only MeshColliders qualify. Normals within 20° of up are treated as walkable rather than
		// a slide.
		if(hit.collider is MeshCollider) {
			float angle = Vector2.Angle(hit.normal.ToVector2(false), Vector2.up);
			return Mathf.Abs(angle) > 20;
		}
		return false;
	}
	#endregion
}
