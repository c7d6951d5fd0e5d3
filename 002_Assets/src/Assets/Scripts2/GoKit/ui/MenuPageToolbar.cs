/*
 * The toolbar has focus while showing, unless a modal dialog is up whose toolbars don't include
 * it.
 */
using System.Linq;

public class MenuPageToolbar : MenuPage
{
	public override bool HasFocus
	{
		get { return IsShowing && (!MenuPageModalDialog.IsDialogShowing || MenuPageManager.GetToolbarsForMenuPage(MenuPageModalDialog.CurrentModalMenu).Contains(this)); }
    }
}
