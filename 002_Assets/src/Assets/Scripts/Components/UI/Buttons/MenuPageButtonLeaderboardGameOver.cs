/*
 * Switches the leaderboard button between two looks: a single flag picks the background color and
 * which icon is visible, and exactly one of the two icons is enabled at a time.
 */
using UnityEngine;

public class MenuPageButtonLeaderboardGameOver : MenuPageButtonColored
{
    public UISprite _background;

    public Color _backgroundColorLeaderboard;
    public Color _backgroundColorFacebook;

    public UISprite _iconLeaderboard;
    public UISprite _iconFacebook;

    public void SetDisplayMode(bool isFacebookMode)
    {
        _background.color = isFacebookMode ? _backgroundColorFacebook : _backgroundColorLeaderboard;
        _iconFacebook.enabled = isFacebookMode;
        _iconLeaderboard.enabled = !isFacebookMode;
    }
}
