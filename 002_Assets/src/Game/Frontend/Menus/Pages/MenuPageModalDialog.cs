/*
 * Keeps one static list of shown dialogs, shared by all subclasses: each is added in OnBeforeShow
 * and removed in OnAfterHide. CurrentModalMenu is taken from that list through LastOrDefaultFast,
 * and only that dialog reports focus.
 */
using System.Collections.Generic;

public class MenuPageModalDialog : MenuPage
{
	private static List<MenuPageModalDialog> _showingDialogs = new List<MenuPageModalDialog>();
	
	public override bool HasFocus
	{
		get
		{
			return CurrentModalMenu == this;
		}
	}
	
	public static bool IsDialogShowing
	{
		get
		{
			return _showingDialogs.Count > 0;
		}
	}
	
	protected override void OnBeforeShow(MenuPageStackDirection direction)
	{
		base.OnBeforeShow(direction);
		_showingDialogs.Add(this);
	}
	
	protected override void OnAfterHide(MenuPageStackDirection direction)
	{
		base.OnAfterHide(direction);
		_showingDialogs.Remove(this);
	}
	
	public static MenuPageModalDialog CurrentModalMenu
	{
		get
		{
			return _showingDialogs.LastOrDefaultFast();
		}
	}
}
