/*
 * Sums forward movement along z only: moving from z 0 to 5 adds 5, moving back to 3 is ignored
 * without moving the reference, and then moving to 6 adds 1, giving 6.
 */
using ZensaLor;
using UnityEngine;

public class Odometer {

	private float _positionDelta;
	private float _distanceTravelled;

	public Odometer(Vector3 startingPosition) {
		_positionDelta = startingPosition.z ;
		_distanceTravelled = 0f;
	}

	public void Update(Vector3 currentPosition) {
		if(currentPosition.z < _positionDelta) {
			return;
		}
		_distanceTravelled += currentPosition.z - _positionDelta;

		_positionDelta = currentPosition.z;
	}

	public float DistanceTravelled {
		get { return _distanceTravelled; }
	}
}
