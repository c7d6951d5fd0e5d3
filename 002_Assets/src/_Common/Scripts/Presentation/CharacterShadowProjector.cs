using UnityEngine;
using ZensaLor;

[RequireComponent(typeof(Projector))]
public class CharacterShadowProjector : PoolableObject {

	public float _offsetFeet = 1.5f;
	public float _projectorSizeOffset = 0.25f;	// used if projector size is larger than character, so it can disappear under the feet

	Vector3 _positionOffset;
	Projector _projector;

	protected override void Awake() {
		base.Awake();
		// enable projector -> if misplaced, it is visible for one frame falsely by default!
		SetProjectorEnabled(true);
	}

	public void SetProjectorEnabled(bool enabled) {
		if(_projector == null) {
			_projector = GetComponent<Projector>();
		}
		_projector.enabled = enabled;
	}

	public void Initialize(float shadowSize, float farClipPlane) {
		_positionOffset = new Vector3(0, _offsetFeet, 0);

		// HACK: DistanceLinkedGameObject forced awake call on this before it's trasnform has been assigned....
		if(_projector == null) {
			_projector = GetComponent<Projector>();
		}
		_projector.orthographicSize = shadowSize;
		_projector.farClipPlane = farClipPlane;

		UpdateLightAngleOffset();
	}

	/*
	 * NOTE!!!
	 * IMPORTANT: Call this when instantiated, each time Light Level is finished generating
	 * and if PrimaryAreaLight changes
	 */
	public void UpdateLightAngleOffset() {
		// Without a level generator or light, the previous rotation and offset are kept.
		if(SingletonMonoBehaviour<LevelGenerator>.instance == null || SingletonMonoBehaviour<LevelGenerator>.instance.PrimaryAreaLight == null) {
			Log.Warning(this, "No primary area light detected, ignoring call");
			return;
		}
		transform.eulerAngles = SingletonMonoBehaviour<LevelGenerator>.instance.PrimaryAreaLight.transform.eulerAngles;

		/*
		 * Calculate offsetFeet based on angle (Projector.offsetFeet is legacy!)
		 * Modeled as triangle, find last leg (face at ground) length
		 */
		Vector3 lightDirection = transform.forward;

		Vector3 origin = new Vector3(0f,_offsetFeet,0f);	// start assumption: start position = cone
		Vector3 hitXZ = origin;
		// Example: a 45° downward light and _offsetFeet 1.5 reach the ground at about 2.2 after
		// seven 0.1 steps.
		float lightZOffsetCompensation = _offsetFeet;	// point higher light in higher directions (don't know why the feet offset isn't compensated by default)
		
		int iterationCount = 0;
		// find endpoint at ground -> move hit along projection ray until y at ground
		while(hitXZ.y > 0 && iterationCount < 50) {	// prevent endless loop
			iterationCount++;
			lightZOffsetCompensation += 0.1f;
			hitXZ = origin + lightDirection * (lightZOffsetCompensation);
		}
		if(iterationCount >= 50) {
			_positionOffset = new Vector3(0f, _offsetFeet, 0f);
		}else{
			// Example: orthographicSize 2 and _projectorSizeOffset 0.25 give 0.5.
			float halfProjectorSize = _projector.orthographicSize * _projectorSizeOffset;
			_positionOffset = new Vector3(-(hitXZ.x - halfProjectorSize), _offsetFeet, -(hitXZ.z - halfProjectorSize));
		}
	}

	public void UpdatePosition(Vector3 position) {
		transform.position = position + _positionOffset;
	}
}
