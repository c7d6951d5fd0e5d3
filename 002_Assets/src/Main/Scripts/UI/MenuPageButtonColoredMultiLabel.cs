/*
 * Multi-label version of the coloured menu button. On press down it records each label's colour
 * and effect colour in arrays parallel to _buttonLabels. It then applies the shared down colours
 * and restores the recorded values on release. The background sprite is handled the same way as a
 * single label.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MenuPageButtonColoredMultiLabel : MenuPageButton
{
	public UISprite _buttonBackground;
	public UILabel[] _buttonLabels;
	public Color _buttonBackgroundColorDown = Color.white;
	public Color _buttonLabelColorDown = Color.white;
	public Color _buttonLabelEffectColorDown = Color.white;

	private Color _buttonBackgroundColorUp;
	private Color[] _buttonLabelColorUp;
	private Color[] _buttonLabelEffectColorUp;

	protected override void Awake()
	{
		base.Awake();

		if (_buttonBackground == null)
		{
			_buttonBackground = GetComponentInChildren<UISprite>();
		}

		// The serialized array must exist. An empty array means every UILabel under this object is
		// used.
		if (_buttonLabels.Length == 0)
		{
			_buttonLabels = GetComponentsInChildren<UILabel>();
		}

		// The saved-colour arrays are sized once here, so the same index always refers to the same
		// label. If _buttonLabels changes length later, the indices no longer match.
		_buttonLabelColorUp = new Color[_buttonLabels.Length];
		_buttonLabelEffectColorUp = new Color[_buttonLabels.Length];
	}

	protected override void OnPressDown()
	{
		base.OnPressDown();

		if (_buttonBackground != null)
		{
			_buttonBackgroundColorUp = _buttonBackground.color;

			if (_buttonBackground.color != _buttonBackgroundColorDown)
			{
				_buttonBackground.color = _buttonBackgroundColorDown;
			}
		}

		for (var i = 0; i < _buttonLabels.Length; i++)
		{
			// Index i pairs each saved colour with its label; for example, label 2's colour goes
			// in _buttonLabelColorUp[2].
			_buttonLabelColorUp[i] = _buttonLabels[i].color;

			if (_buttonLabels[i].color != _buttonLabelColorDown)
			{
				_buttonLabels[i].color = _buttonLabelColorDown;
			}

			_buttonLabelEffectColorUp[i] = _buttonLabels[i].effectColor;

			if (_buttonLabels[i].effectColor != _buttonLabelEffectColorDown)
			{
				_buttonLabels[i].effectColor = _buttonLabelEffectColorDown;
			}
		}
	}

	protected override void OnPressUp()
	{
		base.OnPressUp();

		if (_buttonBackground != null)
		{
			if (_buttonBackgroundColorUp != _buttonBackground.color)
			{
				_buttonBackground.color = _buttonBackgroundColorUp;
			}
		}

		for (var i = 0; i < _buttonLabels.Length; i++)
		{
			// Each label gets back its own saved colour and effect colour.
			if (_buttonLabelColorUp[i] != _buttonLabels[i].color)
			{
				_buttonLabels[i].color = _buttonLabelColorUp[i];
			}

			if (_buttonLabelEffectColorUp[i] != _buttonLabels[i].effectColor)
			{
				_buttonLabels[i].effectColor = _buttonLabelEffectColorUp[i];
			}
		}
	}
}
