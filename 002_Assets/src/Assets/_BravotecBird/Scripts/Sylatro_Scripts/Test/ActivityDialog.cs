using ZensaLor;
using UnityEngine;

public class ActivityDialog
{
	/// <summary>
	/// Shows an activity dialog/spinner/etc.
	/// </summary>
	/// <param name="title">(Optional) Title</param>
	public static void Show(string title = null)
	{
		//Sanitize
		title = string.IsNullOrEmpty(title)
			? string.Empty
			: (SingletonMonoBehaviour<LocalizationManager>.instance).Get(title);

		// A null or empty title is shown blank without a lookup. A configured handler takes
		// precedence over Etcetera, and Hide checks the same way, so both calls reach the same
		// dialog.
		if (SylatroConfiguration.ActivityDialogHandler != null)
		{
			SylatroConfiguration.ActivityDialogHandler().Show(title);
		}
		else
		{
			EtceteraAndroid.showProgressDialog(string.Empty, title);
		}
	}

	/// <summary>
	/// Hides the activity dialog/spinner/etc.
	/// </summary>
	public static void Hide()
	{
		if (SylatroConfiguration.ActivityDialogHandler != null)
		{
			SylatroConfiguration.ActivityDialogHandler().Hide();
		}
		else
		{
			EtceteraAndroid.hideProgressDialog();
		}
	}
}
