/*
 * Derives world-space points on a CharacterController's capsule and casts rays from its center.
 * Positions add center directly to transform.position, so the controller's rotation and scale are
 * not applied. Top and bottom lie half the height above and below that point along world y.
 */
using UnityEngine;

public static class CharacterControllerExtensions
{

    public static Vector3 GetBottomWorldPosition(this CharacterController characterController)
    {
        Vector3 position = characterController.transform.position + characterController.center;
        position.y -= characterController.height / 2.0f;
        return position;
    }
    public static Vector3 GetTopWorldPosition(this CharacterController characterController)
    {
        Vector3 position = characterController.transform.position + characterController.center;
        position.y += characterController.height / 2.0f;
        return position;
    }

    /// <summary>
    /// The ray start moves out by the radius only when direction is exactly Vector3.left or
    /// Vector3.right, so side checks begin at the capsule's edge. Any other direction starts from
    /// the center plus rayCastOffset. Returns null when nothing is hit within distance.
    /// </summary>
    public static Collider GetColliderSide(this CharacterController characterController, Vector3 direction, float distance, Vector3 rayCastOffset)
    {
        RaycastHit hit = new RaycastHit();

        if (direction == Vector3.left)
        {
            rayCastOffset -= new Vector3(characterController.radius, 0);
        }
        else if (direction == Vector3.right)
        {
            rayCastOffset += new Vector3(characterController.radius, 0);
        }

        bool didHit = Physics.Raycast(new Ray(characterController.GetWorldCenterPosition() + rayCastOffset, direction), out hit, distance);
        return (didHit) ? hit.collider : null;
    }

   public static Vector3 GetWorldCenterPosition( this CharacterController characterController)
    {
        return characterController.transform.position + characterController.center;
    }

   /// <summary>
   /// The ray has no length limit. The distance is measured from the capsule surface, so a hit 3
   /// units from the center with radius 0.5 gives 2.5.
   /// </summary>
   public static bool TryGetWallXDistance( this CharacterController characterController, Vector3 direction, out float distance )
   {
       RaycastHit hit = new RaycastHit();
       
       if (Physics.Raycast(
           new Ray(characterController.GetWorldCenterPosition(), direction),
           out hit))
       {
           distance = hit.distance - characterController.radius;
           return true;
       }
       
       distance = 0f;
       return false;
   }
}
