/*
 * Drives one mission-task row in a scrollable menu. UpdateState reads a MissionTask and sets the
 * row's icon, description layout, colours, backgrounds, progress bar and skip button.
 * GetUpdateStateToCompleteAnimation first draws the row in its incomplete look. It then returns a
 * tween flow that cross-fades the row to its complete look. Initialize runs lazily from
 * UpdateState and caches the scales that the animation later shrinks to zero. The skip button can
 * be wired to a parent page or destroyed, and every later use checks it for null.
 */
using UnityEngine;

public class MissionTaskDisplay : MonoBehaviour, IScrollableMenuElement {
	public UILabel _description;
	public UILabel _descriptionRemainder;

	public UISprite _backgroundIncomplete;
	public UISlider _backgroundIncompleteProgressBar;
	public UISprite _backgroundIncompleteProgressBarMarker;
	public UISprite _backgroundComplete;

	public UISprite _iconIncomplete;
	public UISprite _iconIncompleteBackground;
	public UISprite _iconComplete;

	public MenuPageButton _buttonSkip;

	/// <summary>
	/// Target scale for the complete icon, because the animation starts it at zero and must grow it
	/// back to this size.
	/// </summary>
	private Vector3 _iconCompleteNormalScale;
	/// <summary>
	/// UpdateState writes this back, because the complete animation shrinks the skip button to
	/// zero.
	/// </summary>
	private Vector3 _buttonSkipDefaultScale;
	private bool _isInitialized = false;

	private const float DESCRIPTION_POSITION_Y = 8f;
	private const int MAX_LINE_WRAP_WIDTH = 495;

	private static Color COLOR_DESCRIPTION_INCOMPLETE 						= Color.white;
	private static Color COLOR_DESCRIPTION_REMAINDER_INCOMPLETE 			= new Color(200 / 255f, 200 / 255f, 200 / 255f);
	
	private static Color COLOR_DESCRIPTION_COMPLETE 						= new Color(200 / 255f, 200 / 255f, 200 / 255f);
	private static Color COLOR_DESCRIPTION_REMAINDER_COMPLETE 				= new Color(180 / 255f, 180 / 255f, 180 / 255f);

	private static Color COLOR_BACKGROUND_INCOMPLETE_ZERO_PERCENT			= new Color(209 / 255f, 209 / 255f, 209 / 255f);

	private static Vector2 ICON_MAX_DIMENSIONS = new Vector2(70f, 70f);
	private static Vector2 ICON_SKILL_MAX_DIMENSIONS = new Vector2(55f, 55f);
	
	/// <summary>
	/// Idempotent; the flag makes sure the scales are captured only once, before any animation has
	/// changed them.
	/// </summary>
	private void Initialize() {
		if(_isInitialized)
			return;

		_iconCompleteNormalScale = _iconComplete.transform.localScale;
		if(_buttonSkip != null)
			_buttonSkipDefaultScale = _buttonSkip.transform.localScale;
		
		_isInitialized = true;
	}

