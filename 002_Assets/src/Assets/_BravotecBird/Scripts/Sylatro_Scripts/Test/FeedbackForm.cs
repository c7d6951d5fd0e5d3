/*
 * Opens the Android email composer to a fixed address, with a subject built from the app name and
 * a body holding a localized prompt followed by device model, OS and game version.
 */
using System;
using UnityEngine;

public class FeedbackForm
{

	public static void Show()
	{
		const string EMAIL = "feedback@studio.example";
		EtceteraAndroid.showEmailComposer(EMAIL, SylatroNative.GetApplicationName() + " Feedback", string.Format("{0}\n\n\n\n---------------------------------------\nDevice: {1}\nOS Version: {2}\nGame Version: v{3}", (SingletonMonoBehaviour<LocalizationManager>.instance).Get("PROMPT_FEEDBACK_TITLE"), SystemInfo.deviceModel, SystemInfo.operatingSystem, SylatroNative.GetApplicationVersion().ToStringShort()),false);
	}
}
