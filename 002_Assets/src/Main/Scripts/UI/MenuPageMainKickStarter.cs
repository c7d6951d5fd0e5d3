/*
 * Waits for the splash screen's fade-out event, opens the "Main" menu once, unsubscribes and
 * destroys its own object.
 */
using UnityEngine;

public class MenuPageMainKickStarter : MonoBehaviour
{
	private void Awake()
	{
		SplashScreenManager.OnSplashScreenFadeOut += ShowMainMenu;
	}

	private void ShowMainMenu()
	{
		SplashScreenManager.OnSplashScreenFadeOut -= ShowMainMenu;

		Log.Debug(this, "Showing main menu");
		MenuPageManager.ShowMenu("Main");
		Destroy(gameObject);
	}
}