	/// <summary>
	/// With canShowCompleteState false, a finished task is still drawn with the incomplete
	/// background, icon and colours.
	/// </summary>
	public void UpdateState(MissionTask missionTask, bool canShowCompleteState) {
		Initialize();

		// Icons that need a background get the smaller 55x55 bound, and their backing sprite is
		// shown.
		var requiresBackground = missionTask.Icon.GetRequiresBackground();

		this._iconIncomplete.ChangeSprite(missionTask.Icon, requiresBackground ? ICON_SKILL_MAX_DIMENSIONS : ICON_MAX_DIMENSIONS);
		this._iconIncompleteBackground.gameObject.SetActive(requiresBackground);

		// Single-action tasks show the remainder label only once complete; multi-step tasks always
		// show it, with either the localized complete text or the task's own remainder.
		if(missionTask.IsSingleActionTask) {
			this._descriptionRemainder.gameObject.SetActive(missionTask.IsComplete);
			this._descriptionRemainder.text = missionTask.IsComplete ? SingletonMonoBehaviour<LocalizationManager>.instance.Get("MISSION_TASK_COMPLETE_REMAINDER") : string.Empty;
		} else {
			this._descriptionRemainder.gameObject.SetActive(true);
			this._descriptionRemainder.text = missionTask.IsComplete ? SingletonMonoBehaviour<LocalizationManager>.instance.Get("MISSION_TASK_COMPLETE_REMAINDER") : missionTask.DescriptionRemainder;
		}

		// Room left for the description beside the remainder. For example, a remainder measured 80
		// wide gives 495 - (80 + 20) = 395; an empty remainder leaves the full 495.
		int descriptionMaxWidth = string.IsNullOrEmpty(this._descriptionRemainder.text) ? MAX_LINE_WRAP_WIDTH : MAX_LINE_WRAP_WIDTH - (int)(this._descriptionRemainder.MeasureText().x + 20);
		// The label is reset to one unbounded line so that the measurement below gives the text's
		// natural width.
		this._description.maxLineCount = 1;
		this._description.lineWidth = 0;
		this._description.text = missionTask.Description;
		float descriptionWidth = this._description.MeasureText().x;

		// For example, a description 450 wide against a limit of 395 takes this branch. Because
		// 450 < 495 and a remainder is shown, a line break is appended so that the label uses two
		// lines.
		if(descriptionWidth > descriptionMaxWidth) {
			if(descriptionWidth < MAX_LINE_WRAP_WIDTH && (missionTask.IsComplete || !missionTask.IsSingleActionTask)) {
				this._description.text += "\n";
			}

			// From here the text wraps at 495 and is capped at two lines.
			this._description.lineWidth = MAX_LINE_WRAP_WIDTH;
			this._description.maxLineCount = 2;
			this._description.pivot = UIWidget.Pivot.Left;
			this._description.transform.SetLocalPosition(float.PositiveInfinity, DESCRIPTION_POSITION_Y);
		} else {
			this._description.pivot = UIWidget.Pivot.Left;
			this._description.transform.SetLocalPosition(float.PositiveInfinity, DESCRIPTION_POSITION_Y);
		}

		// The complete look needs both a finished task and the caller's permission.
		bool displayCompleteState = missionTask.IsComplete && canShowCompleteState;

		this._description.color = displayCompleteState ? COLOR_DESCRIPTION_COMPLETE : COLOR_DESCRIPTION_INCOMPLETE;
		this._descriptionRemainder.color = displayCompleteState ? COLOR_DESCRIPTION_REMAINDER_COMPLETE : COLOR_DESCRIPTION_REMAINDER_INCOMPLETE;

		this._backgroundIncomplete.gameObject.SetActive(!displayCompleteState);
		// Uses IsComplete and not displayCompleteState, so only unfinished multi-step tasks with
		// no progress get the grey tint.
		this._backgroundIncomplete.color = !missionTask.IsComplete && !missionTask.IsSingleActionTask && missionTask.PercentComplete == 0f ? COLOR_BACKGROUND_INCOMPLETE_ZERO_PERCENT : Color.white;

		float minProgress = 0.08f;
		// The bar appears only for multi-step tasks with progress strictly between 0 and 1, and
		// never in the complete look.
		bool showProgressBar = !displayCompleteState && !missionTask.IsSingleActionTask && missionTask.PercentComplete > 0f && missionTask.PercentComplete < 1f;
		this._backgroundIncompleteProgressBar.gameObject.SetActive(showProgressBar);
		this._backgroundIncompleteProgressBarMarker.gameObject.SetActive(showProgressBar);
		if(showProgressBar) {
			// The slider holds the remaining share, clamped to at least 0.08. For example, 25%
			// done gives 0.75, and 95% done gives 0.05, which is raised to 0.08.
			this._backgroundIncompleteProgressBar.sliderValue = Mathf.Clamp(1f - missionTask.PercentComplete, minProgress, 1f);
			Vector3 foregroundScale = this._backgroundIncompleteProgressBar.foreground.localScale;
			// The foreground width is rounded to whole units, and the marker sits 1.5 inside its
			// far end. For example, a width of 120 puts the marker at x = -118.5.
			foregroundScale.x = (float)Mathf.RoundToInt(foregroundScale.x);
			this._backgroundIncompleteProgressBar.foreground.localScale = foregroundScale;
			Vector3 localPosition = this._backgroundIncompleteProgressBarMarker.transform.localPosition;
			localPosition.x = -this._backgroundIncompleteProgressBar.foreground.localScale.x + 1.5f;
			this._backgroundIncompleteProgressBarMarker.transform.localPosition = localPosition;
		}

		this._backgroundComplete.gameObject.SetActive(displayCompleteState);

		this._iconComplete.gameObject.SetActive(displayCompleteState);
		this._iconIncomplete.gameObject.SetActive(!displayCompleteState);

		if(this._buttonSkip != null) {
			// The button shows for skippable tasks unless the task is complete and drawn complete.
			// Its scale is reset each time to undo the animation's shrink.
			bool v = (missionTask.CanBeSkipped && (!missionTask.IsComplete || !displayCompleteState));
			this._buttonSkip.gameObject.SetActive(v);
			this._buttonSkip.transform.localScale = _buttonSkipDefaultScale;
		}
	}
	
