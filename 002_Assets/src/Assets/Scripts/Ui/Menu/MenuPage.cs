/*
 * Base for menu pages that show and hide themselves with optional tweens and report completion
 * through callbacks. Show activates the object, runs OnBeforeShow, stretches and aligns child
 * widgets, then plays the tween from GetMenuShowTween, or completes at once when that returns
 * null. Hide runs the same path in reverse and deactivates the object only when its tween
 * finishes. Both share one tween slot, so starting either destroys any tween still running.
 * Subclasses customise behaviour through the OnBefore/OnAfter hooks and by overriding the tween
 * getters.
 */
using System.Linq;
using ZensaLor;
using UnityEngine;

#pragma warning disable 618

[ExecuteInEditMode]
public abstract class MenuPage : MonoBehaviour
{
	[SerializeField]
	private UIPanel _panel;
	[SerializeField]
	private MenuPageGoAnimator _goAnimator;

	public bool _autoAlignChildren = true;
	public bool _canHaveFocus = true;

	private UIRoot _uiRoot;
	private UICamera _uiCamera;
	/// <summary>
	/// The single running show or hide tween; StopShowHideTween clears it before any new one is
	/// stored.
	/// </summary>
	private AbstractGoTween _showHideTween;
	private UIAlign[] _cachedOrphanedAlignmentTargets;
	/// <summary>
	/// Set after the first search so an empty result is not searched again; children added later
	/// are never picked up.
	/// </summary>
	private bool _hasSearchedForOrphanedAlignmentTargets;
	private UIStretchEvlanix[] _cachedStretchTargets;
	private bool _hasSearchedForStretchTargets;
	private bool _hasFocus;
	/// <summary>
	/// Held only until the matching ShowComplete or HideComplete runs, then cleared before it is
	/// invoked.
	/// </summary>
	private System.Action<bool> _onShowCompleteHandler;
	private System.Action<bool> _onHideCompleteHandler;

	public bool IsInitialized { get; private set; }
	public object Context { get; protected set; }

	public MenuPageGoAnimator GoAnimator
	{
		get { return _goAnimator; }
	}

	public UIPanel Panel
	{
		get { return _panel; }
	}

	/// <summary>
	/// True until the first OnAfterShow, so subclasses can run one-time setup in OnBeforeShow.
	/// </summary>
	protected bool IsFirstShow { get; private set; }

	protected virtual void Awake()
	{
		IsFirstShow = true;
		if (_panel == null)
			_panel = GetComponent<UIPanel>();

		if (_goAnimator == null)
			_goAnimator = GetComponent<MenuPageGoAnimator>();
	}

	protected virtual void Start()
	{
		if (IsInitialized == false)
		{
			// With ExecuteInEditMode, Start also runs while editing; this reduces to "not in the
			// editor, or playing", so edit mode never initializes.
			if (!Application.isEditor || (Application.isEditor && Application.isPlaying))
				Initialize();
		}
	}

	protected virtual void Initialize()
	{
		IsInitialized = true;
		if (_goAnimator != null)
			_goAnimator.SetDefaults();
	}

	public void Show()
	{
		Show(MenuPageStackDirection.Forward, null, null);
	}

	public void Show(MenuPageStackDirection direction, System.Action<bool> onShowCompleteHandler, object context)
	{
		// A page that is already active rejects the request and reports false without touching its
		// stored context or handler.
		if (IsShowing)
		{
			onShowCompleteHandler.TryCall(false);
			return;
		}

		Context = context;
		_onShowCompleteHandler = onShowCompleteHandler;

		if (!IsInitialized)
			Initialize();

		OnBeforeShow(direction);
		gameObject.SetActive(true);

		// Runs after SetActive(true) so the children are active when they are stretched and
		// aligned.
		if (_autoAlignChildren)
			AlignChildren();

		// Destroys any tween from an earlier show or hide so only one can ever complete.
		StopShowHideTween();
		_showHideTween = GetMenuShowTween(direction);
		if (_showHideTween != null)
		{
			_showHideTween.setOnCompleteHandler(tween => ShowComplete(direction));
			_showHideTween.autoRemoveOnComplete = true;
			_showHideTween.play();
		}
		else
		{
			ShowComplete(direction);
		}
	}

	private void ShowComplete(MenuPageStackDirection direction)
	{
		_hasFocus = true;
		OnAfterShow(direction);
		// The field is cleared before invoking so that a handler which calls Show again can
		// register its own handler without it being wiped.
		System.Action<bool> showCompleteHandler = _onShowCompleteHandler;
		_onShowCompleteHandler = null;
		showCompleteHandler.TryCall(true);
	}

	protected virtual void OnBeforeShow(MenuPageStackDirection direction)
	{
		if (_goAnimator == null)
			return;

		// Backward showing prepares the "Hide" animation, matching the animation chosen by
		// GetShowHideAnimationConfiguration.
		bool forward = direction != MenuPageStackDirection.Backward;
		_goAnimator.PrepareTargetPreAnimation(forward ? "Show" : "Hide", true);
	}

