/*
 * Builds a scrollable menu page split into tabs. On initialization it lays out one button per tab
 * across a tab bar, lets subclasses fill each tab with scrollable elements, stacks those elements
 * from the top down, and shows the default tab. Each TabConfiguration holds its tab's elements and
 * their total height, and the scroll base class reads the current tab's height through
 * CalculateScrollContentHeight. ChangeTab plays a hide tween, swaps the content through
 * ShowTabImmediate when that tween completes, then plays a show tween. IsChangingTabs blocks
 * further tab changes until the show finishes, and subclasses hook in through PopulateTab and the
 * four before/after show/hide callbacks.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ZensaLor;

public class MenuPageScrollableTabbed : MenuPageScrollable
{
	/// <summary>
	/// Spacer heights for AddSpacerToTab; the small one is its default.
	/// </summary>
	protected const float SPACER_HEIGHT_SMALL = 30f;
	protected const float SPACER_HEIGHT_LARGE = 60f;

	/// <summary>
	/// Per-tab settings set in the inspector (tab name, localization key for the button label,
	/// content root), plus runtime state: the generated button, the elements added to the tab and
	/// their total height.
	/// </summary>
	[Serializable]
	public class TabConfiguration
	{
		public string _name;
		public string _titleKey;
		public GameObject _content;

		[HideInInspector]
		public MenuPageButtonColored _button;
		
		public TabConfiguration()
		{
			Elements = new List<IScrollableMenuElement>();
		}

		/// <summary>
		/// Filled by AddElementToTab in display order; Height is derived from it by
		/// RecalculateHeight.
		/// </summary>
		public List<IScrollableMenuElement> Elements { get; set; }
		public float Height { get; set; }

		/// <summary>
		/// Sums the top padding plus each element's height and the per-item gap. For example, with
		/// top padding 100, item gap 10 and elements of heights 50 and 30, Height is 100 + 60 + 40
		/// = 200.
		/// </summary>
		public void RecalculateHeight(MenuPageScrollableTabbed parent)
		{
			// A non-empty tab restarts from the top padding, so repeated calls don't accumulate;
			// an empty tab keeps its previous Height.
			Height = (Elements.Count > 0) ? parent._itemPaddingTop : Height;

			foreach(var element in Elements)
			{
				Height += element.Height + parent._itemPaddingItem;
			}
		}

		/// <summary>
		/// Destroys each element's GameObject and empties the list so the tab can be repopulated;
		/// Height is zeroed, so it has to be recalculated after new elements are added.
		/// </summary>
		public void DestroyAllElements()
		{
			foreach(var element in Elements)
				UnityEngine.Object.Destroy(element.transform.gameObject);

			Elements.Clear();
			Height = 0f;
		}
	}

	/// <summary>
	/// Set in Initialize and OnBeforeShow and at the start of ChangeTab; cleared in OnAfterShow and
	/// when the show tween completes. ChangeTab ignores any request while it is true.
	/// </summary>
	public bool IsChangingTabs { get; protected set; }
	protected TabConfiguration CurrentTab { get; private set; }
	/// <summary>
	/// Null until a tab has been shown.
	/// </summary>
	public string CurrentTabName { get { return (CurrentTab == null) ? null : CurrentTab._name; } }

	/// <summary>
	/// Top gap above the first element and gap after each element; RecalculateHeight and
	/// RepositionTabElements both use these, so the heights and positions they produce stay
	/// consistent.
	/// </summary>
	public float _itemPaddingTop = 100f;
	public float _itemPaddingItem = 10f;
	public bool _useTabNameAsTitle = true;
	public bool _showTabButtons = true;
	/// <summary>
	/// If this is empty, Initialize falls back to the first tab in _tabs.
	/// </summary>
	public string _defaultTab = "Weapons";

	public UILabel _titleLabel;
	public Transform _tabButtonsAnchor;
	public TabConfiguration[] _tabs;

	/// <summary>
	/// Total tab-change time, split evenly between the hide and show tweens.
	/// </summary>
	public float _changeTabDuration = 1.5f;

	public float _tabPaddingOuter = 40f;
	public float _tabPaddingDivider = 22f;
	public UISprite _tabBackground;
	public MenuPageButtonColored _tabHomeButton;
	public MenuPageButtonColored _tabBackButton;
	public UISprite _tabDividerPrefab;
	public MenuPageButtonColored _tabButtonPrefab;
	public UISprite _tabButtonUnderline;

	/// <summary>
	/// Resting title position captured in Initialize; the hide tween moves the title away from it
	/// and the show tween returns it here.
	/// </summary>
	private Vector3 _titleLabelShowLocalPosition;

	public ScrollableMenuCategoryHeader _scrollableMenuCategoryHeaderPrefab;
	public ScrollableMenuElementSpacer _scrollableMenuElementSpacerPrefab;
	
	/// <summary>
	/// The order matters: tab buttons must exist before ShowTabImmediate uses tab._button, and each
	/// tab is populated, sized and positioned before colliders are set up and the default tab is
	/// shown. If the default name matches no tab, it logs and returns early, leaving the tabs
	/// unpopulated and IsChangingTabs true.
	/// </summary>
	protected override void Initialize ()
	{
		base.Initialize();
		IsChangingTabs = true;
		
		InstantiateTabs();

		if (SettingsManager.GetInt("TAB_MENU_SUPERSIZE_BACK_BUTTON", 1) == 1)
		{
			_tabBackButton.transform.localScale *= 1.2f;
		}

		// With no tabs and no default name this stays empty, and the lookup below fails into the
		// error branch.
		if (string.IsNullOrEmpty(_defaultTab) && _tabs.Length > 0)
			_defaultTab = _tabs[0]._name;

		var defaultTab = GetTabConfiguration(_defaultTab);
			
		if (defaultTab == null)
		{
			Log.Error(this, "Unknown default tab {0}", _defaultTab);
			return;
		}

		OnBeforeTabShow(defaultTab);

		_titleLabelShowLocalPosition = _titleLabel.transform.localPosition;

		foreach(var tab in _tabs)
		{
			PopulateTab(tab);
			// Height has to be computed before RepositionTabElements, which positions elements
			// from it.
			tab.RecalculateHeight(this);
			RepositionTabElements(tab);
		}

		SetupCollidersToDragContents();

		ShowTabImmediate(defaultTab, false);
	}

	/// <summary>
	/// Lays out the tab bar left to right, measured from the background's left edge (left =
	/// -width/2): home and back buttons share the first slot, then a divider. The remaining width,
	/// minus right padding and divider gaps, is shared among tab buttons in proportion to their
	/// label widths. Example: width 1000, outer padding 40, home button 80, divider padding 22 puts
	/// home at -420 and the first divider at -358, leaving 796; with 3 tabs and two dividers (88),
	/// 708 is available.
	/// </summary>
	private void InstantiateTabs()
	{
		Log.Debug(this, "InstantiateTabs()");

		UISprite spaceDivider = null;
		MenuPageButtonColored newButton = null;
		UISprite divider;
		
		var left = -(_tabBackground.transform.localScale.x / 2);

		float totalWidthLeft = 0f;
		totalWidthLeft += _tabPaddingOuter;// Left padding
		totalWidthLeft += _tabHomeButton._buttonBackground.transform.localScale.x / 2; // Home button width padding
		_tabHomeButton.transform.SetLocalPosition(totalWidthLeft + left); // Home button
		_tabBackButton.transform.SetLocalPosition(totalWidthLeft + left); // Back button
		totalWidthLeft += _tabHomeButton._buttonBackground.transform.localScale.x / 2; // Home button width padding
		totalWidthLeft += _tabPaddingDivider;// Pad left of divider
		spaceDivider = _tabDividerPrefab.Instantiate(new Vector3(totalWidthLeft + left, _tabDividerPrefab.transform.localPosition.y, 0f), _tabDividerPrefab.transform.localRotation, _tabButtonsAnchor); // Divider
		totalWidthLeft += _tabPaddingDivider;// Pad right of divider

		// Counts the gaps between tabs (one divider each), not the buttons.
		float buttonCount = Mathf.Max(_tabs.Length - 1, 0);
		float totalWidthRight = (_tabBackground.transform.localScale.x - (totalWidthLeft + _tabPaddingOuter));
		float totalDividerWidth = buttonCount * (_tabPaddingDivider * 2); // Divider width padding is applied to both sides of divider
		float totalAvailableSpace = totalWidthRight - totalDividerWidth;
		float totalNaturalSpace = 0;

		float [] naturalLabelSizes = new float[_tabs.Length];
		// Creates each button, wires it to this page with the tab name as its Context, sets the
		// localized label and records the label's natural width.
		for (int i = 0; i < _tabs.Length; i++)
		{
			newButton = _tabButtonPrefab.Instantiate(new Vector3(0, _tabButtonPrefab.transform.localPosition.y, 0f), Quaternion.identity, _tabButtonsAnchor);
			newButton._parentMenuPage = this;
			newButton.Context = _tabs[i]._name;
			_tabs [i]._button = newButton;
			newButton._buttonLabel.text = SingletonMonoBehaviour<LocalizationManager>.instance.Get(_tabs[i]._titleKey);
			naturalLabelSizes[i] = newButton._buttonLabel.CalculateScaledRelativeSize().x;
			totalNaturalSpace += naturalLabelSizes[i];
		}

		// The ratio is below 1 only when the labels don't fit; only then are labels shrunk with
		// ScaleTextToFit.
		float ratio = (totalNaturalSpace <= totalAvailableSpace) ? 1f : totalAvailableSpace / totalNaturalSpace;
		bool textResizeIsNecessary = ratio < 1f;

		for (int i = 0; i < _tabs.Length; i++)
		{
			// Each slot is the tab's proportional share of the available space even when the
			// labels fit, so the slots stretch to fill the bar. For example, natural widths 100,
			// 200, 100 with 708 available give slots of 177, 354 and 177.
			naturalLabelSizes[i] = (naturalLabelSizes[i] / totalNaturalSpace) * totalAvailableSpace;
			float halfWidth = naturalLabelSizes[i] / 2;
			totalWidthLeft += halfWidth;
			// Centres the button in its slot by advancing half a slot before and half after.
			_tabs [i]._button.transform.SetLocalPosition(totalWidthLeft + left);
			totalWidthLeft += halfWidth;
			
			var boxCollider = (BoxCollider) _tabs[i]._button.collider;
			// Widens the collider to the whole slot, so a click anywhere in the slot hits the
			// button.
			boxCollider.size = new Vector3(naturalLabelSizes[i], boxCollider.size.y, boxCollider.size.z);

			if (textResizeIsNecessary)
				_tabs [i]._button._buttonLabel.ScaleTextToFit(new Vector3(naturalLabelSizes[i], float.MaxValue));

			// Dividers go only between tabs, not after the last one.
			if (i < _tabs.Length - 1)
			{
				totalWidthLeft += _tabPaddingDivider;// Pad left of divider
				spaceDivider = _tabDividerPrefab.Instantiate(new Vector3(totalWidthLeft + left, _tabDividerPrefab.transform.localPosition.y, 0f), _tabDividerPrefab.transform.localRotation, _tabButtonsAnchor); // Divider
				totalWidthLeft += _tabPaddingDivider;// Pad right of divider
			}
		}

		// A lone tab gets no visible button, but its button object still exists for
		// ShowTabImmediate to use.
		if (_tabs.Length == 1)
			_tabs[0]._button.gameObject.SetActive(false);
	}

	/// <summary>
	/// The TAB_MENU_NO_HOME_BUTTON setting (default 1) forces the back button; otherwise the home
	/// button is shown only when the previous menu was "Main". A string Context naming a known tab
	/// switches to it with scroll recalculation; on the first show, OnBeforeTabShow fires for
	/// whichever tab ends up displayed.
	/// </summary>
	protected override void OnBeforeShow (MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		IsChangingTabs = true;
		
		if (SettingsManager.GetInt("TAB_MENU_NO_HOME_BUTTON", 1) == 1)
		{
			_tabBackButton.gameObject.SetActive(true);
			_tabHomeButton.gameObject.SetActive(false);
		}
		else
		{
			var fromMainMenu = MenuPageManager.LastMenuName == "Main";

			_tabHomeButton.gameObject.SetActive(fromMainMenu);
			_tabBackButton.gameObject.SetActive(!fromMainMenu);
		}

		_tabButtonsAnchor.gameObject.SetActive(_showTabButtons);

		// Handle optional Context. Useful to specify a default tab.

		if (Context is string)
		{
			var tab = GetTabConfiguration((string) Context);

			if (tab != null)
			{
				if (this.IsFirstShow)
					OnBeforeTabShow(tab);

				ShowTabImmediate(tab, true);
			}
			else if (IsFirstShow)
			{
				// An unknown tab name in Context is ignored and the current tab stays.
				OnBeforeTabShow(CurrentTab);
			}
		}
		else if (this.IsFirstShow)
		{
			OnBeforeTabShow(CurrentTab);
		}
	}

	protected override void OnAfterShow (MenuPageStackDirection direction)
	{
		base.OnAfterShow(direction);

		// Tab changes become possible only once the page's own show has finished.
		IsChangingTabs = false;
		OnAfterTabShow(CurrentTab);
	}

	protected virtual void ButtonBack_Click()
	{
		MenuPageManager.HideCurrentMenu(true);
	}

	/// <summary>
	/// Ignored while a transition is running or when the tab is already current; unknown names are
	/// logged. The sequence is: OnBeforeTabHide, then the hide tween; on its completion
	/// OnAfterTabHide, the content swap, OnBeforeTabShow and the show tween; on that completion
	/// scrolling and tab changes are re-enabled and OnAfterTabShow runs.
	/// </summary>
	public virtual void ChangeTab(string tabName)
	{
		if (this.IsChangingTabs || (this.CurrentTab != null && this.CurrentTab._name == tabName))
			return;

		var tab = GetTabConfiguration(tabName);
		
		if (tab == null)
		{
			Log.Error(this, "Unknown tab {0}", tabName);
			return;
		}

		ResetScrollFooterOffsetToScrolledPanelPosition();
		RecalculateScrollContentPanelClipping();

		ScrollingEnabled = false;
		IsChangingTabs = true;

		var titleOriginalLocalScale = _titleLabel.transform.localScale;
		// Captured before the hide tween moves the anchor to zero, so the show tween can move it
		// back.
		var tabAnchorOriginalLocalPosition = _tabButtonsAnchor.localPosition;

		const float titleShowHideDuration = 0.3f;

		// Each half gets half of _changeTabDuration, while the title rotation and move use the
		// fixed 0.3 s.
		var hideTab = GetTabHideTween(_changeTabDuration / 2f, titleShowHideDuration);
		hideTab.setOnCompleteHandler(tweenHide =>
		{
			// CurrentTab is still the old tab here, because ShowTabImmediate has not run yet.
			OnAfterTabHide(CurrentTab);

			ShowTabImmediate(tab, true);

			var showTab = GetTabShowTween(_changeTabDuration / 2f, titleShowHideDuration, titleOriginalLocalScale, tabAnchorOriginalLocalPosition, tab);
			showTab.setOnCompleteHandler(tweenShow =>
			{
				ScrollingEnabled = true;
				IsChangingTabs = false;

				OnAfterTabShow(CurrentTab);
			});
			
			// Runs after ShowTabImmediate, so CurrentTab is now the new tab.
			OnBeforeTabShow(CurrentTab);
			showTab.play();
		});

		// Completion handlers are attached before play so the chain can't be missed.
		OnBeforeTabHide(CurrentTab);
		hideTab.play();
	}

	/// <summary>
	/// Hides the previous tab's content, makes the tab current, updates the title, button tints and
	/// underline, shows the tab's content and refreshes its elements. It relies on tab._button,
	/// which InstantiateTabs creates.
	/// </summary>
	protected virtual void ShowTabImmediate(TabConfiguration tab, bool recalculateScrollContents)
	{
		if (CurrentTab != null)
			CurrentTab._content.SetActive(false);

		CurrentTab = tab;

		if (_useTabNameAsTitle)
			_titleLabel.text = tab._button._buttonLabel.text;

		tab._button.collider.enabled = false; // The current tab's button can't be clicked
		tab._button._buttonLabel.alpha = 0.5f; // Highlight the current tab's button

		_tabButtonUnderline.color = tab._button._buttonLabel.color;
		ResizeTabUnderlineToFitTab(tab);

		tab._content.SetActive(true);

		// Reset other tabs' buttons to default tint and restore clickable state
		foreach (var otherTab in _tabs)
		{
			if(otherTab == CurrentTab)
				continue;

			// The current tab's label uses alpha 0.5 and the others 0.3, so the current tab stands
			// apart.
			otherTab._button._buttonLabel.alpha = 0.3f;
			otherTab._button.collider.enabled = true;
			otherTab._content.SetActive(false);
		}

		if (recalculateScrollContents)
			RecalculateDisplayOffsets();

		RefreshTabItems(tab);
	}

	/// <summary>
	/// Scales the underline to the label's scaled width and places it below the button at button y
	/// minus (half the label height + the underline thickness).
	/// </summary>
	protected void ResizeTabUnderlineToFitTab(TabConfiguration tab)
	{
		_tabButtonUnderline.transform.SetLocalScale(tab._button._buttonLabel.CalculateScaledRelativeSize().x);
		_tabButtonUnderline.transform.SetLocalPosition(tab._button.transform.localPosition.x, tab._button.transform.localPosition.y - ((tab._button._buttonLabel.transform.localScale.y / 2f) + _tabButtonUnderline.transform.localScale.y));
	}

	/// <summary>
	/// Linear search by _name; with duplicate names the first match wins, and null is returned when
	/// there is no match.
	/// </summary>
	protected TabConfiguration GetTabConfiguration(string tabName)
	{
		foreach (var tab in _tabs)
		{
			if (tab._name == tabName)
				return tab;
		}

		return null;
	}

	protected virtual void PopulateTab(TabConfiguration tab)
	{
		// Override this method to populate each tab with a menu.
		// Each tab's content is parented to that tab's content game object -which is also a child of this paged menu panel.
	}

	/// <summary>
	/// Places elements from the top down: the first sits at max(tab height, minimum scroll height)
	/// - top padding, and each next one is lower by the previous height plus the item gap. Example:
	/// height 200, minimum 300, padding 100 puts the first element at 200; if it is 50 tall with
	/// gap 10, the second sits at 140. A tab shorter than the minimum still starts from the same
	/// top line.
	/// </summary>
	protected virtual void RepositionTabElements(TabConfiguration tab)
	{
		float newHeight = Mathf.Max(tab.Height, CalculateScrollContentHeightMinimum()) - _itemPaddingTop;

		foreach(var element in tab.Elements)
		{
			float height = newHeight;
			element.transform.SetLocalPosition(y: height);
			newHeight -= (element.Height + _itemPaddingItem);
		}
	}

	protected virtual void RefreshTabItems(TabConfiguration tab)
	{
		foreach(var element in tab.Elements)
		{
			element.Refresh();
		}
	}

	protected override float CalculateScrollContentHeight()
	{
		// Requires a current tab; it is only valid after a tab has been shown.
		return CurrentTab.Height;
	}

	/// <summary>
	/// Clones the header prefab under the tab's content with the prefab's scale and name, activates
	/// it and initializes it. The header is not added to Elements, so it adds no height and is not
	/// repositioned.
	/// </summary>
	protected ScrollableMenuCategoryHeader InstantiateHeader(TabConfiguration tab, string headerText, UIWidget.Pivot pivot)
	{
		var header = (ScrollableMenuCategoryHeader) Instantiate(_scrollableMenuCategoryHeaderPrefab);
		header.transform.parent = tab._content.transform;
		header.transform.localScale = _scrollableMenuCategoryHeaderPrefab.transform.localScale;
		header.name = _scrollableMenuCategoryHeaderPrefab.name;
		header.gameObject.SetActive(true);

		header.Initialize(headerText, pivot);

		return header;
	}

	protected ScrollableMenuCategoryHeader InstantiateHeader(TabConfiguration tab, string headerText)
	{
		return InstantiateHeader(tab, headerText, _scrollableMenuCategoryHeaderPrefab._label.pivot);
	}

	/// <summary>
	/// Goes through AddElementToTab, so the spacer counts toward the tab's height like any element.
	/// </summary>
	protected ScrollableMenuElementSpacer AddSpacerToTab(TabConfiguration tab, float height = SPACER_HEIGHT_SMALL)
	{
		var spacer = AddElementToTab(tab, _scrollableMenuElementSpacerPrefab);
		spacer.Height = height;
		return spacer;
	}

	/// <summary>
	/// The cast goes through object because T is constrained only to an interface. The clone keeps
	/// the prefab's local scale and name and is appended to Elements, so the order of calls is the
	/// display order; after Initialize, callers need RecalculateHeight and RepositionTabElements
	/// for it to be laid out.
	/// </summary>
	protected T AddElementToTab<T>(TabConfiguration tab, T prefab) where T : IScrollableMenuElement
	{
		var element = (T)(object) Instantiate((UnityEngine.Object)(object)prefab);
		element.transform.parent = tab._content.transform;
		element.transform.localScale = prefab.transform.localScale;
		element.name = prefab.name;
		element.gameObject.SetActive(true);

		tab.Elements.Add(element);

		return element;
	}

	protected virtual void OnBeforeTabShow(TabConfiguration tab)
	{
	}

	protected virtual void OnAfterTabShow(TabConfiguration tab)
	{
	}

	protected virtual void OnBeforeTabHide(TabConfiguration tab)
	{
	}

	protected virtual void OnAfterTabHide(TabConfiguration tab)
	{
	}

	/// <summary>
	/// Every part starts at time 0 in one flow that ignores the time scale and removes itself when
	/// done. It moves the scroll body to the hidden footer offset and the tab buttons anchor to
	/// zero, and turns the title edge-on (90° about X) while moving it to y 0.
	/// </summary>
	private AbstractGoTween GetTabHideTween(float duration, float hideTitleDuration)
	{
		var flow = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		flow.autoRemoveOnComplete = true;

		flow.insert(0f, GetShowHideScrollBodyTween(duration, SCROLL_FOOTER_HIDDEN_OFFSET));
		flow.insert(0f, _tabButtonsAnchor.LocalPositionTo(duration, Vector3.zero, false, true, GoEaseType.ExpoOut, GoUpdateType.TimeScaleIndependentUpdate));
		
		var tempFinalTitleLocalPosition = new Vector3(_titleLabelShowLocalPosition.x, 0f, 0f);

		flow.insert(0f, _titleLabel.transform.LocalEulerAnglesTo(hideTitleDuration, new Vector3(90f, 0f, 0f), false, true, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate));
		flow.insert(0f, _titleLabel.transform.LocalPositionTo(hideTitleDuration, tempFinalTitleLocalPosition, false, true, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate));

		return flow;
	}

	/// <summary>
	/// Reverses the hide tween: the scroll body goes back to the visible offset, the anchor to its
	/// captured position, and the title back to zero rotation at its resting position.
	/// </summary>
	private AbstractGoTween GetTabShowTween(float duration, float showTitleDuration, Vector3 titleOriginalLocalScale, Vector3 tabAnchorOriginalLocalPosition, TabConfiguration tab)
	{
		var flow = new GoTweenFlow(new GoTweenCollectionConfig().setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
		flow.autoRemoveOnComplete = true;

		flow.insert(0f, GetShowHideScrollBodyTween(duration, SCROLL_FOOTER_VISIBLE_OFFSET));
		flow.insert(0f, _tabButtonsAnchor.LocalPositionTo(duration, tabAnchorOriginalLocalPosition, false, true, GoEaseType.ExpoOut, GoUpdateType.TimeScaleIndependentUpdate));
		flow.insert(0f, _titleLabel.transform.LocalEulerAnglesTo(showTitleDuration, new Vector3(0f, 0f, 0f), false, true, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate));
		flow.insert(0f, _titleLabel.transform.LocalPositionTo(showTitleDuration, _titleLabelShowLocalPosition, false, true, GoEaseType.Linear, GoUpdateType.TimeScaleIndependentUpdate));

		return flow;
	}

}
