// Scores part of the scenes: scene 1's ZombitsuScoreManager (after the StatisticsManager it reads), the tabs and buttons of the
// Leaderboard and GameOverLeaderboard pages and their invite-friends buttons, the HUD's next-friend indicator; scene 0's ParseManager prefab link.
using UnityEngine;

public static partial class Scenes
{
    static partial void BuildScores()
    {
        // ZombitsuScoreManager needs the StatisticsManager first.
        if (Object.FindObjectOfType(typeof(StatisticsManager)) == null) new GameObject("StatisticsManager").AddComponent<StatisticsManager>();
        new GameObject("ZombitsuScoreManager").AddComponent<ZombitsuScoreManager>();

        // A page that is missing or lacks the component gives null and its wiring is skipped, so
        // scenes without these pages still build.
        MenuPageScrollLeaderboard leaderboard = PageNamed<MenuPageScrollLeaderboard>("Leaderboard");
        if (leaderboard != null)
        {
            Tabs(leaderboard, "Friend", "Friend", "Global");
            InviteButton(leaderboard._buttonInviteFriendsPrefab);
        }

        MenuPageScrollGameOverLeaderboard gameOverLeaderboard = PageNamed<MenuPageScrollGameOverLeaderboard>("GameOverLeaderboard");
        if (gameOverLeaderboard != null)
        {
            Tabs(gameOverLeaderboard, "Connect", "Friend", "Connect");
            Buttons(gameOverLeaderboard, "ButtonConnectFacebook_Click", "ButtonNext_Click");
            Configure(gameOverLeaderboard._buttonLeaderboard, "ButtonLeaderboard_Click");
            InviteButton(gameOverLeaderboard._buttonInviteFriends);
            // Parenting the label to the loading message makes it hide, show and move along with
            // the message.
            gameOverLeaderboard._loadingMessageLabel.transform.parent = gameOverLeaderboard._loadingMessage.transform;
        }

        MenuPageHUD hud = PageNamed<MenuPageHUD>("HUD");
        if (hud != null) AddWidget(hud.gameObject, "NextFriendsScoreIndicator");
    }

    // The button calls its own ButtonInviteFriends_Click.
    static void InviteButton(ButtonInviteFriends button)
    {
        Configure(button.gameObject.AddComponent<MenuPageButton>(), "ButtonInviteFriends_Click")._callFunctionOnSelf = true;
    }

    static T PageNamed<T>(string name) where T : Component
    {
        // Find matches direct children by name, so each page must sit right under the UI camera.
        Transform page = s_uiCamera.transform.Find(name);
        return page != null ? page.GetComponent<T>() : null;
    }

    // ParseManager's inspector link to the ParseInitializeBehaviour on the same prefab (RequireComponent adds it).
    static void WireParseManager(GameObject prefab)
    {
        ParseManager parseManager = prefab.GetComponent<ParseManager>();
        // Prefabs without a ParseManager are left unchanged.
        if (parseManager != null) parseManager._parseInitializeBehaviour = prefab.GetComponent<Parse.ParseInitializeBehaviour>();
    }
}