	/// <summary>
	/// Marks the task as rewarded and redraws it in the incomplete look. It then puts the complete
	/// background at alpha 0 and the complete icon at zero scale, so the returned flow can bring
	/// both in.
	/// </summary>
	public AbstractGoTween GetUpdateStateToCompleteAnimation(MissionTask missionTask) {
		if(missionTask != null) {
			missionTask.HasPlayerBeenRewarded = true;
			this.UpdateState(missionTask, false);
		}

		this._backgroundComplete.alpha = 0;
		this._backgroundComplete.gameObject.SetActive(true);
		
		this._iconComplete.gameObject.SetActive(true);
		this._iconComplete.transform.localScale = Vector3.zero;

		// Timeline at 0s: the skip button and the incomplete icon (with its backing, if shown)
		// shrink over 0.3s, while the complete background fades in and the text colours shift over
		// 0.5s. At 0.25s the incomplete background alpha tween starts, and at 0.5s the complete
		// icon grows back.
		GoTweenFlow sequence = new GoTweenFlow();

		GoTweenExtensions.PlaySoundOnComplete(sequence, "MenuMissionTaskRewarded");

		float duration = 0.5f;

		// Only an active skip button is animated; a removed or hidden one is left alone.
		if(this._buttonSkip != null && _buttonSkip.gameObject.activeSelf) {
			var skipHideTween = GoTweenExtensions.LocalScaleTo(this._buttonSkip.transform, 0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
			sequence.insert(0f, skipHideTween);
		}

		var backgroundFadeTween = GoTweenExtensions.AlphaTo(this._backgroundComplete, duration, 1.0f);
		sequence.insert(0f, backgroundFadeTween);
		sequence.insert(duration / 2f, GoTweenExtensions.AlphaTo(this._backgroundIncomplete, duration, duration / 2f));

		var descriptionTween = GoTweenExtensions.ColorTo(this._description, duration, COLOR_DESCRIPTION_COMPLETE);
		var descriptionRemainderTween = GoTweenExtensions.ColorTo(this._descriptionRemainder, duration, COLOR_DESCRIPTION_REMAINDER_COMPLETE);
		sequence.insert(0f, descriptionTween);
		sequence.insert(0f, descriptionRemainderTween);

		var iconIncompleteHideTween = GoTweenExtensions.LocalScaleTo(this._iconIncomplete.transform, 0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
		sequence.insert(0f, iconIncompleteHideTween);

		if (_iconIncompleteBackground.gameObject.activeSelf) {
			var iconIncompleteBackgroundHideTween = GoTweenExtensions.LocalScaleTo(this._iconIncompleteBackground.transform, 0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
			sequence.insert(0f, iconIncompleteBackgroundHideTween);
		}

		AbstractGoTween iconCompleteShowTween = GoTweenExtensions.LocalScaleTo(this._iconComplete.transform, 0.3f, this._iconCompleteNormalScale, false, false, GoEaseType.BackOut);
		// The blood effect fires when the icon tween starts, which is at the 0.5s mark.
		iconCompleteShowTween.setOnStartHandler((tween) => this.ShowBloodParticleEffect());
		sequence.insert(duration, iconCompleteShowTween);

		return sequence;
	}
	
	/// <summary>
	/// Destroys the button at once and clears the field, so every other method skips the button
	/// from then on.
	/// </summary>
	public void RemoveSkipButton() {
		if(this._buttonSkip != null) {
			DestroyImmediate(this._buttonSkip.gameObject);
			this._buttonSkip = null;
		}	
	}

	/// <summary>
	/// Points the skip button's click at a function name on the given page; does nothing once the
	/// button is removed.
	/// </summary>
	public void ConfigureSkipButton(MenuPage parent, string onClickFunctionName) {
		if(this._buttonSkip == null) {
			return;
		}

		this._buttonSkip._parentMenuPage = parent;
		this._buttonSkip._onClickFunctionName = onClickFunctionName;
	}

	private void ShowBloodParticleEffect() {
		// Offsets the complete icon's local position 25 units down and converts it to world space
		// through this row's transform.
		Vector3 adjustedEffectPos = this.transform.TransformPoint(this._iconComplete.transform.localPosition - new Vector3(0f, 25f, 0f));
		ParticleEffectManager.Play("MissionTaskCompleteBlood", adjustedEffectPos);
	}
	
	/// <summary>
	/// Every task row reports the same fixed height to the scrollable menu.
	/// </summary>
	public float Height {
		get {
			return 98f;
		}
	}
	
	public void Refresh() {
	}
	
	/// <summary>
	/// The explicit interface members forward to the component's own transform, gameObject and
	/// name.
	/// </summary>
	Transform IScrollableMenuElement.transform {
		get {
			return this.transform;
		}
	}
	
	GameObject IScrollableMenuElement.gameObject {
		get {
			return this.gameObject;
		}
	}
	
	string IScrollableMenuElement.name {
		get {
			return this.name;
		}
		set {
			this.name = value;
		}
	}
}
