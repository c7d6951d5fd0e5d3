/*
 * Inspector-driven MenuPageManager test where at most one action runs per frame. The priority
 * order is hide all, then hide current, then show.
 */
using UnityEngine;

public class MenuPageManagerTest : MonoBehaviour
{
	public ItemType _showMenuContext;
	public bool _showMenu;
	public bool _showMenuCanGoBack;
	public string _showMenuName = "Splash";
	public bool _hideCurrentMenu;
	public bool _hideCurrentMenuGoBack;
	public bool _hideAllMenus;

	private void Update()
	{
		if (_hideAllMenus)
		{
			_hideAllMenus = false;
			
			MenuPageManager.HideAllMenus();
		}
		else if (_hideCurrentMenu)
		{
			_hideCurrentMenu = false;
			
			MenuPageManager.HideCurrentMenu(_hideCurrentMenuGoBack);
		}
		else if (_showMenu)
		{			
			// Don't continually call show menu
			if (MenuPageManager.CurrentMenuName == _showMenuName)
				return;

			_showMenu = false;

			// ItemType.None is passed to ShowMenu as a null context.
			if (_showMenuContext != ItemType.None)
			{
				MenuPageManager.ShowMenu(_showMenuName, _showMenuCanGoBack, _showMenuContext);
			}
			else
			{
				MenuPageManager.ShowMenu(_showMenuName, _showMenuCanGoBack, null);
			}
		}
	}
}
