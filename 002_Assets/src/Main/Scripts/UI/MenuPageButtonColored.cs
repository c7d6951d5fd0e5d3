/*
 * Swaps the background sprite and label to their "down" colours while pressed, then restores the
 * colours captured at press time. The base button calls OnPressDown and OnPressUp, so the two must
 * alternate.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Interaction/Menu Page Button Colored")]
[ExecuteInEditMode]
public class MenuPageButtonColored : MenuPageButton
{
	public UISprite _buttonBackground;
	public UILabel _buttonLabel;
	public Color _buttonBackgroundColorDown = Color.white;
	public Color _buttonLabelColorDown = Color.white;
	public Color _buttonLabelEffectColorDown = Color.white;

	private Color _buttonBackgroundColorUp;
	private Color _buttonLabelColorUp;
	private Color _buttonLabelEffectColorUp;

	protected override void Awake()
	{
		base.Awake();

		if (_buttonBackground == null)
		{
			// If nothing is assigned, the first child UISprite and UILabel are used.
			_buttonBackground = GetComponentInChildren<UISprite>();
		}

		if (_buttonLabel == null)
		{
			_buttonLabel = GetComponentInChildren<UILabel>();
		}
	}

	protected override void OnPressDown()
	{
		base.OnPressDown();

		if (_buttonBackground != null)
		{
			// The current colours are saved on each press. A second down without an up would save
			// the down colours, and release would then restore those.
			_buttonBackgroundColorUp = _buttonBackground.color;

			if (_buttonBackground.color != _buttonBackgroundColorDown)
			{
				_buttonBackground.color = _buttonBackgroundColorDown;
			}
		}

		if (_buttonLabel != null)
		{
			_buttonLabelColorUp = _buttonLabel.color;

			if (_buttonLabel.color != _buttonLabelColorDown)
			{
				_buttonLabel.color = _buttonLabelColorDown;
			}

			_buttonLabelEffectColorUp = _buttonLabel.effectColor;

			if (_buttonLabel.effectColor != _buttonLabelEffectColorDown)
			{
				_buttonLabel.effectColor = _buttonLabelEffectColorDown;
			}
		}
	}

	protected override void OnPressUp()
	{
		base.OnPressUp();

		if (_buttonBackground != null)
		{
			// Restores whatever was captured on press down, so colour changes made while the
			// button was held are overwritten.
			if (_buttonBackgroundColorUp != _buttonBackground.color)
			{
				_buttonBackground.color = _buttonBackgroundColorUp;
			}
		}

		if (_buttonLabel != null)
		{
			if (_buttonLabelColorUp != _buttonLabel.color)
			{
				_buttonLabel.color = _buttonLabelColorUp;
			}

			if (_buttonLabelEffectColorUp != _buttonLabel.effectColor)
			{
				_buttonLabel.effectColor = _buttonLabelEffectColorUp;
			}
		}
	}
}
