/*
 * Shows one scrollable store row bound to a StoreItemWrapper. Initialize binds the wrapper and
 * registers a refresh callback on it. Refresh rebuilds the purchase highlight, button state, icon,
 * fitted name, one-line description, expand arrow, upgrade pips and mission hint arrow. Clicking
 * the background toggles between Expand and Collapse. These tween the BackgroundLocalScale
 * property, whose setter raises OnItemsResized so the list can lay itself out again. A static
 * field tracks the expanded row, so expanding one row collapses the previous one. Start must run
 * before expanding, because it records the collapsed sizes that Expand and Collapse return to.
 */
using System;
using System.Linq;
using UnityEngine;
using ZensaLor;

public class StoreItemDisplay :
    MonoBehaviour,
    IScrollableMenuElement
{
    public UISprite _background;
    public MenuPageButton _backgroundButton;
    public UILabel _name;
    public UILabel _description;
    public UISprite _icon;
    /// <summary>
    /// Default icon bound when the wrapper has no background sprite; also the size given to the
    /// icon background.
    /// </summary>
    public Vector2 _iconMaxDimensions;
    public UISprite _iconBackground;
    public UISprite _iconExpand;
    public StoreItemButton _buttonUnlock;
    public GameObject _upgradeLevelContainer;
    /// <summary>
    /// Pip sprites for upgrade levels, coloured in array order against the current level.
    /// </summary>
    public UISprite[] _upgradeLevels;
    public Color _colorUpgradeLevelLocked;
    public Color _colorUpgradeLevelUnlocked;
    public HintArrow _hintArrowPrefab;

    private HintArrow _hintArrowInstance;
    /// <summary>
    /// The running expand or collapse flow; it is destroyed before a new one starts, so two flows
    /// never drive the same scale.
    /// </summary>
    private AbstractGoTween _tween;
    /// <summary>
    /// Recorded in Start from the prefab layout; Expand adds the description's growth to it and
    /// Collapse tweens back to it.
    /// </summary>
    private float _backgroundHeightCollapsed;
    private float _iconExpandPositionYColllapsed;
    /// <summary>
    /// Set when the row is first seen as purchased and fully upgraded. This lets Refresh play the
    /// fade-and-punch only on the change to that state; later refreshes just set green.
    /// </summary>
    private bool _wasPurchasedAtInitialization;

    /// <summary>
    /// Nullable so the first name fit records the starting scale, which later fits restore.
    /// </summary>
    private Vector3? _nameOriginalScale;

    /// <summary>
    /// Local position of the hint arrow under the unlock button's parent.
    /// </summary>
    public Vector3 _hintArrowPosition = new Vector3(14, 6, 0);

    /// <summary>
    /// Raised only when the hint arrow is hidden with animation, not when it is destroyed on
    /// disable.
    /// </summary>
    public static Action<StoreItemDisplay> OnHintArrowHidden;

    /// <summary>
    /// Shared by all rows: the last row Expand ran on. Expand collapses it before a different row
    /// expands, and BackgroundLocalScale uses it to decide which row reports resizing.
    /// </summary>
    private static StoreItemDisplay _currentlyExpandingItem;

    public static Action<StoreItemDisplay> OnItemsResized = null;
    public bool IsExpanded { get; private set; }

    /// <summary>
    /// The row height is the background's local y scale, which the expand and collapse tweens
    /// change.
    /// </summary>
    public float Height
    {
        get
        {
            return _background.transform.localScale.y;
        }
    }

    public StoreItemWrapper StoreItemWrapper { get; private set; }

    private void Start()
    {
        _backgroundHeightCollapsed = _background.transform.localScale.y;
        _iconExpandPositionYColllapsed = _iconExpand.transform.localPosition.y;
        _buttonUnlock.Initialize(ButtonUnlockItem_Click);
    }

    /// <summary>
    /// The display becomes the wrapper's only refresh callback. Non-upgradable items lose the pip
    /// container at once; SetUpgradeLevel runs only for upgradable items, so the destroyed sprites
    /// are never touched.
    /// </summary>
    public void Initialize(StoreItemWrapper storeItemWrapper)
    {
        StoreItemWrapper = storeItemWrapper;
        StoreItemWrapper.SetOnDisaplyRefresh(OnWrappedItemHasRefreshed);
        _backgroundButton.Context = ButtonExpandItem_Click;

        // Snapshot so that items already owned when the store opens do not play the purchase
        // animation.
        _wasPurchasedAtInitialization = StoreItemWrapper.IsPurchasedAndFullyUpgraded;

        if (!StoreItemWrapper.IsUpgradable)
        {
            DestroyImmediate(_upgradeLevelContainer);
        }

        Refresh();
    }

    /// <summary>
    /// Wrapper-driven refreshes, such as after a purchase, keep an expanded row open.
    /// </summary>
    private void OnWrappedItemHasRefreshed()
    {
        Refresh(unexpandOnTextOverflow: false);
    }

    public void Refresh()
    {
        Refresh(unexpandOnTextOverflow: true);
    }

    private void Refresh(bool unexpandOnTextOverflow)
    {
        // The wrapper re-reads its data first, so every read below sees the current state.
        StoreItemWrapper.Refresh();

        if (_wasPurchasedAtInitialization)
        {
            _background.color = Color.green;
        }
        else if (StoreItemWrapper.IsPurchasedAndFullyUpgraded)
        {
            // First change to purchased: fade to green over 0.3 s and punch the row to 1.2 scale.
            _background.ColorTo(0.3f, Color.green);
            transform.PunchLocalScale(0.3f, 1.2f);
            _wasPurchasedAtInitialization = true;
        }

        _buttonUnlock.UpdateState(StoreItemWrapper);

        SetIcon();

        _name.text = StoreItemWrapper.Name;
        // The fit starts from the recorded scale, not the last fitted one, so repeated refreshes
        // do not compound. Wrapping is turned off during the fit, which is bounded to 200 wide,
        // and any non-zero line width is restored after it.
        if (StoreItemWrapper.IsUpgradable)
        {
            // Set some defaults.
            if (_nameOriginalScale == null)
            {
                _nameOriginalScale = _name.transform.localScale;
            }
            else
            {
                _name.transform.localScale = _nameOriginalScale.Value;
            }
            var desiredLineWidth = _name.lineWidth;
            if (desiredLineWidth != 0)
            {
                _name.lineWidth = 0;
            }
            // Now temporarily enlarge the name text as much as possible.
            _name.ScaleTextToFit(new Vector2(200, float.MaxValue));
            if (desiredLineWidth != 0)
            {
                _name.lineWidth = (int) desiredLineWidth;
            }
        }

        _description.text = StoreItemWrapper.Description;
        // Collapsed rows show one line; TryTruncateWithEllipsis reports whether it had to shorten
        // the text.
        _description.maxLineCount = 1;
        var hasBeenTruncated = _description.TryTruncateWithEllipsis();
        // A row that was expanded collapses if the text now fits, or if the refresh came from the
        // public Refresh. For a wrapper callback, IsExpanded is cleared first because Expand
        // returns early while it is true; this lets Expand re-open the row at the new text height.
        if (IsExpanded)
        {
            if (!hasBeenTruncated)
            {
                Collapse();
            }
            else if (unexpandOnTextOverflow)
            {
                Collapse();
            }
            else
            {
                IsExpanded = false;
                Expand();
            }
        }

        // processedText differs from the full description only when it was truncated. Only then
        // can the background be clicked and the expand icon be seen.
        var descriptionIsTruncated = _description.processedText != StoreItemWrapper.Description;
        if (descriptionIsTruncated)
        {
            _backgroundButton.collider.enabled = true;
            _iconExpand.enabled = true;
        }
        else
        {
            _backgroundButton.collider.enabled = false;
            _iconExpand.enabled = false;
        }

        if (StoreItemWrapper.IsUpgradable)
        {
            SetUpgradeLevel(StoreItemWrapper.UpgradeLevel);
        }

        TryShowHintArrow();
    }

    /// <summary>
    /// Only item-type rows get an arrow, and only while the mission manager has an incomplete
    /// visit-store task; otherwise any arrow is hidden with animation. At most one arrow exists,
    /// and only for item types listed in ItemTypeTags.
    /// </summary>
    private void TryShowHintArrow()
    {
        if ((StoreItemWrapper is StoreItemWrapperItemType) == false ||
            SingletonMonoBehaviour<MissionManager>.instance.HasAnIncompleteVisitStoreTask == false)
        {
            TryHideHintArrow(immediate: false);
            return;
        }

        if (_hintArrowInstance != null)
        {
            return;
        }
        var itemType = ((StoreItemWrapperItemType)StoreItemWrapper).ItemType;
        if (SingletonMonoBehaviour<MissionManager>.instance.ItemTypeTags.Contains(itemType))
        {
            _hintArrowInstance = _hintArrowPrefab.Show(_buttonUnlock.transform.parent, _hintArrowPosition);
        }
    }

    /// <summary>
    /// Re-checks on each enable, since the arrow is destroyed when the row is disabled.
    /// </summary>
    private void OnEnable()
    {
        TryShowHintArrow();
    }

    private void OnDisable()
    {
        TryHideHintArrow(immediate: true);
    }

    /// <summary>
    /// The animated hide raises OnHintArrowHidden; the immediate one used on disable does not.
    /// </summary>
    private void TryHideHintArrow(bool immediate)
    {
        if (_hintArrowInstance != null)
        {
            if (immediate)
            {
                Destroy(_hintArrowInstance.gameObject);
            }
            else
            {
                _hintArrowInstance.HideAndDestroy();
                ActionUtils.TryCall(OnHintArrowHidden, this);
            }
            _hintArrowInstance = null;
        }
    }

    /// <summary>
    /// Item types with a background sprite get that background scaled to _iconMaxDimensions. Names
    /// containing "ICON" in any case draw as Simple, others as Sliced. The icon is then bounded by
    /// the wrapper's own dimensions; all other rows hide the background and use the default bound.
    /// </summary>
    private void SetIcon()
    {
        if (StoreItemWrapper is StoreItemWrapperItemType &&
            string.IsNullOrEmpty(((StoreItemWrapperItemType)StoreItemWrapper).IconBackgroundSpriteName) == false)
        {
            var storeItemWrapperItemType = (StoreItemWrapperItemType)StoreItemWrapper;
            _iconBackground.enabled = true;
            _iconBackground.type = storeItemWrapperItemType.IconBackgroundSpriteName.ToUpper().Contains("ICON") ? UISprite.Type.Simple : UISprite.Type.Sliced;
            _iconBackground.ChangeSprite(storeItemWrapperItemType.IconBackgroundSpriteName);
            _iconBackground.transform.SetLocalScale(x: _iconMaxDimensions.x, y: _iconMaxDimensions.y);

            _icon.ChangeSprite(StoreItemWrapper.Icon, storeItemWrapperItemType.IconMaxDimensions);
        }
        else
        {
            _iconBackground.enabled = false;
            _icon.ChangeSprite(StoreItemWrapper.Icon, _iconMaxDimensions);
        }
    }

    private void ButtonUnlockItem_Click()
    {
        StoreItemWrapper.TryPurchase();
    }

    private void ButtonExpandItem_Click()
    {
        if (IsExpanded)
        {
            Collapse();
        }
        else
        {
            Expand();
        }
    }

    private void StopTween()
    {
        if (_tween != null)
        {
            _tween.destroy();
        }
        _tween = null;
    }

    /// <summary>
    /// Skipped when the full description already shows or the row is already expanded.
    /// </summary>
    protected void Expand()
    {
        if (_description.processedText == StoreItemWrapper.Description || IsExpanded)
        {
            // Not necessary.
            return;
        }
        StopTween();
        // Collapses the previously expanded row before this one takes its place.
        if (_currentlyExpandingItem != null && _currentlyExpandingItem != this)
        {
            _currentlyExpandingItem.Collapse();
            _currentlyExpandingItem = this;
        }
        else
        {
            _currentlyExpandingItem = this;
        }
        IsExpanded = true;
        _description.maxLineCount = 0;
        _description.text = StoreItemWrapper.Description;

        // Example: collapsed background 80, one-line description height 20, full text height 60.
        // The background goes to 80 + (60 − 20) = 120 and the expand icon moves down 40 from its
        // collapsed Y.
        var initialHeight = _description.transform.localScale.y;
        var expandedHeight = _description.CalculateScaledRelativeSize().y;
        var finalHeight = _backgroundHeightCollapsed + (expandedHeight - initialHeight);
        var backgroundLocalScale = _background.transform.localScale;
        backgroundLocalScale.y = finalHeight;

        // Not all of these things will necessarily result in the same change.
        // Hence why we only check the relative delta rather than the new height.
        var iconExpandLocalPosition = _iconExpand.transform.localPosition;
        iconExpandLocalPosition.y = _iconExpandPositionYColllapsed - (expandedHeight - initialHeight);
        // Flips the expand icon only if it is not already flipped.
        if (_iconExpand.transform.localEulerAngles.x == 0)
        {
            _iconExpand.transform.SetLocalEulerAngles(x: 180);
        }

        var flow = new GoTweenFlow();
        flow.autoRemoveOnComplete = true;
        // Tweens the property by name so the BackgroundLocalScale setter runs each step and raises
        // resize events; the string must match that property.
        flow.insert(0, new GoTween(this, 0.3f, new GoTweenConfig().vector3Prop("BackgroundLocalScale", backgroundLocalScale).setEaseType(GoEaseType.CircOut), null));
        flow.insert(0, _iconExpand.transform.LocalPositionTo(0.3f, iconExpandLocalPosition, easeType: GoEaseType.CircOut));
        flow.play();
        _tween = flow;
    }

    /// <summary>
    /// Re-truncates the description to one line at once, then tweens the background and icon back
    /// to the values recorded in Start. The icon's rotation resets immediately. The flow's update
    /// type ignores the time scale.
    /// </summary>
    protected void Collapse()
    {
        if (IsExpanded == false)
        {
            return;
        }
        StopTween();
        IsExpanded = false;

        _description.maxLineCount = 1;
        _description.text = StoreItemWrapper.Description;
        _description.TryTruncateWithEllipsis();

        var backgroundLocalScale = _background.transform.localScale;
        backgroundLocalScale.y = _backgroundHeightCollapsed;
        _iconExpand.transform.eulerAngles = Vector3.zero;
        var iconExpandLocalPosition = _iconExpand.transform.localPosition;
        iconExpandLocalPosition.y = _iconExpandPositionYColllapsed;

        var flow = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
        flow.autoRemoveOnComplete = true;
        flow.insert(0, new GoTween(this, 0.3f, new GoTweenConfig().vector3Prop("BackgroundLocalScale", backgroundLocalScale).setEaseType(GoEaseType.CircOut), null));
        flow.insert(0, _iconExpand.transform.LocalPositionTo(0.3f, iconExpandLocalPosition, easeType: GoEaseType.CircOut, updateType: GoUpdateType.TimeScaleIndependentUpdate));
        flow.play();
        _tween = flow;
    }

    /// <summary>
    /// The setter raises OnItemsResized when no row is recorded or this row is the recorded one. So
    /// a row being collapsed by another row's Expand does not report its shrink once the new row is
    /// recorded.
    /// </summary>
    public Vector3 BackgroundLocalScale
    {
        get
        {
            return _background.transform.localScale;
        }

        set
        {
            _background.transform.localScale = value;

            if (_currentlyExpandingItem == null || _currentlyExpandingItem == this)
            {
                ActionUtils.TryCall(OnItemsResized, this);
            }
        }
    }

    /// <summary>
    /// Levels count from 1: at level 2 with four sprites, the first two get the unlocked colour and
    /// the last two the locked colour.
    /// </summary>
    private void SetUpgradeLevel(int level)
    {
        var iteration = 0;
        foreach (var lvlSprite in _upgradeLevels)
        {
            ++iteration;
            lvlSprite.color = iteration <= level ? _colorUpgradeLevelUnlocked : _colorUpgradeLevelLocked;
        }
    }

    #region IScrollableMenuElement implementation

    /// <summary>
    /// Explicit interface members forward to the component's own transform, gameObject and name.
    /// </summary>
    Transform IScrollableMenuElement.transform
    {
        get
        {
            return transform;
        }
    }

    GameObject IScrollableMenuElement.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    string IScrollableMenuElement.name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }

    #endregion
}
