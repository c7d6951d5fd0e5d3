/*
 * Tracks a single current menu page from the inspector-configured references and switches between
 * pages through static calls on the singleton instance. A switch hides the current page, keeping
 * toolbars the next page shares. The next page is then shown in one of three ways: at once, after
 * a cross-fade delay, or once the hide completes. After the hide, atlases only the old page needed
 * are unloaded; music volume is tweened and OnCurrentMenuChanged fires. Modal dialogs are shown on
 * top without becoming current. Going back follows each page's LastMenuName link. Purchase
 * analytics read the current menu and tab names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZensaLor;

using UnityEngine;

public partial class MenuPageManager : SingletonMonoBehaviour<MenuPageManager>
{
	// Events
	public static Action<MenuPage, string> OnCurrentMenuChanged;

	// Inspector Properties
	public MenuPageReference[] _menuPageReferences;
	/// <summary>
	/// When true, the next page starts after a computed delay that overlaps the hide animation.
	/// When false, it starts only from the hide completion callback.
	/// </summary>
	public bool _crossFadeMenuAnimations = true;

	/// <summary>
	/// Gives the tween library an instance with a "MusicVolume" property to animate, since the real
	/// volume is a static property.
	/// </summary>
	private class TweenTargets
	{
		public float MusicVolume
		{
			get
			{
				return MenuPageManager.MusicVolume;
			}
			set
			{
				MenuPageManager.MusicVolume = value;
			}
		}
	}

	
	/// <summary>
	/// Null when no page is shown; modal dialogs are never stored here.
	/// </summary>
	private MenuPageReference _currentMenuPageReference;
	private static TweenTargets _tweenTargets = new TweenTargets();

	public static AtlasReferenceMap AtlasReferenceMap
	{
		get
		{
			return SingletonMonoBehaviour<AtlasReferenceMap>.instance;
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Lets every purchase event carry the current menu details.
		PurchaseManager.OnAddCustomPurchaseEventParameters += PurchaseManager_OnAddCustomPurchaseEventParameters;
	}
	
	/// <summary>
	/// Returns silently when the named page is already current or no reference has that name.
	/// </summary>
	public static void ShowMenu(string name, bool canGoBack = false, object context = null)
	{
		if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null && SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._name == name)
		{
			return;
		}
		
		var requestedMenuPageReference = FindMenuPageReference(name);
		if (requestedMenuPageReference == null)
		{
			return;
		}
		
		ShowMenu(requestedMenuPageReference, canGoBack, context);
	}
	

	private static void ShowMenu(MenuPageReference nextMenuPageReference, bool canGoBack, object context)
	{
		// A modal dialog is shown over the current page; the current reference, back links, music
		// volume and the change event are all left untouched.
		if (nextMenuPageReference.IsModalDialog)
		{
			nextMenuPageReference.ShowMenu (MenuPageStackDirection.Forward, null, context);
		}
		else
		{
			if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null)
			{
				var lastMenuPageReference = SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference;
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = nextMenuPageReference;
				// If canGoBack, the next page links back to the page being left, and that page
				// keeps its own link so a back chain can form. Otherwise both links are cleared.
				nextMenuPageReference.LastMenuName = (canGoBack ? lastMenuPageReference._name : null);
				lastMenuPageReference.LastMenuName = (canGoBack ? lastMenuPageReference.LastMenuName : null);
				if (nextMenuPageReference._showImmediate)
				{
					// The atlas cleanup runs in the hide callback whatever its success flag, while
					// the next page is shown without waiting.
					lastMenuPageReference.HideMenu (MenuPageStackDirection.Forward, nextMenuPageReference._toolbars, (bool succesful) => {
						nextMenuPageReference.UnloadUnrequiredAtlases(lastMenuPageReference._requiredAtlasNames);
					});
					nextMenuPageReference.ShowMenu (MenuPageStackDirection.Forward, null, context);
				}
				else if (SingletonMonoBehaviour<MenuPageManager>.instance._crossFadeMenuAnimations)
				{
					// Delay is the hide duration minus the show duration, clamped at zero. For
					// example, a 0.5 s hide and a 0.3 s show wait 0.2 s, so both end together; a
					// longer show starts immediately.
					var animationDuration = Mathf.Max (0f, lastMenuPageReference._reference.GetAnimationDuration (false, MenuPageStackDirection.Forward) - nextMenuPageReference._reference.GetAnimationDuration (true, MenuPageStackDirection.Forward));
					lastMenuPageReference.HideMenu (MenuPageStackDirection.Forward, nextMenuPageReference._toolbars, (bool succesful) => {
						nextMenuPageReference.UnloadUnrequiredAtlases(lastMenuPageReference._requiredAtlasNames);
					});
					ZensaLor.ActionUtils.CallDelayed (SingletonMonoBehaviour<MenuPageManager>.instance, animationDuration, () => {
						nextMenuPageReference.ShowMenu (MenuPageStackDirection.Forward, null, context);
					});
				}
				else
				{
					// Sequential mode: cleanup and show both wait for the hide to finish.
					lastMenuPageReference.HideMenu (MenuPageStackDirection.Forward, nextMenuPageReference._toolbars, (bool succesful) => {
						nextMenuPageReference.UnloadUnrequiredAtlases(lastMenuPageReference._requiredAtlasNames);
						nextMenuPageReference.ShowMenu (MenuPageStackDirection.Forward, null, context);
					});
				}

				Log.Debug (nextMenuPageReference._reference, "Changing music volume to {0} over {1} seconds", nextMenuPageReference._musicVolume, nextMenuPageReference._musicVolumeChangeDurationForward);
				// The volume tween starts right away in all three modes, even while the show is
				// still pending.
				ChangeMusicVolumeTo (nextMenuPageReference._musicVolumeChangeDurationForward, nextMenuPageReference._musicVolume);
			}
			else
			{
				// First page: there is nothing to hide and no atlases to clean up.
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = nextMenuPageReference;
				nextMenuPageReference.ShowMenu (MenuPageStackDirection.Forward, null, context);

				Log.Debug (nextMenuPageReference._reference, "Changing music volume to {0} over {1} seconds", nextMenuPageReference._musicVolume, nextMenuPageReference._musicVolumeChangeDurationForward);
				ChangeMusicVolumeTo (nextMenuPageReference._musicVolumeChangeDurationForward, nextMenuPageReference._musicVolume);
			}
			
			// Fires with the new current page in both the switch and the first-page paths.
			ActionUtils.TryCall<MenuPage, string> (OnCurrentMenuChanged, SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._reference, SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._name);
		}
	}
	
	/// <summary>
	/// Builds a hide callback that does nothing if the hide failed. Otherwise it unloads the given
	/// atlases against whichever page is current when the callback runs, not when it was built.
	/// </summary>
	private static Action<bool> GetOnMenuHideAtlasCleanupAction (string[] lastMenuRequiredAtlasNames)
	{
		return (bool hideSuccess) => {
			if (hideSuccess == false)
			{
				return;
			}
			
			if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null)
			{
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.UnloadUnrequiredAtlases(lastMenuRequiredAtlasNames);
			}
		};
	}

	public static void HideToolbars(bool forceHideRequiredToolbars = false)
	{
		// Every distinct toolbar across all configured references.
		var menuPageToolbars = SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences.SelectMany(i => i._toolbars).Distinct();
		
		// Unless forced, toolbars used by the current page are left visible.
		if(!forceHideRequiredToolbars && SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null)
		{
			menuPageToolbars = menuPageToolbars.Where(i => !SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._toolbars.Contains(i));
		}

		menuPageToolbars.ForEach(i => i.Hide());
	}
	
	/// <summary>
	/// Does nothing when no page is current.
	/// </summary>
	public static void HideCurrentMenu (bool goBack)
	{
		if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null)
		{
			if (goBack)
			{
				// A null or empty LastMenuName yields no reference, which falls through to simply
				// closing the current page.
				var lastMenuPageReference = FindMenuPageReference(SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.LastMenuName);
				if (lastMenuPageReference != null)
				{
					var hidingMenuPageReference = SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference;
					SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = lastMenuPageReference;
					
					// The same three show modes as a forward switch, run with the Backward
					// direction.
					if (lastMenuPageReference._showImmediate)
					{
						hidingMenuPageReference.HideMenu (MenuPageStackDirection.Backward, lastMenuPageReference._toolbars, (bool succesful) => {
							lastMenuPageReference.UnloadUnrequiredAtlases(hidingMenuPageReference._requiredAtlasNames);
						});
						lastMenuPageReference.ShowMenu (MenuPageStackDirection.Backward, null, null);
					}
					else if (SingletonMonoBehaviour<MenuPageManager>.instance._crossFadeMenuAnimations)
					{
						var animationDuration = Mathf.Max (0f, hidingMenuPageReference._reference.GetAnimationDuration (false, MenuPageStackDirection.Backward) - lastMenuPageReference._reference.GetAnimationDuration (true, MenuPageStackDirection.Backward));
						hidingMenuPageReference.HideMenu (MenuPageStackDirection.Backward, lastMenuPageReference._toolbars, (bool succesful) => {
							lastMenuPageReference.UnloadUnrequiredAtlases(hidingMenuPageReference._requiredAtlasNames);
						});
						ZensaLor.ActionUtils.CallDelayed (SingletonMonoBehaviour<MenuPageManager>.instance, animationDuration, () => {
							lastMenuPageReference.ShowMenu (MenuPageStackDirection.Backward, null, null);
						});
					}
					else
					{
						hidingMenuPageReference.HideMenu (MenuPageStackDirection.Backward, lastMenuPageReference._toolbars, (bool succesful) => {
							lastMenuPageReference.UnloadUnrequiredAtlases(hidingMenuPageReference._requiredAtlasNames);
							lastMenuPageReference.ShowMenu (MenuPageStackDirection.Backward, null, null);
						});
					}
					
					// The page being left loses its back link, while the page returned to keeps
					// its own, so repeated back calls walk the chain.
					hidingMenuPageReference.LastMenuName = null;
					Log.Debug (lastMenuPageReference._reference, "Changing music volume to {0} over {1} seconds", lastMenuPageReference._musicVolume, hidingMenuPageReference._musicVolumeChangeDurationBackaward);
					// Uses the leaving page's backward duration but the destination page's volume.
					ChangeMusicVolumeTo (hidingMenuPageReference._musicVolumeChangeDurationBackaward, lastMenuPageReference._musicVolume);
				}
				else
				{
					// No back target: the page hides backward and all of its atlases are unloaded
					// after the hide. Current becomes null, and music volume is not changed.
					var hidingMenuPageReference = SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference;
					SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.LastMenuName = null;
					SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.HideMenu (MenuPageStackDirection.Backward, null, (bool succesful) => {
						hidingMenuPageReference.UnloadRequiredAtlases();
					});
					SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = null;
				}
			}
			else
			{
				// Closing without going back hides in the Forward direction, with the same unload
				// and clearing.
				var hidingMenuPageReference = SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference;
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.LastMenuName = null;
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.HideMenu (MenuPageStackDirection.Forward, null, (bool succesful) => {
							hidingMenuPageReference.UnloadRequiredAtlases();
				});
				SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = null;
			}
			
			// Reports null when the menu was closed, otherwise the page returned to.
			if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference == null)
			{
				ZensaLor.ActionUtils.TryCall<MenuPage, string> (OnCurrentMenuChanged, null, null);
			}
			else
			{
				ZensaLor.ActionUtils.TryCall<MenuPage, string> (OnCurrentMenuChanged, SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._reference, SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._name);
			}
		}
	}
	
	/// <summary>
	/// Hides every configured reference, including ones already hidden, and clears all back links.
	/// It then unloads the collected atlases immediately, without waiting for hide callbacks,
	/// skipping names in atlasesToNotUnload.
	/// </summary>
	public static void HideAllMenus (params string[] atlasesToNotUnload)
	{
		var allRequiredAtlases = new List<string>();
		foreach(var reference in SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences)
		{
			reference.LastMenuName = null;
			reference.HideMenu (MenuPageStackDirection.Forward);
			allRequiredAtlases.AddRangeUnique ( reference._requiredAtlasNames );
		}

		allRequiredAtlases.RemoveRange (atlasesToNotUnload);

		Log.Debug(SingletonMonoBehaviour<MenuPageManager>.instance, "Attempting to unloading all used atlases for all menu: {0}, except: {1}", allRequiredAtlases.ToStringEx(), atlasesToNotUnload.ToStringEx());
		foreach (var atlasToUnload in allRequiredAtlases)
		{
			AtlasReferenceMap.UnloadAtlasTexture(atlasToUnload);
		}
		
		SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference = null;
		ActionUtils.TryCall<MenuPage, string> (OnCurrentMenuChanged, null, null);
	}
	
	/// <summary>
	/// A zero duration sets the volume directly. Otherwise a tween runs on time-scale-independent
	/// updates, so it still progresses when the game's time scale is zero.
	/// </summary>
	public static void ChangeMusicVolumeTo (float duration, float volume)
	{
		if (duration == 0f)
		{
			MusicVolume = volume;
			return;
		}
		Go.to (_tweenTargets, duration, new GoTweenConfig ().floatProp ("MusicVolume", volume).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
	
	/// <summary>
	/// Returns the first reference with a matching name, or null for a null or empty name or no
	/// match.
	/// </summary>
	private static MenuPageReference FindMenuPageReference (string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		return SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences.Where (item => item._name == name).FirstOrDefault ();
	}
	
	/// <summary>
	/// An empty names array returns an empty array; otherwise all references whose names appear in
	/// the array, in configuration order.
	/// </summary>
	private static MenuPageReference[] FindMenuPageReferences (string[] names)
	{
		if (names.Length == 0)
		{
			return new MenuPageReference[]{};
		}
		return SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences.Where (item => names.Contains(item._name)).ToArray ();
	}

	#region Purchase Analytics

	public static void PurchaseManager_OnAddCustomPurchaseEventParameters(Dictionary<string, object> parameters)
	{
		parameters.AddRange (GetCurrentMenuDetails());
	}

	/// <summary>
	/// MenuTabName is added only when a menu is current and its page is a scrollable tabbed page
	/// with a non-null tab name.
	/// </summary>
	public static Dictionary<string, object> GetCurrentMenuDetails()
	{
		var parameters = new Dictionary<string, object> ();
		
		if (CurrentMenuName != null)
		{
			parameters.Add("MenuName", CurrentMenuName);
			
			if (CurrentMenuTabName != null)
			{
				parameters.Add("MenuTabName", CurrentMenuTabName);
			}
		}

		return parameters;
	}

	#endregion // Purchase Analytics
	
	public static MenuPage CurrentMenu
	{
		get
		{
			return SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null ? SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._reference : null;
		}
	}

	public static string CurrentMenuMusicTrackName
	{
		get
		{
			// Returns an empty string rather than null when no page is current, unlike the other
			// accessors.
			return SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null ? SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._musicTrackName : string.Empty;
		}
	}

	public static string CurrentMenuName
	{
		get
		{
			return SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null ? SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._name : null;
		}
	}

	public static string LastMenuName
	{
		get
		{
			return SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference != null ? SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference.LastMenuName : null;
		}
	}

	public static string CurrentMenuTabName
	{
		get
		{
			if (SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference == null)
			{
				return null;
			}
			var scrollableTabbedPage = SingletonMonoBehaviour<MenuPageManager>.instance._currentMenuPageReference._reference as MenuPageScrollableTabbed;
			if (scrollableTabbedPage == null)
			{
				return null;
			}
			return scrollableTabbedPage.CurrentTabName;
		}
	}

	/// <summary>
	/// Menu music volume is the "Music" category volume of the audio controller; the tween writes
	/// through here.
	/// </summary>
	public static float MusicVolume
	{
		get
		{
			return AudioController.GetCategoryVolume("Music");
		}
		set
		{
			AudioController.SetCategoryVolume("Music", value);
		}
	}

	/// <summary>
	/// Matches references by the exact runtime type of their page, not by instance. Every reference
	/// whose page has the same type contributes its toolbars, and subclasses do not match.
	/// </summary>
	public static MenuPageToolbar[] GetToolbarsForMenuPage(MenuPage menuPage)
	{
		var type = menuPage.GetType();
		var toolbars = SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences.Where(i => i._reference.GetType() == type).SelectMany(i => i._toolbars).ToArray();
		return toolbars;
	}

	public static T GetMenuPageInstance<T>() where T : MenuPage
	{
		var type = typeof(T);
		// Returns the first reference whose page's runtime type is exactly T, or null; a subclass
		// of T is not found.
		var page = SingletonMonoBehaviour<MenuPageManager>.instance._menuPageReferences.Where(i => i._reference.GetType() == type).Select(i => (T)i._reference).FirstOrDefault();
		return page;
	}
}
