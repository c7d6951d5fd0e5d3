/*
 * A modal dialog whose hide button closes it backward and then calls Context, cast as an
 * Action<object>, with CallbackContext, which is cleared first so it is passed only once.
 */
using UnityEngine;
using System;
using ZensaLor;

public class MenuPageSetupAbstractPanel : MenuPageModalDialog
{
	protected object CallbackContext { get; set; }

	protected virtual void ButtonHide_Click()
	{
		Hide(MenuPageStackDirection.Backward);

		var callback = (Action<object>) Context;
		var callbackContext = CallbackContext;
		CallbackContext = null;
		callback.TryCall(callbackContext);
	}

	public void Show(MenuPageStackDirection direction, Action<bool> onShowCompleteHandler, object context, Vector2 offset)
	{
		transform.SetLocalPosition(offset.x, offset.y);

		Show(direction, onShowCompleteHandler, context);
	}
}
