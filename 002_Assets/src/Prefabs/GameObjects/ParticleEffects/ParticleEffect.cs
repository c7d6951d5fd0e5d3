/*
 * A pooled effect whose Destroy returns the object to the pool.
 */
using UnityEngine;

public class ParticleEffect : PoolableObject
{
	protected override void Awake()
	{
		base.Awake();
	}

	public void Destroy()
	{
		ObjectPoolController.Destroy(gameObject);
	}
}
