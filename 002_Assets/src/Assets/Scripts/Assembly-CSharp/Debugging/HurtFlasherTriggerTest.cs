/*
 * Ticking _trigger flashes the HurtFlasher using the color of the UIWidget on this object.
 */
using UnityEngine;

[RequireComponent(typeof(HurtFlasher))]
public class HurtFlasherTriggerTest : MonoBehaviour
{
	public bool _trigger;
	
	private void Update()
	{
		if (!_trigger)
			return;
		
		_trigger = false;

		GetComponent<HurtFlasher>().Flash(GetComponent<UIWidget>().color);
	}
}
