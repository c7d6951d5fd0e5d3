using UnityEngine;

public class AngleCheck : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Logs every frame and needs PlayerController.instance to be set.
		Log.Debug( this, "Angle {0}", GetHorizontalAngle( PlayerController.instance.transform.position, transform.position ) );
	}
	
	float GetHorizontalAngle( Vector3 position1, Vector3 position2 ) {
		// Uses (z, x) as the horizontal plane, ignoring height. The result is treated as radians
		// and converted to degrees.
		float angle = EvlanixMath.GetAngle( new Vector2 ( position1.z, position1.x ), new Vector2( position2.z, position2.x ) );
		angle *= Mathf.Rad2Deg;
		return angle;
	}
}
