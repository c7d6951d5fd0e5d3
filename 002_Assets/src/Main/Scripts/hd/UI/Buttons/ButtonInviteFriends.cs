/*
 * A scrollable menu button whose click handler calls FacebookSylatroManager.InviteFriends; Refresh
 * has nothing to update.
 */
using UnityEngine;

public class ButtonInviteFriends : ScrollableMenuButton
{
	public override void Refresh()
	{
	}

	private void ButtonInviteFriends_Click()
	{
		FacebookSylatroManager.InviteFriends();
	}
}
