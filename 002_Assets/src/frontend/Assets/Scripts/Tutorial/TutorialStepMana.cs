#region using

using UnityEngine;

#endregion

/// <summary>
/// Tutorial step mana.
/// </summary>
public class TutorialStepMana : TutorialStep
{
    #region Exposed to inspector

    /// <summary>
    /// Sequential tween info title.
    /// </summary>
    public UILabel _title2;

    /// <summary>
    /// The mana-pie fill.
    /// </summary>
    public UISprite _manaPieFill;

    /// <summary>
    /// The mana.
    /// </summary>
    public Transform _manaPie;

    //--------------------------------------

    /// <summary>
    /// Duration of the title show.
    /// </summary>
    public float _titleShowDuration = 3f;

    /// <summary>
    /// Duration of the mana fill.
    /// </summary>
    public float _manaFillDuration = 2f;

    /// <summary>
    /// Duration of the mana move.
    /// </summary>
    public float _manaMoveDuration = 1f;

    /// <summary>
    /// The mana scale default.
    /// </summary>
    public float _manaScaleDefault = 0.5f;

    //--------------------------------------

    /// <summary>
    /// Ease type used when mana is being filled.
    /// </summary>
    public GoEaseType _easeTypeManaFill = GoEaseType.ExpoOut;

    /// <summary>
    /// Ease type used when mana is being moved.
    /// </summary>
    public GoEaseType _easeTypeManaMove = GoEaseType.SineIn;

    /// <summary>
    /// Ease type used when mana is being scaled.
    /// </summary>
    public GoEaseType _easeTypeManaScale = GoEaseType.ExpoOut;

    #endregion

    #region Properties

    /// <summary>
    /// Position in spline segment curve.
    /// </summary>
    /// <value>The position of the mana.</value>
    public float ManaPosition { get; set; }

    /// <summary>
    /// Scale of mana.
    /// </summary>
    /// <value>The scale of the mana.</value>
    public float ManaScale
    {
        get { return _manaPie.transform.localScale.x; }
        set { _manaPie.transform.localScale = Vector3.one*value; }
    }

    #endregion

    #region TutorialStep implementation

    /// <summary>
    /// Gets the type of the tutorial.
    /// </summary>
    /// <value>The type of the tutorial.</value>
    public override TutorialController.TutorialType TutorialType
    {
        get { return TutorialController.TutorialType.Mana; }
    }

    protected override void Reset()
    {
        base.Reset();

        // Stop tween
        StopTween();

        // Hide stuff
        ScaleBackgroundWidthUpToFitText(_title2);
        _manaPie.transform.localScale = Vector3.one*_manaScaleDefault;
        _manaPieFill.fillAmount = 0f;
        ManaPosition = 0f;
    }

    public override void Show(float durationFadeIn, float durationFadeOut, float durationHighlight, Color colorHighlight)
    {
        base.Show(durationFadeIn, durationFadeOut, durationHighlight, colorHighlight);

        _title2.enabled = false;
    }

    /// <summary>
    /// Okay, this is tricky one because widget may be lagging behind transform window with SmoothFollow.cs.
    /// Callback/event to look for is CameraFollow.OnCameraMoved event.
    /// Best moment to do this logic would be in FixedUpdate(), but NGUI update logic will occur every LateUpdate().
    /// </summary>
    protected override void OnShowComplete()
    {
        base.OnShowComplete();

        _title2.enabled = true;
        _title2.alpha = 0f;

        var menuPageHUD = MenuPageManager.GetMenuPageInstance<MenuPageHUD>();

        // 'From' transform that represents mana location
        _emitFrom = _manaPie;

        // 'To' transform that represents mana destination
        _emitTo = menuPageHUD._manaParticleDestination;

        // Subscribe to follow-camera
        CameraFollow.OnCameraMoved += UpdateStuff;

        // Tween chain
        var tweenChainConfig = new GoTweenCollectionConfig();
        tweenChainConfig.onComplete(tween =>
                                        {
                                            StopTween();
                                        });

        var tweenChain = new GoTweenChain(tweenChainConfig);
        tweenChain.autoRemoveOnComplete = true;

        // Mana fill tween
        {
            tweenChain.append(new GoTween(_manaPieFill, _manaFillDuration, new GoTweenConfig()
                                                                       .floatProp("fillAmount", 1f) //
                                                                       .setEaseType(_easeTypeManaFill), null));
        }
        {
            var duration = _titleShowDuration - _manaFillDuration;
            tweenChain.appendDelay(duration);
        }

        // Mana title2 show-hide
        {
            tweenChain.append(_title2.AlphaTo(0.3f, 1f));
        }
        {
            var duration = _titleShowDuration - _manaMoveDuration;
            tweenChain.appendDelay(duration);
        }

        // Move mana
        {
            tweenChain.append(new GoTween(this, _manaMoveDuration, new GoTweenConfig()
                                                                       .floatProp("ManaPosition", 1f) //
                                                                       .setEaseType(_easeTypeManaMove), null));
        }

        // Scale mana
        tweenChain.append(new GoTween(this, _manaMoveDuration, new GoTweenConfig()
                                                                   .floatProp("ManaScale", 2f) //
                                                                   .setEaseType(_easeTypeManaScale)
                                                                   .onStart(tween =>
                                                                                {
                                                                                    Go.killAllTweensWithTarget(_title2);
                                                                                    CompleteStep(IterationCurrent);
                                                                                }), null));

        _tween = tweenChain;
        _tween.play();
    }

