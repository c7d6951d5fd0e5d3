/*
 * Page animator that requires "Show" and "Hide" animations, finds its MenuPage and, in play mode,
 * scales every animation's local positions by the UI root's scaled screen dimensions.
 */
using ZensaLor;
using UnityEngine;

#pragma warning disable 618

[AddComponentMenu("GoAnimator/MenuPage GoAnimator")]
[ExecuteInEditMode]
[RequireComponent(typeof(MenuPage))]
public class MenuPageGoAnimator : GoAnimator
{
	[SerializeField]
	private MenuPage _menuPage;

	protected override void Awake()
	{
		// Set before base.Awake so the required names exist when it runs.
		_requiredAnimations = new string[] { "Show", "Hide" };
		if (_menuPage == null)
			_menuPage = GetComponent<MenuPage>();

		base.Awake();

		if (Application.isPlaying)
		{
			Vector3 scaledScreenDimensions = GetScaledScreenDimensions();
			_animations.ForEach(i => i.LocalPositionScale = scaledScreenDimensions);
		}
	}

	protected Vector3 GetScaledScreenDimensions()
	{
		return _menuPage.UIRoot.GetScaledScreenDimensions();
	}
}
