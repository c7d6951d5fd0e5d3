/*
 * HUD badge that shows the next friend's score to beat, with that friend's avatar and value. While
 * enabled, it reads the friends leaderboard from the cache and re-evaluates on cache updates and
 * on points score changes. UpdateScoreToBeat picks the lowest qualifying friend score. A change
 * calls ShowScoreToBeat, which loads the avatar asynchronously and then runs a chain: slash fill,
 * shrink, swap contents, grow. Loaded textures are destroyed when replaced or hidden, tracked by
 * _hasLoadedAvatar; the blank texture taken in Awake is never destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class NextFriendsScoreIndicator : MonoBehaviour
{
    public UITexture _avatar;
    public UISprite _slash;
    public UILabel _label;

    private bool _hasLoadedAvatar;
    /// <summary>
    /// Texture assigned in the scene, used when an avatar fails to load.
    /// </summary>
    private Texture _blankAvatar;
    /// <summary>
    /// Entry currently shown, used to skip re-animating the same entry.
    /// </summary>
    private Score _scoreToBeat;
    private List<Score> _scoresToBeat;

    private void Awake()
    {
        _blankAvatar = _avatar.mainTexture;
        HideScoreToBeat(immediate: true);
    }

    private void OnEnable()
    {
        FriendsLeaderboardCache.OnCacheUpdated += FriendsLeaderboardCache_OnCacheUpdated;
        ScoreManager.OnScoreUpdated += ScoreManager_OnScoreUpdated;

        if (SingletonMonoBehaviour<ZombitsuScoreManager>.instance.FriendsLeaderboardCache.HasCachedLeaderboard)
        {
            _scoresToBeat = SingletonMonoBehaviour<ZombitsuScoreManager>.instance.FriendsLeaderboardCache.GetLeaderboard();
        }

        UpdateScoreToBeat(SingletonMonoBehaviour<ScoreManager>.instance.GetScore(ScoreType.Points));
    }

    private void OnDisable()
    {
        FriendsLeaderboardCache.OnCacheUpdated -= FriendsLeaderboardCache_OnCacheUpdated;
        ScoreManager.OnScoreUpdated -= ScoreManager_OnScoreUpdated;

        HideScoreToBeat(immediate: true);
    }

    private void FriendsLeaderboardCache_OnCacheUpdated()
    {
        _scoresToBeat = SingletonMonoBehaviour<ZombitsuScoreManager>.instance.FriendsLeaderboardCache.GetLeaderboard();
        UpdateScoreToBeat(SingletonMonoBehaviour<ScoreManager>.instance.GetScore(ScoreType.Points));
    }

    private void ScoreManager_OnScoreUpdated(CurrentScore currentScore)
    {
        if (currentScore.ScoreType == ScoreType.Points)
        {
            UpdateScoreToBeat(currentScore);
        }
    }

    private void HideScoreToBeat(bool immediate)
    {
        _scoreToBeat = null;

        if (immediate)
        {
            _slash.fillAmount = 0.0f;
            _slash.enabled = false;
            // Zero scale hides the badge at once.
            transform.localScale = Vector3.zero;

            if (_hasLoadedAvatar)
            {
                // Only loaded avatars are destroyed; the blank texture is kept.
                DestroyImmediate(_avatar.mainTexture);
            }
        }
        else
        {
            transform.LocalScaleTo(0.3f, Vector3.zero, false, true, GoEaseType.BackIn)
                .setOnCompleteHandler(delegate
                {
                    _slash.fillAmount = 0.0f;
                    _slash.enabled = false;

                    if (_hasLoadedAvatar)
                        DestroyImmediate(_avatar.mainTexture);
                });
        }
    }

    private void UpdateScoreToBeat(CurrentScore currentScore)
    {
        if (_scoresToBeat == null || _scoresToBeat.Count == 0)
        {
            return;
        }

        // Lowest two friend scores above both the high score and the current score, excluding the
        // player's own entry. Example: high score 1000, current 800, friends 900, 1200, 1500 and
        // 2000 select 1200 and 1500.
        var sortedOrderedTopFriendsUnderCurrentScore = _scoresToBeat
            .Where(s => s.PlayerId != currentScore.PlayerId && s.Value > currentScore.HighScore && s.Value >= currentScore.Value)
            .OrderBy(s => s.Value)
            .Take(2)
            .ToArray();

        if (sortedOrderedTopFriendsUnderCurrentScore.Length == 2)
        {
            // Requests the avatar of the next score in line; the result is not used here.
            SingletonMonoBehaviour<ScoreManager>.instance.LoadAvatar(sortedOrderedTopFriendsUnderCurrentScore[1].PlayerId, _avatar.transform.localScale.ToVector2(false));
        }

        if (sortedOrderedTopFriendsUnderCurrentScore.Length == 0)
        {
            // Nothing left to beat, so the badge shrinks away.
            HideScoreToBeat(immediate: false);
        }
        else if (sortedOrderedTopFriendsUnderCurrentScore[0] != _scoreToBeat)
        {
            ShowScoreToBeat(sortedOrderedTopFriendsUnderCurrentScore[0]);
        }
    }

    private void ShowScoreToBeat(Score score)
    {
        // Set before the load finishes, so updates during loading do not start another animation
        // for the same entry.
        _scoreToBeat = score;
        SingletonMonoBehaviour<ScoreManager>.instance.LoadAvatarAsync(score.PlayerId, _avatar.transform.localScale.ToVector2(false)).ContinueWithInForeground(delegate(Task<Texture2D> t)
        {
            // Falls back to the blank texture when the load fails.
            var avatar = t.IsSuccessful() ? t.Result : _blankAvatar;
            _scoreToBeat = score;

            var tweenChain = new GoTweenChain();

            _slash.fillAmount = 0.0f;
            _slash.enabled = true;
            tweenChain.append(_slash.FillAmountTo(0.3f, 1.0f, false, false, GoEaseType.ExpoOut));

            var tweenHide = transform.LocalScaleTo(0.3f, Vector3.zero, false, false, GoEaseType.BackIn);
            // Contents are swapped while the badge is scaled to zero, so the change is not seen.
            tweenHide.setOnCompleteHandler(delegate
            {
                if (_hasLoadedAvatar)
                    DestroyImmediate(_avatar.mainTexture);

                _avatar.mainTexture = avatar;

                _label.text = score.Value.ToString("N0");

                _slash.fillAmount = 0.0f;
                _slash.enabled = false;

                // Records whether the new texture must be destroyed when it is replaced.
                _hasLoadedAvatar = avatar != _blankAvatar;
            });

            tweenChain.append(tweenHide);
            tweenChain.append(transform.LocalScaleTo(0.3f, Vector3.one, false, false, GoEaseType.BackOut));

            tweenChain.play();
        });
    }
}
