/*
 * Logs the inspector-set Vector2 array, sorts it in place by ascending x using a comparison
 * delegate, then logs it again.
 */
using System;
using System.Linq;
using UnityEngine;

public class AOTSortTest : MonoBehaviour
{
	public Vector2[] _stuff;

	private void Start()
	{
		Log.Debug(this, _stuff.ToList().ToStringEx());

		Array.Sort(_stuff, (a, b) => a.x.CompareTo(b.x));

		Log.Debug(this, _stuff.ToList().ToStringEx());
	}
}
