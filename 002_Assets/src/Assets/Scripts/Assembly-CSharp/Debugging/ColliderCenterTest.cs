/*
 * When _execute is ticked, places a half-scale sphere primitive at the target collider's world
 * center, but only if TryGetWorldCenterPosition succeeds.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColliderCenterTest : MonoBehaviour
{
	public Collider _target;
	public bool _execute;

	private void Update()
	{
		if (_execute)
		{
			_execute = false;

			Execute();
		}
	}

	private void Execute()
	{
		Vector3 worldCenter;

		if (_target.TryGetWorldCenterPosition(out worldCenter))
		{
			GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			go.transform.position = worldCenter;
			go.transform.localScale *= 0.5f;
		}
	}
}
