/*
 * Deactivates its GameObject on Awake in play mode only, leaving it active in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeactivateOnAwake : MonoBehaviour
{
	private void Awake()
	{
		if (Application.isPlaying)
			gameObject.SetActive(false);
	}
}