    /// <summary>
    /// Unwires the event handlers.
    /// </summary>
    protected override void UnwireEventHandlers()
    {
        base.UnwireEventHandlers();
        CameraFollow.OnCameraMoved -= UpdateStuff;
    }

    #endregion

    //--------------------------------------

    #region Member variables

    /// <summary>
    /// A GoTweeen wrapper around Tween class.
    /// We are cheating on what GoKit supposed to be... GoTweenCollection shouldn't be used like this.
    /// </summary>
    private AbstractGoTween _tween;

    /// <summary>
    /// Emit from here.
    /// </summary>
    private Transform _emitFrom;

    /// <summary>
    /// Emit to here.
    /// </summary>
    private Transform _emitTo;

    /// <summary>
    /// The last camera rotation.
    /// </summary>
    private Quaternion _lastCameraRotation;

    /// <summary>
    /// The mana move position offset.
    /// </summary>
    private Vector3 _manaMovePositionOffset;

    /// <summary>
    /// The spline that will be used to fly the golden coneshape from mana box to hud.
    /// </summary>
    private GoSpline _spline;

    #endregion

    //--------------------------------------

    /// <summary>
    /// Stops the tween.
    /// </summary>
    private void StopTween()
    {
        if (_tween != null)
        {
            _tween.destroy();
        }
        _tween = null;
    }

    #region Unity lifecycle

    private void LateUpdate()
    {
        if (!IsVisible || IsFadingIn)
        {
            return;
        }

        UpdateStuff();
    }

    #endregion

    private void UpdateStuff()
    {
        // If referenced is null, this is just laziness
        if (_spline == null || (CameraFollow.instance != null && CameraFollow.instance.transform.rotation != _lastCameraRotation))
        {
            RecalculateSpline();
        }

        if (CameraFollow.instance != null)
        {
            // Update last-rotation if available
            _lastCameraRotation = CameraFollow.instance.transform.rotation;
        }

        _manaPie.transform.position = _spline.getPointOnPath(ManaPosition);
    }

    //--------------------------------------

    /// <summary>
    /// Recalculates the spline.
    /// </summary>
    private void RecalculateSpline()
    {
        _spline = GenerateSpline(_emitFrom.position, _emitTo.position);
        _manaMovePositionOffset = _emitFrom.position;
    }

    //--------------------------------------

    /// <summary>
    /// Generates the mana spline.
    /// </summary>
    /// <returns>The spline.</returns>
    /// <param name="startPosition">Start position.</param>
    /// <param name="endPosition">End position.</param>
    private GoSpline GenerateSpline(Vector3 startPosition, Vector3 endPosition)
    {
        var middlePosition = new Vector3(endPosition.x, startPosition.y, startPosition.z);
        var spline = new GoSpline(new[]
                                  {
                                      startPosition, middlePosition, endPosition
                                  }, false);
        spline.buildPath();

        return spline;
    }

    private void OnDrawGizmos()
    {
        var spline = GenerateSpline(_emitFrom.position, _emitTo.position);
        spline.drawGizmos(100f);
    }

    //--------------------------------------
}
