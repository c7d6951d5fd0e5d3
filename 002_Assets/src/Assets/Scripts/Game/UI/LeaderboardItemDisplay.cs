/*
 * Fills one leaderboard row from a Score and lazily loads the player's avatar. Initialize must run
 * first: it stores the parent panel that IsVisible queries, writes rank, score and name, and
 * recolours the row for the local player. LoadAvatar requests the avatar asynchronously at most
 * once, and only while the row is visible unless forced. On success it fades the avatar in over
 * the blank placeholder. OnDestroy frees the texture.
 */
using UnityEngine;

/// <summary>
/// Displays details for a single score in an list of highscores.
/// </summary>
public class LeaderboardItemDisplay : MonoBehaviour, IScrollableMenuElement
{
    public UISprite _background;
    public UILabel _labelRank;
    public UILabel _labelName;
    public UILabel _labelScore;
    public UITexture _textureAvatar;
    public UITexture _textureAvatarBlank;
    public Color _backgroundColorMe = Color.black;
    public Color foregroundColorMe = Color.white;

    public float Height
    {
        get
        {
            return _background.transform.localScale.y;
        }
    }

    public Score Score { get; private set; }

    private UIPanel _parentPanel;

    private void OnDestroy()
    {
        if(_textureAvatar == null)
        {
            return;
        }
        // The avatar texture is destroyed together with the row so it does not outlive it.
        DestroyImmediate(_textureAvatar.mainTexture);
        _textureAvatar.mainTexture = null;
        _parentPanel = null;
        StopShowAvatarTween();
    }

    private ScoreRankType _scoreRankType;
    public void Initialize(UIPanel parentPanel, Score score, ScoreRankType scoreRankType, bool showBackground)
    {
        _parentPanel = parentPanel;
        Score = score;
        _scoreRankType = scoreRankType;

    	ScoreRank rank = Score.GetRank(_scoreRankType);
        // No rank, or a rank of 99 or above, shows "-": rank 42 shows "42", while rank 99 shows
        // "-".
        _labelRank.text = rank != null && rank.Value < 99 ? rank.Value.ToString() : "-";
        // N0 adds group separators with no decimals in the current culture, e.g. 12345 becomes
        // 12,345.
        _labelScore.text = Score.Value.ToString("N0");
        _labelName.text = Score.PlayerName;
        _labelName.TryTruncateWithEllipsis();

        bool isMe = Score.PlayerId == ScoreManager.instance.PlayerId;
        if(isMe)
        {
            _background.color = _backgroundColorMe;
            _labelName.color = foregroundColorMe;
            _labelRank.color = foregroundColorMe;
            _labelScore.color = foregroundColorMe;
        }
        else
        {
            // Only other players' rows take showBackground; the local player's row keeps its
            // background, drawn in the highlight colour.
            _background.enabled = showBackground;
        }
    }

    private AbstractGoTween _tweenShowAvatar;
    private void StartShowAvatarTween()
    {
        StopShowAvatarTween();
        _textureAvatar.alpha = 0f;
        _tweenShowAvatar = _textureAvatar.AlphaTo(.3f, 1f);
        // After the fade, the blank placeholder is disabled so only the loaded avatar remains.
        _tweenShowAvatar.setOnCompleteHandler(tween => { StopShowAvatarTween(); _textureAvatar.alpha = 1f; _textureAvatarBlank.enabled = false; });
    }
    private void StopShowAvatarTween()
    {
        if(_tweenShowAvatar != null)
        {
            _tweenShowAvatar.destroy();
        }
        _tweenShowAvatar = null;
    }

    private bool _hasLoadedAvatar;
    private bool _isLoadingAvatar;
    public void LoadAvatar(bool loadIfInvisible = false)
    {
        // _isLoadingAvatar blocks duplicate requests while one is pending, and _hasLoadedAvatar
        // blocks reloads.
        if (_isLoadingAvatar || _hasLoadedAvatar || (!loadIfInvisible && !IsVisible))
        {
            return;
        }

        _isLoadingAvatar = true;
        // The requested size is the avatar texture's local scale, and the result is handled
        // through ContinueWithInForeground.
        ScoreManager.instance.LoadAvatarAsync(Score.PlayerId, _textureAvatar.transform.localScale.ToVector2()).ContinueWithInForeground(
            t =>
            {
                if(t.IsSuccessful())
                {
                    _hasLoadedAvatar = true;
                    _textureAvatar.mainTexture = t.Result;
                    _textureAvatar.enabled = true;
                    // Visibility is checked again when the result arrives; a row that has scrolled
                    // away gets the texture without the fade.
                    if(loadIfInvisible || this.IsVisible)
                    {
                        StartShowAvatarTween();
                    }
                }
                else
                {
                    _hasLoadedAvatar = false;
                    _textureAvatar.mainTexture = null;
                    _textureAvatar.enabled = false;
                }
            });
    }

    public bool IsVisible
    {
         get { return _parentPanel.IsVisible(_labelName); }
     }

    public void Refresh()
    {

    }
    
    #region IScrollableMenuElement implementation
    Transform IScrollableMenuElement.transform { get { return transform; } }
    GameObject IScrollableMenuElement.gameObject { get { return gameObject; } }
    string IScrollableMenuElement.name { get { return name; } set { name = value; } }
    #endregion
}
