/*
 * Pushes all child rigidbodies against the root's movement each frame. For example, if the root
 * moves +0.1 on x with forceMulti 45, each body receives a force of −4.5 on x.
 */
using UnityEngine;


/// <summary>
/// Attach on a rigid body
/// </summary>
public class AddMovementForce : MonoBehaviour
{
	public float forceMulti = 45f;
	
	Rigidbody[] physObjects;
    Vector3 extraForce;
    Vector3 lastPos;


	// Use this for initialization
	void Start()
	{
		// The list of bodies is cached once, so rigidbodies added later are not pushed.
		physObjects = gameObject.GetComponentsInChildren<Rigidbody>();
		lastPos = transform.root.position;
	}

	void LateUpdate()
	{
        if (lastPos != transform.root.position)
        {
            extraForce = (lastPos - transform.root.position) * forceMulti;
	
		    foreach (Rigidbody rb1 in physObjects)
		    {	    									
			    rb1.AddForce(extraForce);
        }
            
            lastPos = transform.root.position;
        }
	}
}
