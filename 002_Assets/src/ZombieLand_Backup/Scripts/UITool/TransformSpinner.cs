/*
 * Rotates its transform every frame by _spinSpeed degrees per second around each local axis.
 */
using UnityEngine;

public class TransformSpinner : MonoBehaviour {
	public Vector3 _spinSpeed;

	private void Update () {
		transform.localEulerAngles += _spinSpeed * Time.deltaTime;
	}
}
