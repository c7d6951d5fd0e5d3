/*
 * Runs a tabbed menu page with Help, Credits and Stats tabs. The Help and Credits tabs are built
 * from prefabs when populated. The Stats tab label is rebuilt from performance settings and
 * statistics each time that tab is selected. On the Credits tab, Update waits three seconds and
 * then scrolls the panel upward each frame. It stops when the panel moves by some other means or
 * passes its bounds. Hiding the page or changing tabs calls ResetCreditsScrollData, which rearms
 * the delay and the auto-scroll.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using ZensaLor;

public class MenuPageScrollCredits : MenuPageScrollableTabbed
{
	/// <summary>
	/// One credits block: a header, then entries that are either text lines or, when prefixed with
	/// "IMAGE:", a sprite name.
	/// </summary>
	[Serializable]
	public class CreditsSection
	{
		public string _header;
		public string[] _credits;
	}
	
	public SkillHelpDisplay _skillHelpDisplayPrefab;
	public ScrollableMenuCreditText _scrollableMenuCreditTextPrefab;
	public ScrollableMenuCreditImage _scrollableMenuCreditImagePrefab;

	/// <summary>
	/// A zero vector means no size limit; PopulateCreditsTab passes null to the images in that
	/// case.
	/// </summary>
	public Vector2 _creditsImageMaxDimensions;

	public float _creditsScrollSpeed = 20.0f;
	public CreditsSection[] _creditsSections;
	bool _autoScrollCredits = true;
	/// <summary>
	/// float.MinValue marks that no auto-scroll step has recorded a panel position yet.
	/// </summary>
	float _lastKnownPanelPositionY = float.MinValue;

	public UILabel _statsLabel;

    public GodModeGestureInput _godModeGestureInputPrefab;

	/// <summary>
	/// These two flags gate the three-second delay before scrolling; while it runs, Update skips
	/// the whole scroll block.
	/// </summary>
	bool _hasRunPreScrollTimer = false;
	bool _isPreScrollTimerRunning = false;
	float _maxPanelPositionY;
	/// <summary>
	/// Cached so Update can tell whether the Credits tab is current.
	/// </summary>
	TabConfiguration _creditsTab;

	protected override void Initialize()
    {
        base.Initialize();
        GodModeGestureInput godModeGestureInput = (GodModeGestureInput)Instantiate(_godModeGestureInputPrefab);
        // The gesture input is parented under the Credits content.
        godModeGestureInput.transform.parent = GetTabConfiguration("Credits")._content.transform;
        godModeGestureInput.gameObject.SetActive(true);

        _creditsTab = GetTabConfiguration("Credits");
	}

	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		ResetCreditsScrollData();
	}

	public override void ChangeTab(string tabName)
	{
		base.ChangeTab(tabName);
		ResetCreditsScrollData();

		// Stats are rebuilt on every switch to this tab, so the label shows current values.
		if( tabName == "Stats" )
		{
			UpdateStats();
		}
	}

	void ResetCreditsScrollData()
	{
		_autoScrollCredits = true;
		_lastKnownPanelPositionY = float.MinValue;
		_hasRunPreScrollTimer = false;
		_isPreScrollTimerRunning = false;
	}

	/// <summary>
	/// Gives false while the panel's local y is below 10. Otherwise it asks the panel for the
	/// offset needed to constrain the content bounds, and any nonzero offset counts as out of
	/// bounds.
	/// </summary>
	bool IsScrollPanelOutOfBounds()
	{
		// First, check if we're at least 10 points off of the top of the screen, if not, pretend we're good
		if( _draggableScrollPanel.transform.localPosition.y < 10.0f  )
		{
			return false;
		}

		// if the panel needs any constraint correction then we are indeed out of bounds.
		Bounds panelBounds = _draggableScrollPanel.bounds;
		
		Vector3 correction = _draggableScrollPanel.panel.CalculateConstrainOffset(panelBounds.min, panelBounds.max);
		return correction.sqrMagnitude > 0; 
	}
	
	protected override void Update()
	{
		base.Update();

		if( _autoScrollCredits && !_isPreScrollTimerRunning && HasFocus && !IsChangingTabs && CurrentTab == _creditsTab )
		{
			// run a timer before autoscrolling.
			if( _hasRunPreScrollTimer == false && !_isPreScrollTimerRunning )
			{
				_isPreScrollTimerRunning = true;

				this.CallDelayed( 3.0f, () =>
				{					
					// If the page went inactive before the delay ended, both flags stay as they
					// are. _isPreScrollTimerRunning stays true and blocks scrolling until
					// ResetCreditsScrollData clears it.
					if( gameObject.activeInHierarchy == false ) return;
					
					_hasRunPreScrollTimer = true;
					_isPreScrollTimerRunning = false;
				} );
			}

			// If our position doesn't equal what we last know it to be, stop moving
			if( _lastKnownPanelPositionY != float.MinValue )
			{
				// The stored value was read from this same transform on the previous step, so any
				// difference means something else, such as a drag, moved the panel.
				if( _lastKnownPanelPositionY != _draggableScrollPanel.transform.localPosition.y )
				{
					Log.Debug(this, "Stopping scrolling, the user has interviened" );
					_autoScrollCredits = false;
					return;
				}
			}

			// The scroll distance does not depend on frame rate: at 20 units per second and a
			// 0.016 s frame, the panel rises 0.32 units.
			_draggableScrollPanel.transform.localPosition += Vector3.up * _creditsScrollSpeed * Time.deltaTime;

			// Recorded so the next frame can detect outside movement.
			_lastKnownPanelPositionY = _draggableScrollPanel.transform.localPosition.y;
						
			// Clipping is refreshed after the move and before the bounds test reads the panel.
			RecalculateScrollContentPanelClipping();
			
			// If we are out of the bounds of the panel, stop scrolling
			if( IsScrollPanelOutOfBounds() )
			{
				Log.Debug(this, "Stopping scrolling, we reached the bottom" );
				_autoScrollCredits = false;
			}
		}
	}

	/// <summary>
	/// Only Help and Credits get content here; any other tab name adds nothing.
	/// </summary>
	protected override void PopulateTab(TabConfiguration tab)
	{
		if( tab._name == "Help" )
		{
			PopulateHelpTab(tab);
		}
		else if( tab._name == "Credits" )
		{
			PopulateCreditsTab(tab);
		}
	}

	void PopulateCreditsTab(TabConfiguration tab)
	{
		tab.Elements.Add( InstantiateHeader( tab, "Zombitsu", UIWidget.Pivot.Bottom ) );
        // The version text comes from the native application version and sits under the title
        // header.
        string text = string.Format("v{0}\nCopyright 2013 Evlanix Studios\nAll Rights Reserved\n", SylatroNative.GetApplicationVersion().ToStringShort());

		tab.Elements.Add( InstantiateCreditText( tab, text ) );

		StringBuilder stringBuilder = null;
		bool isImage = false;
		bool addNewline = false;
		string imageText = "IMAGE:";
		Vector2? maxDimensions = null;

		if( _creditsImageMaxDimensions != Vector2.zero )
		{
			maxDimensions = _creditsImageMaxDimensions;
		}

		// Text entries in a row are joined with newlines into one text element, and an image entry
		// flushes the pending text first. For example, ["A","B","IMAGE:logo","C"] gives text
		// "A\nB", then image "logo", then text "C".
		for( int j = 0; j < _creditsSections.Length; ++j )
		{
			tab.Elements.Add( InstantiateHeader( tab, _creditsSections[j]._header, UIWidget.Pivot.Bottom ) );

			stringBuilder = new StringBuilder();
			addNewline = false;

			for( int i = 0; i < _creditsSections[j]._credits.Length; ++i )
			{
				isImage = _creditsSections[j]._credits[i].StartsWith( imageText );

				if( !isImage )
				{
					if( addNewline )
					{
						stringBuilder.AppendLine();
					}

					stringBuilder.Append( _creditsSections[j]._credits[i] );
					addNewline = true;
				}

				// if we're at the end of the array, or this was an image, we just need to do what we need to do
				if( stringBuilder.Length > 0 )
				{
					if( i == _creditsSections[j]._credits.Length - 1 || isImage )
					{
						tab.Elements.Add( InstantiateCreditText( tab, stringBuilder.ToString() ) );

						stringBuilder = new StringBuilder();
						addNewline = false;
					}
				}

				if( isImage )
				{
					// The prefix is stripped, leaving the sprite name.
					tab.Elements.Add( InstantiateCreditImage( tab, _creditsSections[j]._credits[i].Remove(0, imageText.Length ), maxDimensions ) );
				}
			}
		}

        foreach (IScrollableMenuElement element in tab.Elements)
        {
            Log.Warning(this, "Added element of type {0}", element.GetType().Name);
        }
	}

	protected ScrollableMenuCreditText InstantiateCreditText( TabConfiguration tab, string text )
	{
		ScrollableMenuCreditText showcaseText = (ScrollableMenuCreditText)Instantiate( _scrollableMenuCreditTextPrefab );
		showcaseText.transform.parent = tab._content.transform;
		// Setting parent keeps the world transform and so changes localScale; copying the prefab's
		// scale restores it.
		showcaseText.transform.localScale = _scrollableMenuCreditTextPrefab.transform.localScale;
		showcaseText.name = _scrollableMenuCreditTextPrefab.name;
		showcaseText.gameObject.SetActive(true);

		showcaseText.Initialize( text );

		return showcaseText;
	}

	protected ScrollableMenuCreditImage InstantiateCreditImage( TabConfiguration tab, string spriteName, Vector2? maxDimensions )
	{
		ScrollableMenuCreditImage showcaseImage = (ScrollableMenuCreditImage)Instantiate( _scrollableMenuCreditImagePrefab );
		showcaseImage.transform.parent = tab._content.transform;
		showcaseImage.transform.localScale = _scrollableMenuCreditImagePrefab.transform.localScale;
		showcaseImage.name = _scrollableMenuCreditImagePrefab.name;
		showcaseImage.gameObject.SetActive(true);
		
		showcaseImage.Initialize( spriteName, maxDimensions );
		
		return showcaseImage;
	}

	void PopulateHelpTab(TabConfiguration tab)
	{
		// The header text is a key passed as is to InstantiateHeader.
		ScrollableMenuCategoryHeader header = InstantiateHeader(tab, "MENU_GENERIC_CATEGORY_SKILLS");
		tab.Elements.Add( header );

		// One help display is added per skill item type, in the order the collection yields them.
		foreach( ItemType skillType in UpgradableItem.Skill.Items )
		{			
			SkillHelpDisplay display = InstantiateSkillHelpDisplay(tab, skillType);
			tab.Elements.Add( display );
		}
	}

	SkillHelpDisplay InstantiateSkillHelpDisplay( TabConfiguration tab, ItemType skill )
	{
		SkillHelpDisplay skillHelpDisplay = (SkillHelpDisplay)Instantiate( _skillHelpDisplayPrefab );
		skillHelpDisplay.transform.parent = tab._content.transform;
		skillHelpDisplay.transform.localScale = _skillHelpDisplayPrefab.transform.localScale;
		// Unlike the credit elements, this one is initialized before it is activated.
		skillHelpDisplay.Initialize( skill );
		skillHelpDisplay.gameObject.SetActive(true);
		
		return skillHelpDisplay;
	}

	void UpdateStats()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.AppendFormat("Player Blob Shadow: {0}\n", BoolToOnOff(PerformanceManager.ShowPlayerBlobShadow));
		stringBuilder.AppendFormat("NPC Blob Shadow: {0}\n", BoolToOnOff(PerformanceManager.ShowNPCBlobShadow));
		
		stringBuilder.AppendFormat("Current Quality Level Setting: {0}\n", QualityLevelIndexToHighLow(PerformanceManager.QualityLevelIndex));
		stringBuilder.AppendFormat("System Quality Level Setting: {0}\n", QualityLevelIndexToHighLow(QualitySettings.GetQualityLevel()));		
		stringBuilder.AppendFormat("\n\n");
		
		// The statistic is treated as seconds: 3725 is shown as 01:02:05.
		stringBuilder.AppendFormat("Total Play Time: {0}\n", TimeSpan.FromSeconds(SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PlayTime, StatisticStoreType.Total)));
		stringBuilder.AppendFormat("Longest Game Time: {0}\n", TimeSpan.FromSeconds(SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.PlayTimeHighest, StatisticStoreType.Total)));
		stringBuilder.AppendFormat("Total Zombies Killed: {0}\n", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.EnemyKilled, StatisticStoreType.Total));
		stringBuilder.AppendFormat("Total Games Played: {0}\n", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.GamePlayed, StatisticStoreType.Total));
		stringBuilder.AppendFormat("Total Check Points Reached: {0}\n", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.WarpZoneCheckPointReached, StatisticStoreType.Total));
		stringBuilder.AppendFormat("Total Shortcuts Reached: {0}\n", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.WarpZoneShortcutReached, StatisticStoreType.Total));
        stringBuilder.AppendFormat("Highest Combo: {0}\n", SingletonMonoBehaviour<StatisticsManager>.instance.GetStatistic(StatisticType.HitComboHighest, StatisticStoreType.Total));

        _statsLabel.text = stringBuilder.ToString();
	}

	string QualityLevelIndexToHighLow(int qualityLevelIndex)
	{
		// Only index 1 reads "High"; 0, 2 and any other index read "Low".
		return qualityLevelIndex == 1 ? "High" : "Low";
	}

	string BoolToOnOff( bool value )
	{
		return value ? "On" : "Off";
	}
}
