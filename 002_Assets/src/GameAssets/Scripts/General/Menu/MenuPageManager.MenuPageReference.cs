/*
 * Wraps one configured menu page together with the texture atlases it needs, its music settings
 * and its toolbars, and performs the actual show and hide steps for the manager. ShowMenu reloads
 * the page's atlases, shows the page and its toolbars, then starts the page's music track.
 * HideMenu hides the toolbars, keeping any passed as exceptions, and then the page. After a
 * switch, UnloadUnrequiredAtlases drops atlases the previous page used that this page does not
 * list.
 */
using UnityEngine;
using System;
using System.Linq;
using ZensaLor;

public partial class MenuPageManager : SingletonMonoBehaviour<MenuPageManager>
{
	#region <<< Inner Classes >>>
	
	[Serializable]
	public class MenuPageReference
	{
		#region <<< Variables >>>
		
		public string _name;
		public MenuPage _reference;
		public bool _showImmediate;
		public float _musicVolume = 1f;
		public string[] _requiredAtlasNames;
		public string _musicTrackName;
		public float _musicVolumeChangeDurationForward;
		public float _musicVolumeChangeDurationBackaward;
		public MenuPageToolbar[] _toolbars;
		/// <summary>
		/// Caches the result of the type check; it stays null until IsModalDialog is first read.
		/// </summary>
		private bool? _isModalDialog;
		
		#endregion
		
		#region <<< Properties >>>
		
		/// <summary>
		/// Name of the page to go back to; the manager sets it only when a switch allows going
		/// back, and null otherwise.
		/// </summary>
		public string LastMenuName
		{
			get;
			set;
		}
		
		public bool IsModalDialog
		{
			get
			{
				if (_isModalDialog.HasValue == false)
				{
					// Computed once, so the answer stays fixed even if _reference is reassigned
					// later.
					_isModalDialog = _reference is MenuPageModalDialog;
				}
				return _isModalDialog.Value;
			}
		}
		
		#endregion
		
		#region <<< Methods >>>
		
		public void ShowMenu (MenuPageStackDirection direction, Action<bool> onShowCompleteHandler = null, object context = null)
		{
			// Atlases are reloaded before the page's Show call runs.
			this.LoadRequiredAtlases();

			_reference.Show(direction, onShowCompleteHandler, context);
            ShowToolbars();
			
			// Modal dialogs never start music, and a track that is already playing is not
			// restarted.
			if (!IsModalDialog && !string.IsNullOrEmpty(_musicTrackName) && !AudioController.IsPlaying(_musicTrackName))
			{
				Log.Debug (_reference, "Playing Music: {0}", _musicTrackName);
				AudioController.PlayMusic (_musicTrackName);
			}
		}
		
		public void HideMenu (MenuPageStackDirection direction, MenuPageToolbar[] toolbarHideExceptions = null, Action<bool> onHideCompleteHandler = null)
		{
            // Toolbars listed in the exceptions, such as those the incoming page also uses, stay
            // visible instead of hiding and showing again.
            HideToolbars(toolbarHideExceptions);

			_reference.Hide(direction, onHideCompleteHandler);
		}
		
		public void LoadRequiredAtlases()
		{
			Log.Debug(this, "Attempting to load all required atlases for menu {0}: {1}", _name, _requiredAtlasNames.ToStringEx());
			for (int i = 0; i < _requiredAtlasNames.Length; ++i)
			{
				AtlasReferenceMap.ReloadAtlasTexture(_requiredAtlasNames[i]);
			}
		}
		
		public void UnloadRequiredAtlases()
		{
			Log.Debug(this, "Attempting to unload all required atlases for menu {0}: {1}", _name, _requiredAtlasNames.ToStringEx());
			for (int i = 0; i < _requiredAtlasNames.Length; ++i)
			{
				AtlasReferenceMap.UnloadAtlasTexture(_requiredAtlasNames[i]);
			}
		}
		
		/// <summary>
		/// Unloads each given atlas unless this page's own list contains it. For example, a
		/// previous page with {A, B} and this page with {B, C}: only A is unloaded.
		/// </summary>
		public void UnloadUnrequiredAtlases (string[] atlasesNamesToUnload)
		{
			var shouldSkip = false;

			for(var atlasNameIndex = 0; atlasNameIndex < atlasesNamesToUnload.Length; ++atlasNameIndex)
			{
				shouldSkip = false;

				foreach(var atlasName in _requiredAtlasNames)
				{
					if(atlasesNamesToUnload[atlasNameIndex] == atlasName)
					{
						shouldSkip = true;
						break;
					}
				}

				if (!shouldSkip)
				{
					Log.Debug(this, "Found unrequired atlas from previous menu, attempting to unload in menu {0}: {1}", _name, atlasesNamesToUnload[atlasNameIndex]);
					AtlasReferenceMap.UnloadAtlasTexture(atlasesNamesToUnload[atlasNameIndex]);
				}
			}
		}

        private void ShowToolbars()
        {
            for (int i = 0; i < _toolbars.Length; ++i)
            {
                _toolbars[i].Show();
            }
        }

        private void HideToolbars(MenuPageToolbar[] exceptions = null)
        {
            // A null exceptions list hides every toolbar of this page.
            if (exceptions == null)
            {
                for (int i = 0; i < _toolbars.Length; ++i)
                {
                    _toolbars[i].Hide();
                }
            }
            else
            {
                foreach(var toolbar in _toolbars.Where(item => !exceptions.Contains(item)))
                {
                    toolbar.Hide();
                }
            }
        }
		
		#endregion
	}
	
	#endregion
}
