/*
 * Edit-mode helper whose GetMainGameViewSize uses reflection to call the editor GameView's
 * non-public static GetSizeOfMainGameView and unboxes the result as a Vector2.
 */
using System;
using System.Reflection;
using UnityEngine;

[ExecuteInEditMode]
public class ChangeGameViewResolutionTest : MonoBehaviour
{
	public bool _execute;

	private void Update()
	{
		if (_execute)
		{
			// _execute is not cleared here, so while it is set an empty message is logged on every
			// Update.
			Log(string.Empty);
		}
	}

	private void Log(string message, params object[] args)
	{
		Debug.Log(string.Format(message, args));
	}

	public static Vector2 GetMainGameViewSize()
	{
		// The type is looked up by assembly-qualified name, so it resolves only where the
		// UnityEditor assembly is loaded.
		var T = System.Type.GetType("UnityEditor.GameView,UnityEditor");
		System.Reflection.MethodInfo GetSizeOfMainGameView = T.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
		object Res = GetSizeOfMainGameView.Invoke(null, null);
		return (Vector2) Res;
	}
}
