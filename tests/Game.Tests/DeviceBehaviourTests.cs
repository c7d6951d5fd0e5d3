// Jobs that rest on the stand-ins doing what the device does: a tween group's late child reaching its end, a button whose
// collider is disabled taking no press, `screen` showing only what is on screen, a script line with a typo; each from the start's lines.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class DeviceBehaviourTests : GameTest
{
    // A game that scores the points and ends in a death, on to the game-over page (Next on each results page), its tweens played out.
    static string GameOver(int points)
    {
        ScoreManager.instance.IncrementScoreValue(ScoreType.Points, points);
        GameStatus.instance.EndGame(false);
        Run("wait 3");
        // At most three results pages are clicked through with Next. The loop stops as soon as the
        // game-over page is current, so a longer chain of pages fails the assert below.
        for (int i = 0; i < 3 && MenuPageManager.CurrentMenuName != "GameOver"; i++)
            Run("click UI/Camera/" + MenuPageManager.CurrentMenuName + "/ButtonNext", "wait 3");
        Assert.Equal("GameOver", MenuPageManager.CurrentMenuName);
        // The twelve seconds let the game-over page's tweens finish, so `screen` lists only what
        // has reached its place on screen.
        return Run("wait 12", "screen");
    }

    [Fact]
    public void GameOver_ShowsNewHighScoreAfterASecondBetterGame_NotAfterTheFirst()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            TutorialController.instance.IsEnabled = false;
            Run("click UI/Camera/Main/ButtonBackground", "wait 3");
            string screen = GameOver(100);
            Assert.Contains("UI/Camera/GameOver/labelPointsTotal: \"100 Points\"", screen);
            Assert.DoesNotContain("labelNewHighscore:", screen); // at scale 0: a first game has no best to beat

            Run("click UI/Camera/GameOver/buttonPlay", "wait 2", "click UI/Camera/MatchSetup/ButtonPlay", "wait 3");
            screen = GameOver(300);
            Assert.Contains("UI/Camera/GameOver/labelPointsTotal: \"300 Points\"", screen);
            Assert.Contains("UI/Camera/GameOver/labelNewHighscore: \"New high score!\"", screen);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void StoreLikeRow_PaysItsRewardOnce_TheOwnedRowTakesNoPress()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            Run("click UI/Camera/Main/ButtonStore", "wait 3");
            GameObject like = Object.FindObjectsOfType(typeof(StoreItemDisplay)).Cast<StoreItemDisplay>()
                .First(d => d.StoreItemWrapper is StoreItemWrapperLikeFacebookApplicationPage)._buttonUnlock.gameObject;
            int coins = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            // the like opens the page; back in the game the like is verified and rewarded
            UICamera.SimulateClick(like);
            // A pause and a resume stand for leaving the game for the page and coming back. That
            // return is when the like is checked.
            Run("wait 2", "pause", "resume", "wait 2");
            int rewarded = PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins);
            Assert.True(rewarded > coins);
            // The row is owned now, so a second press must leave the balance exactly at the
            // rewarded amount.
            UICamera.SimulateClick(like);
            Run("wait 2", "pause", "resume", "wait 2");
            Assert.Equal(rewarded, PurchaseManager.instance.GetCurrencyBalance(CurrencyType.Coins));
        });
    }

    [Fact]
    public void ScriptTypo_PrintsOneErrorLine_AndTheRunGoesOn()
    {
        OnMain(() =>
        {
            StartUntilSplashHides();
            string log = Run("set LocalizationManager.CurrentLanguage French", "add NoSuchComponent", "click UI/Camera/Main/ButtonHelp", "wait 3");
            string[] lines = log.Split('\n');
            // The log is checked line by line, so an error message counts once however it is
            // worded.
            Assert.Equal(2, lines.Count(l => l.StartsWith("error: ")));
            Assert.Contains("error: no type NoSuchComponent (add NoSuchComponent)", log);
            // The run goes on past the bad line: the Help click that follows still opens the
            // Credits page.
            Assert.Equal("Credits", MenuPageManager.CurrentMenuName);
        });
    }
}