	protected virtual void OnAfterShow(MenuPageStackDirection direction)
	{
		IsFirstShow = false;
	}

	public void Hide()
	{
		Hide(MenuPageStackDirection.Forward, null);
	}

	public void Hide(MenuPageStackDirection direction, System.Action<bool> onHideCompleteHandler = null)
	{
		if (IsShowing == false)
		{
			onHideCompleteHandler.TryCall(false);
			return;
		}

		_onHideCompleteHandler = onHideCompleteHandler;

		OnBeforeHide(direction);

		// Focus is dropped at the start of hiding, not at the end, so HasFocus is false during the
		// hide tween.
		_hasFocus = false;

		StopShowHideTween();

		_showHideTween = GetMenuHideTween(direction);
		if (_showHideTween != null)
		{
			_showHideTween.setOnCompleteHandler(tween => HideComplete(direction));
			_showHideTween.autoRemoveOnComplete = true;
			_showHideTween.play();
		}
		else
		{
			HideComplete(direction);
		}
	}

	private void HideComplete(MenuPageStackDirection direction)
	{
		// The page stays active while its hide tween plays and is deactivated only here.
		gameObject.SetActive(false);
		OnAfterHide(direction);
		System.Action<bool> hideCompleteHandler = _onHideCompleteHandler;
		_onHideCompleteHandler = null;
		hideCompleteHandler.TryCall(true);
	}

	protected virtual void OnBeforeHide(MenuPageStackDirection direction)
	{
	}

	protected virtual void OnAfterHide(MenuPageStackDirection direction)
	{
	}

	private void StopShowHideTween()
	{
		if (_showHideTween != null)
			_showHideTween.destroy();

		_showHideTween = null;
	}

	public UIRoot UIRoot
	{
		get
		{
			if (_uiRoot == null)
				_uiRoot = transform.GetComponentInParents<UIRoot>();

			return _uiRoot;
		}
	}

	public UICamera UICamera
	{
		get
		{
			if (_uiCamera == null)
				_uiCamera = transform.GetComponentInParents<UICamera>();

			return _uiCamera;
		}
	}

	public virtual bool IsShowing
	{
		get
		{
			// Reflects activeInHierarchy, so a page also counts as hidden while any parent is
			// inactive.
			return gameObject.activeInHierarchy;
		}
	}

	public virtual bool HasFocus
	{
		// Focus needs a finished show and no modal dialog open.
		get { return _hasFocus && MenuPageModalDialog.IsDialogShowing == false; }
	}

	protected virtual AbstractGoTween GetMenuShowTween(MenuPageStackDirection direction)
	{
		AbstractGoTween tween = GetShowHideAnimationConfiguration(true, direction);
		return tween;
	}

	protected virtual AbstractGoTween GetMenuHideTween(MenuPageStackDirection direction)
	{
		AbstractGoTween tween = GetShowHideAnimationConfiguration(false, direction);
		return tween;
	}

	private AbstractGoTween GetShowHideAnimationConfiguration(bool show, MenuPageStackDirection direction)
	{
		if (_goAnimator == null)
			return null;

		// Backward flips the choice: a backward show uses "Hide" and a backward hide uses "Show",
		// while the show flag still says which transition this is.
		bool forward = direction == MenuPageStackDirection.Backward ? !show : show;
		return _goAnimator.TryGetAnimation(forward ? "Show" : "Hide", show, false);
	}

	public virtual float GetAnimationDuration(bool show, MenuPageStackDirection direction)
	{
		if (_goAnimator == null)
			return 0;

		bool forward = direction == MenuPageStackDirection.Backward ? !show : show;
		return _goAnimator.GetAnimationDuration(forward ? "Show" : "Hide");
	}

	public virtual void AlignChildren()
	{
		// Stretch targets are processed before the orphaned align targets.
		foreach (UIStretchEvlanix target in CachedStretchTargets)
			target.Stretch();

		foreach (UIAlign target in CachedOrphanedAlignmentTargets)
			target.Align();
	}

	protected UIAlign[] CachedOrphanedAlignmentTargets
	{
		get
		{
			if (_hasSearchedForOrphanedAlignmentTargets == false)
			{
				// Only UIAlign components with no _parent are kept.
				_cachedOrphanedAlignmentTargets = GetComponentsInChildren<UIAlign>().Where(target => target._parent == null).ToArray();
				_hasSearchedForOrphanedAlignmentTargets = true;
			}

			return _cachedOrphanedAlignmentTargets;
		}
	}

	protected UIStretchEvlanix[] CachedStretchTargets
	{
		get
		{
			if (_hasSearchedForStretchTargets == false)
			{
				_cachedStretchTargets = GetComponentsInChildren<UIStretchEvlanix>();
				_hasSearchedForStretchTargets = true;
			}

			return _cachedStretchTargets;
		}
	}
}
