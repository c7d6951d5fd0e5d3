/*
 * Calls CoroutineManager.Initialize from the Awake of whatever object carries this component.
 */
using ZensaLor;
using UnityEngine;

public class CoroutineManagerKickStarter : MonoBehaviour
{
	private void Awake()
	{
		CoroutineManager.Initialize();
	}
}
