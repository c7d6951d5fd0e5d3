/*
 * When a collider tagged TriggerDoorSmash enters, this opens that object's doors and resets them
 * after 1.2 times their open duration. For example, a 2 s open duration resets after 2.4 s.
 */
using ZensaLor;
using UnityEngine;

public class DoorActivator : MonoBehaviour
{
	private DoorController _doorController;
	
	private void OnTriggerEnter(Collider other)
	{
		var tag = ObjectTagHelper.GetObjectTag(other);
		
		if (tag == ObjectTag.TriggerDoorSmash)
		{
			_doorController = other.GetComponent<DoorController>();
			_doorController.OpenDoors( null, true);
			ActionUtils.CallDelayed(this, _doorController._durationOpen * 1.2f, _doorController.ResetDoors );
		}
	}
}
