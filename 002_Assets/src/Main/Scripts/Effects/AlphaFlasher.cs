/*
 * Fades child NGUI labels, widgets or the renderer's material from transparent up to
 * _alphaRange.x, then loops the alpha toward _alphaRange.y with a GoKit tween. It can also fade
 * back out and deactivate the object. Awake caches the targets once. Every tween animates the
 * Alpha property by name, and the setter writes the value to all cached targets. StartFlashing,
 * StartLoop and StopFlashing each remove the current _tween before creating its replacement, so
 * only one tween drives Alpha at a time.
 */
using UnityEngine;

/// <summary>
/// Flashes a UIWidget's alpha from alphaRange.x to alphaRange.y, where 0 is transparent and 1 is opaque.
/// </summary>
[AddComponentMenu("NGUI/UI/Alpha Flasher")]
[RequireComponent(typeof(UIWidget))]
public class AlphaFlasher : MonoBehaviour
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
	public Vector2 _alphaRange = new Vector2(1f, 0.4f);
	/// <summary>
	/// Passed to setIterations together with _loopType; the default of -1 asks GoKit for a loop
	/// with no fixed count.
	/// </summary>
	public int _iterations = -1;
	public GoLoopType _loopType = GoLoopType.PingPong;
	public GoEaseType _easeType = GoEaseType.Linear;

	private UIWidget[] _targetUIWidgets;
	private UILabel[] _targetUILabels;
	private AbstractGoTween _tween;

	private void Awake()
	{
		// Targets are gathered only here, so children added later are not animated; MaterialColor
		// caches nothing and reads the renderer on each access.
		switch (_target)
		{
		case Target.UILabel:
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
			// Without auto start, enabling leaves the targets invisible until StartFlashing is
			// called.
			Alpha = 0f;
		}
	}

	public void StartFlashing()
	{
		// If we're already playing, just leave it be.
		if (enabled && _tween != null && IsFlashing)
		{
			return;
		}

		// Activating the object here lets StartFlashing be called on a hidden flasher.
		gameObject.SetActive(true);
		enabled = true;
		IsFlashing = true;

		// Starting from 0 makes the show tween a fade-in from transparent up to _alphaRange.x.
		Alpha = 0f;

		Go.removeTween(_tween);

		// floatProp finds the property by the string "Alpha", so renaming that property breaks
		// every tween in this class.
		_tween = Go.to(
			this,
			_showHideDuration,
			new GoTweenConfig()
			.floatProp("Alpha", _alphaRange.x)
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

		// An immediate stop skips the fade-out, and the guard above lets it through even when
		// nothing is flashing.
		if (immediate)
		{
			OnDisable();
			return;
		}

		Go.removeTween(_tween);

		_tween = Go.to(
			this,
			_showHideDuration,
			new GoTweenConfig()
			.floatProp("Alpha", 0f)
			.onComplete(
				tween => OnDisable()));
	}

	private void StartLoop()
	{
		// Snapping to x first makes each loop begin exactly at the start of the range.
		Alpha = _alphaRange.x;

		Go.removeTween(_tween);

		_tween = Go.to(
			this,
			_loopDuration,
			new GoTweenConfig()
			.floatProp("Alpha", _alphaRange.y)
			.setEaseType(_easeType)
			.setIterations(_iterations, _loopType));
	}

	public float Alpha
	{
		get
		{
			// The getter reads only the first cached target and returns 0 when none were found.
			switch (_target)
			{
			case Target.UILabel:
				if (_targetUILabels == null || _targetUILabels.Length == 0)
				{
					return 0f;
				}
				return _targetUILabels[0].alpha;
			case Target.UIWidget:
				if (_targetUIWidgets == null || _targetUIWidgets.Length == 0)
				{
					return 0f;
				}
				return _targetUIWidgets[0].alpha;
			default:
				return renderer.material.color.a;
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
					label.alpha = value;
					// The effect colour's alpha changes together with the text, so outlines and
					// shadows fade along with the label.
					var effectColor = label.effectColor;
					effectColor.a = value;
					label.effectColor = effectColor;
				}
				break;
			case Target.UIWidget:
				if (_targetUIWidgets == null || _targetUIWidgets.Length == 0)
				{
					return;
				}
				foreach (var widget in _targetUIWidgets)
				{
					widget.alpha = value;
				}
				break;
			default:
				var c = renderer.material.color;
				c.a = value;
				renderer.material.color = c;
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
	/// StopFlashing also calls this directly. It hides the object, resets alpha to 0 and drops the
	/// tween, so the next start begins from a clean state.
	/// </summary>
	private void OnDisable()
	{
		gameObject.SetActive(false);
		enabled = false;

		Alpha = 0f;

		Go.removeTween(_tween);
	}
}
