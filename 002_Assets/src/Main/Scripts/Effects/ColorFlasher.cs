/*
 * Cross-fades child NGUI labels, widgets or the renderer's material colour. A show tween runs from
 * _colorFrom to _colorTo, then a loop runs from _colorTo back toward _colorFrom. Every tween
 * animates the Color property by name, and the setter writes the value to each cached target.
 * Unlike an alpha fade, stopping here returns the targets to _colorFrom. OnDisable clears the
 * tween and the flashing flag but leaves the object active.
 */
using UnityEngine;

/// <summary>
/// Flashes a UIWidget's color between _colorFrom and _colorTo.
/// </summary>
[AddComponentMenu("NGUI/UI/Alpha Flasher")]
[RequireComponent(typeof(UIWidget))]
public class ColorFlasher : MonoBehaviour
{
	public enum Target
	{
		UILabel,
		UIWidget,
		MaterialColor
	}

	public bool _autoStart;
	public Target _target;
	public float _loopDuration = 1f;
	public float _showHideDuration = 1f;
	public Color _colorFrom = Color.white;
	public Color _colorTo = Color.black;
	public int _iterations = -1;
	public GoLoopType _loopType = GoLoopType.PingPong;
	public GoEaseType _easeType = GoEaseType.Linear;

	private UIWidget[] _targetUIWidgets;
	private UILabel[] _targetUILabels;
	private AbstractGoTween _tween;

	private void Awake()
	{
		switch (_target)
		{
		case Target.UILabel:
			// Targets are gathered only once, so children added after Awake are not recoloured.
			_targetUILabels = GetComponentsInChildren<UILabel>();
			break;
		case Target.UIWidget:
			_targetUIWidgets = GetComponentsInChildren<UIWidget>();
			break;
		}
	}

	private void OnEnable()
	{
		if (_autoStart)
		{
			StartFlashing();
		}
		else
		{
			// Without auto start, enabling shows the resting _colorFrom.
			Color = _colorFrom;
		}
	}

	public void StartFlashing()
	{
		// If we're already playing, just leave it be.
		if (enabled && IsFlashing && _tween != null)
		{
			return;
		}

		gameObject.SetActive(true);
		enabled = true;
		IsFlashing = true;

		Color = _colorFrom;

		Go.removeTween(_tween);

		// colorProp looks up "Color" by name; renaming the property breaks all three tweens.
		_tween = Go.to(
			this,
			_showHideDuration,
			new GoTweenConfig()
			.colorProp("Color", _colorTo)
			.onComplete(tween => StartLoop()));
	}

	public void StopFlashing(bool immediate)
	{
		// If we're already stopped, just leave it be.
		if (!IsFlashing && !immediate)
		{
			return;
		}

		IsFlashing = false;

		if (immediate)
		{
			OnDisable();
			return;
		}

		Go.removeTween(_tween);

		// A soft stop tweens back to the resting colour and then clears state through OnDisable.
		_tween = Go.to(
			this,
			_showHideDuration,
			new GoTweenConfig()
			.colorProp("Color", _colorFrom)
			.onComplete(
				tween => OnDisable()));
	}

	private void StartLoop()
	{
		// Snapping to _colorTo means the loop always starts where the show tween was meant to end.
		Color = _colorTo;

		Go.removeTween(_tween);

		_tween = Go.to(
			this,
			_loopDuration,
			new GoTweenConfig()
			.colorProp("Color", _colorFrom)
			.setEaseType(_easeType)
			.setIterations(_iterations, _loopType));
	}

	public Color Color
	{
		get
		{
			// With no cached targets, the getter reports _colorFrom rather than throwing.
			switch (_target)
			{
				case Target.UILabel:
					if (_targetUILabels == null || _targetUILabels.Length == 0)
					{
						return _colorFrom;
					}
					return _targetUILabels[0].color;
				case Target.UIWidget:
					if (_targetUIWidgets == null || _targetUIWidgets.Length == 0)
					{
						return _colorFrom;
					}
					return _targetUIWidgets[0].color;
				default:
					return renderer.material.color;
			}
		}
		set
		{
			switch (_target)
			{
				case Target.UILabel:
					if (_targetUILabels == null || _targetUILabels.Length == 0)
					{
						return;
					}
					foreach (var label in _targetUILabels)
					{
						// Only the label's main colour is set; effectColor is left as it was.
						label.color = value;
					}
					break;
				case Target.UIWidget:
					if (_targetUIWidgets == null || _targetUIWidgets.Length == 0)
					{
						return;
					}
					foreach (var widget in _targetUIWidgets)
					{
						widget.color = value;
					}
					break;
				default:
					renderer.material.color = value;
					break;
			}
		}
	}

	public bool IsFlashing
	{
		get;
		private set;
	}

	/// <summary>
	/// StopFlashing calls this directly as well. Nulling _tween makes the guard in StartFlashing
	/// allow a restart.
	/// </summary>
	private void OnDisable()
	{
		Go.removeTween(_tween);

		if (_tween != null)
		{
			_tween = null;
		}

		IsFlashing = false;

		Color = _colorFrom;
	}

}
