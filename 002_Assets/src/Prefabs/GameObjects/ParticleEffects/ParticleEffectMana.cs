using UnityEngine;
using System.Collections.Generic;
using System;

public class ParticleEffectMana : ParticleEffectShuriken
{
	public GoEaseType _easeType;
	public Transform _emitFrom;
	public Transform _emitTo;

	private Vector3 _emissionPositionOffset;
	private Quaternion _lastRotation = Quaternion.identity;

	private int _maxParticles;
	private GoSpline _spline;
	private ParticleSystem.Particle[] _particles;
	private List<uint> _particleHashCodes;
	protected Func<float, float, float, float, float> _easeFunction;

	protected override void Awake()
	{
		base.Awake();
		// A buffer of 30 is used until Initialize resizes it to maxParticles.
		_particles = new ParticleSystem.Particle[30];

		_easeFunction = GoTweenUtils.easeFunctionForType(_easeType);
	}

	/// <summary>
	/// Left empty so no timer runs. Auto destruction happens in MoveParticles once the system is no
	/// longer alive.
	/// </summary>
	protected override void StartAutoDestructTimer()
	{
	}

	public void Initialize(int maxParticles, Transform emitFrom, Transform emitTo)
	{
		_maxParticles = maxParticles;

		_particles = new ParticleSystem.Particle[maxParticles];
		// The rate equals the cap. For example, 10 gives 10 particles per second.
		particleSystem.emissionRate = maxParticles;
		_emitFrom = emitFrom;
		_emitTo = emitTo;

		_particleHashCodes = new List<uint>(maxParticles);

		RecalculateSpline();

		// Particles move only when the camera moves, not every frame.
		CameraFollow.OnCameraMoved += MoveParticles;
	}

	void RecalculateSpline()
	{
		_spline = GenerateSpline(_emitFrom.position, _emitTo.position);
		// Records where the emitter was when the spline was built. offsetPosition later shifts the
		// cached spline by how far the emitter has moved since.
		_emissionPositionOffset = _emitFrom.position;
	}

	void MoveParticles()
	{
		if (_autoDestruct && !particleSystem.IsAlive())
		{
			// If particle emission has stopped and we need to auto destruct, then unsubscribe from the
			// move particles caller (so that there isn't a leak), then destroy this prefab
			CameraFollow.OnCameraMoved -= MoveParticles;
			ObjectPoolController.Destroy(gameObject);
			return;
		}

		// Only ever recalculate the spline when the camera rotation has changed
		if (SingletonMonoBehaviour<CameraFollow>.instance.transform.rotation != _lastRotation)
			RecalculateSpline();

		_lastRotation = SingletonMonoBehaviour<CameraFollow>.instance.transform.rotation;

		int particleCount = particleSystem.GetParticles(_particles);
		var offsetPosition = _emitFrom.position - _emissionPositionOffset;

		for (int i = 0; i < particleCount; i++)
		{
			// With no ease function, a lifetime of 0.25 out of a startLifetime of 1 gives 0.75.
			float normalizedTime = 1f - GetEasedTime(
				_particles[i].lifetime,
				_particles[i].startLifetime);

			// Clamp the normalized time min
			if (normalizedTime < 0.05f)
			{
				// We're getting the last frame(s) of the particle, so, check to see if this particle has already
				// been counted - check by seeing if the hash code exists in the *particles in spline* list. If
				// it hasn't already been counted, then add it to the *particles in spline* list
				var particleHashCode = _particles[i].randomSeed;

				// randomSeed serves as the particle's identity. The list holds at most
				// _maxParticles entries and is only reset by Initialize.
				if (!_particleHashCodes.Contains(particleHashCode))
				{
					if (_particleHashCodes.Count < _maxParticles)
						_particleHashCodes.Add(particleHashCode);
					else
					{
						// There are more particles than there needs to be, so, don't count this one.
						Log.Warning(this, "Found an extra particle, total {0} particles found", _particleHashCodes.Count);
						// Shifts the later entries left by one to drop particle i. SetParticles
						// then writes back only particleCount entries.
						Array.Copy(_particles, i + 1, _particles, i, particleCount - i - 1);

						// Re-cycle the index since we've removed a particle from the array
						i--;

						// Decrement the particle count by 1
						particleCount--;

						continue;
					}
				}
			}

			_particles[i].position = offsetPosition + _spline.getPointOnPath(normalizedTime);
			// normalizedTime 0 gives -90 degrees and 1 gives 0.
			_particles[i].rotation = -90f + (-90 * -normalizedTime);
		}

		particleSystem.SetParticles(_particles, particleCount);
	}

	GoSpline GenerateSpline(Vector3 startPosition, Vector3 endPosition)
	{
		// The middle point takes the end's x with the start's y and z, so the path bends at one
		// corner.
		var middlePosition = new Vector3(endPosition.x, startPosition.y, startPosition.z);

		var spline = new GoSpline(new Vector3[]
		{
			startPosition,
			middlePosition,
			endPosition
		});

		spline.buildPath();

		return spline;
	}

	float GetEasedTime(float elapsedTime, float totalDuration)
	{
		// Without an ease function the ratio is clamped to 0..1. Otherwise the ease runs from 0
		// with a change of 1 over totalDuration.
		if (_easeFunction == null) 
			return Mathf.Clamp01(elapsedTime / totalDuration);

		return _easeFunction(elapsedTime, 0f, 1f, totalDuration);
	}

	void OnDrawGizmos()
	{
		// Both _emitFrom and _emitTo must be assigned for the gizmo to draw.
		var spline = GenerateSpline(_emitFrom.position, _emitTo.position);
		spline.drawGizmos(100f);
	}
}
