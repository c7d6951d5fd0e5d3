// UI helpers: widget flash and colour effects, the mana and vitality bars, the layout helpers and the GoTween extensions,
// each on widgets set up as the inspector sets them and run by the engine's frames. A hurt flash and a named GoAnimator animation
// are DevToolsATests' (HurtFlasherTriggerTest_; GoAnimatorPlayerTest_, on the HUD the start builds).
using UnityEngine;
using Xunit;

public class UiHelperTests : GameTest
{
    /// <summary>
    /// Creates a fresh object with the component. Without a parent it is left at the scene root
    /// with default scale.
    /// </summary>
    static T Widget<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent;
            // Setting the parent keeps the world transform, which can leave a local scale other
            // than one, so the scale is reset after parenting.
            go.transform.localScale = Vector3.one;
        }
        return go.AddComponent<T>();
    }

    // An object built inactive, so that its fields are set before Awake/OnEnable, as a scene's are.
    static GameObject Inactive(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // The NGUI root with its orthographic camera, one pixel per unit under the camera.
    static Camera UiCamera()
    {
        UIRoot root = Widget<UIRoot>("UI");
        Camera camera = Widget<Camera>("Camera", root.transform);
        camera.orthographic = true;
        camera.orthographicSize = 1f;
        // One frame runs so the root and camera are set up before anything is measured against
        // them.
        Engine.RunFrames(1);
        return camera;
    }

    [Fact]
    public void Effects_AlphaFlasherStartsAndStopsFlashing()
    {
        OnMain(() =>
        {
            UILabel hint = Widget<UILabel>("StartHint");
            AlphaFlasher flasher = hint.gameObject.AddComponent<AlphaFlasher>();
            // Right after the flasher is added, the label's alpha is 0.
            Assert.Equal(0f, hint.alpha);

            flasher.StartFlashing();
            // Timeline: in about one second alpha fades in to near full. It then swings, 0.6 to
            // 0.8 half a second later and within 0.4 to 1 after that, and the effect colour's
            // alpha tracks the label's alpha.
            Engine.RunSeconds(1.05f);
            Assert.True(flasher.IsFlashing);
            Assert.InRange(hint.alpha, 0.95f, 1f);
            Engine.RunSeconds(0.5f);
            Assert.InRange(hint.alpha, 0.6f, 0.8f);
            Engine.RunSeconds(3f);
            Assert.InRange(hint.alpha, 0.4f, 1f);
            Assert.Equal(hint.alpha, hint.effectColor.a);

            // StopFlashing(false) fades out. Half a second in the object is still active, and by
            // 1.1 seconds flashing has ended with alpha 0 and the object deactivated.
            flasher.StopFlashing(false);
            Engine.RunSeconds(0.5f);
            Assert.True(hint.gameObject.activeSelf);
            Engine.RunSeconds(0.6f);
            Assert.False(flasher.IsFlashing);
            Assert.Equal(0f, hint.alpha);
            Assert.False(hint.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Effects_AlphaPingPongAndRotateAnimateOnStart()
    {
        OnMain(() =>
        {
            MeshRenderer glow = Widget<MeshRenderer>("Glow");
            // The renderer gets its own material, so the ping-pong has a colour to set. The test
            // reads it through glow.material.
            glow.sharedMaterial = new Material((Shader)null);
            // Alpha runs from 1 down to 0.4 and back. Worked: at 0.5 s it sits midway, (1 + 0.4) /
            // 2 = 0.7; it is near 0.4 at about 1 s and back near 0.7 at 1.55 s.
            glow.gameObject.AddComponent<AlphaPingPong>()._alphaRange = new Vector2(1f, 0.4f);
            // Built inactive so the duration and amount are set before it wakes; the rotation
            // starts when it is activated.
            GameObject spinner = Inactive("Spinner");
            Rotate rotate = spinner.AddComponent<Rotate>();
            rotate._duration = 1f;
            // 90 degrees about z over one second, then back again: about 45 at 0.5 s, near 90 at
            // 1.05 s and about 45 again at 1.55 s.
            rotate._rotationAmount = new Vector3(0f, 0f, 90f);
            spinner.SetActive(true);

            Engine.RunSeconds(0.5f);
            Assert.InRange(glow.material.color.a, 0.65f, 0.75f);
            Assert.InRange(spinner.transform.localEulerAngles.z, 40f, 50f);
            Engine.RunSeconds(0.55f);
            Assert.InRange(glow.material.color.a, 0.4f, 0.45f);
            Assert.InRange(spinner.transform.localEulerAngles.z, 85f, 90f);
            Engine.RunSeconds(0.5f);
            Assert.InRange(glow.material.color.a, 0.65f, 0.75f);
            Assert.InRange(spinner.transform.localEulerAngles.z, 40f, 50f);

            // Deactivating the spinner stops it: 0.3 seconds later its angle still equals the
            // angle at deactivation.
            spinner.SetActive(false);
            float angle = spinner.transform.localEulerAngles.z;
            Engine.RunSeconds(0.3f);
            Assert.Equal(angle, spinner.transform.localEulerAngles.z);
            Assert.Empty(Engine.Exceptions);
        });
    }

    static ManaBarFill ManaBar()
    {
        GameObject go = new GameObject("ManaBar");
        ManaBarFill bar = go.AddComponent<ManaBarFill>();
        bar._background = Widget<UISprite>("Background", go.transform);
        bar._foreground = Widget<UISprite>("Foreground", go.transform);
        bar._barFillForeground = Widget<UISprite>("BarFill", go.transform);
        // The fill starts at height 200, the full height it is expected to keep when the slider is
        // full.
        bar._barFillForeground.transform.localScale = new Vector3(20f, 200f, 1f);
        bar._barFillSlider = Widget<UISlider>("BarSlider", go.transform);
        bar._barFillSlider.foreground = bar._barFillForeground.transform;
        bar._barFillSlider.direction = UISlider.Direction.Vertical;
        bar._pieFill = Widget<UIFilledSprite>("PieFill", go.transform);
        bar._pieEndRotationAxis = new GameObject("PieEndAxis").transform;
        bar._pieEndRotationAxis.parent = go.transform;
        bar._pieEnd = Widget<UISprite>("PieEnd", bar._pieEndRotationAxis);
        // The pie covers values up to 0.5, and its end marker sits at 180 degrees when empty.
        // Worked from the test: value 0.25 gives fillAmount 0.25 and an end angle of 180 − 360 ×
        // 0.25 = 90. At value 1 the pie stops at 0.5 and the slider shows the rest, full.
        bar._pieFullPercent = 0.5f;
        bar._pieEndRotationEmpty = 180f;
        bar._pieEndHidePercent = 0.05f;
        // The two ranges overlap from 0.4 to 0.6. Below 0.4 only blue applies and above 0.6 only
        // red, and at 0.5 the test expects an even blend, with r and b both 0.5.
        bar._colorRanges = new[] { Range(0f, 0.6f, Color.blue), Range(0.4f, 1f, Color.red) };
        return bar;
    }

    static ManaBarFill.ColorRange Range(float min, float max, Color color)
    {
        ManaBarFill.ColorRange range = new ManaBarFill.ColorRange();
        range._minValue = min;
        range._maxValue = max;
        range._color = color;
        return range;
    }

    [Fact]
    public void ManaBar_UpdateDisplayTweensSliderAndPieFillAndReportsTheChange()
    {
        float reported = -1f;
        System.Action<float> onChange = value => reported = value;
        // The change event is static, so the handler is removed in finally and does not outlive
        // this test.
        ManaBarFill.OnManaBarFillDisplayChange += onChange;
        try
        {
            OnMain(() =>
            {
                ManaBarFill bar = ManaBar();
                // A tween over 0.5 s. After 0.1 s the display is between 0 and 0.25 and the event
                // has reported that same value; after 0.6 s it reports 0.25. At 0.25 only the pie
                // moves: the slider stays at 0 and the colour is blue.
                bar.UpdateDisplay(0.25f, 0.5f);
                Engine.RunSeconds(0.1f);
                Assert.InRange(bar.ValueDisplay, 0.01f, 0.24f);
                Assert.Equal(bar.ValueDisplay, reported);
                Engine.RunSeconds(0.5f);
                Assert.Equal(0.25f, reported);
                Assert.Equal(0.25f, bar._pieFill.fillAmount, 4);
                Assert.Equal(0f, bar._barFillSlider.sliderValue);
                Assert.Equal(Color.blue, bar._pieFill.color);
                Assert.Equal(90f, bar._pieEndRotationAxis.eulerAngles.z, 3);
                Assert.True(bar._pieEnd.gameObject.activeSelf);

                // Zero duration applies at once, with no frames run. The event reports 1, the
                // slider is full with the fill at its 200 height, the pie stops at 0.5, and the
                // colour is red, since 1 lies only in the red range.
                bar.UpdateDisplay(1f, 0f);
                Assert.Equal(1f, reported);
                Assert.Equal(1f, bar._barFillSlider.sliderValue, 4);
                Assert.Equal(200f, bar._barFillForeground.transform.localScale.y, 3);
                Assert.Equal(0.5f, bar._pieFill.fillAmount);
                Assert.Equal(Color.red, bar._barFillForeground.color);
                Assert.Empty(Engine.Exceptions);
            });
        }
        finally { ManaBarFill.OnManaBarFillDisplayChange -= onChange; }
    }

    static VitalityBar Vitality()
    {
        GameObject go = new GameObject("VitalityBar");
        VitalityBar bar = go.AddComponent<VitalityBar>();
        bar._healthBar = Widget<UISlider>("Health", go.transform);
        bar._healthBar.foreground = Widget<UIFilledSprite>("HealthFill", go.transform).transform;
        bar._healthBarHurt = Widget<UISlider>("HealthHurt", go.transform);
        bar._healthBarHurtForground = Widget<UISprite>("HealthHurtFill", bar._healthBarHurt.transform);
        bar._healthBarHurt.foreground = bar._healthBarHurtForground.transform;
        bar._manaPie = Widget<UIFilledSprite>("ManaPie", go.transform);
        bar._manaPieEndRotationAxis = new GameObject("ManaPieEndAxis").transform;
        bar._manaPieEnd = Widget<UISprite>("ManaPieEnd", bar._manaPieEndRotationAxis);
        // Worked: mana 0.5 gives a pie fill of 0.5 × 0.75 = 0.375 and an end angle of 270 − 360 ×
        // 0.375 = 135, as the vitality test expects.
        bar._manaPieFullPercent = 0.75f;
        bar._manaPieEndRotationEmpty = 270f;
        bar._manaPieEndHidePercent = 0.05f;
        return bar;
    }

    [Fact]
    public void VitalityBar_ShowsHealthAndManaChanges()
    {
        OnMain(() =>
        {
            VitalityBar bar = Vitality();
            // Zero duration sets the health slider at once.
            bar.UpdateDisplayHealth(1f, 0f);
            Assert.Equal(1f, bar._healthBar.sliderValue);

            // A hurt update shows the hurt bar at the previous health, 1, while the main bar moves
            // to 0.4 within about a second and the health fill's fillAmount follows it. The hurt
            // fill is mid-fade at 1.05 s, and by 2.05 s its alpha is 0 and the bar is hidden.
            bar.UpdateDisplayHealth(0.4f, 2f, 0f, true);
            Assert.True(bar._healthBarHurt.gameObject.activeSelf);
            Assert.Equal(1f, bar._healthBarHurt.sliderValue);
            Engine.RunSeconds(1.05f);
            Assert.Equal(0.4f, bar._healthBar.sliderValue, 3);
            Assert.Equal(0.4f, bar._healthBar.foreground.GetComponent<UISprite>().fillAmount, 3);
            Assert.InRange(bar._healthBarHurtForground.alpha, 0.01f, 0.99f);
            Engine.RunSeconds(1f);
            Assert.Equal(0f, bar._healthBarHurtForground.alpha);
            Assert.False(bar._healthBarHurt.gameObject.activeSelf);

            // Going back up to 0.9 over 0.5 s, the value is reached by 0.55 s.
            bar.UpdateDisplayHealth(0.9f, 0.5f, 0f, true, true);
            Engine.RunSeconds(0.55f);
            Assert.Equal(0.9f, bar._healthBar.sliderValue, 3);

            // Mana tweens over 0.5 s: about 0.25 at the halfway point and exactly 0.5 at the end.
            // Zero mana with zero duration then empties the pie at once and hides its end marker.
            bar.UpdateDisplayMana(0.5f, 0.5f, 0f, false, true);
            Engine.RunSeconds(0.25f);
            Assert.InRange(bar.ManaDisplayPercent, 0.2f, 0.3f);
            Engine.RunSeconds(0.3f);
            Assert.Equal(0.5f, bar.ManaDisplayPercent);
            Assert.Equal(0.375f, bar._manaPie.fillAmount, 4);
            Assert.Equal(135f, bar._manaPieEndRotationAxis.eulerAngles.z, 3);
            Assert.True(bar._manaPieEnd.gameObject.activeSelf);
            bar.UpdateDisplayMana(0f, 0f);
            Assert.Equal(0f, bar._manaPie.fillAmount);
            Assert.False(bar._manaPieEnd.gameObject.activeSelf);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Layout_AlignStretchAndLocalizeAndScale()
    {
        OnMain(() =>
        {
            Camera camera = UiCamera();
            GameObject anchor = Inactive("AnchorTopRight");
            anchor.transform.parent = camera.transform;
            UIAlign align = anchor.AddComponent<UIAlign>();
            align._side = UIAlign.Side.TopRight;
            align._relativeOffset = new Vector2(-0.1f, -0.1f);
            anchor.SetActive(true);
            // Align is called directly after activation. Worked: TopRight with an offset of −0.1
            // of the screen on each axis, on a 1280×720 screen, gives 1280 × 0.9 = 1152 and 720 ×
            // 0.9 = 648.
            align.Align();
            Vector3 screen = camera.WorldToScreenPoint(anchor.transform.position);
            Assert.Equal(1152f, screen.x, 2);
            Assert.Equal(648f, screen.y, 2);

            UISprite background = Widget<UISprite>("Background", camera.transform);
            background.gameObject.AddComponent<UIStretchEvlanix>().style = UIStretchEvlanix.Style.Both;
            // Stretching both ways sets the local scale to the full 1280×720 screen under this
            // root.
            background.GetComponent<UIStretchEvlanix>().Stretch();
            Assert.Equal(new Vector3(1280f, 720f, 1f), background.transform.localScale);

            GameObject manager = new GameObject("LocalizationManager");
            manager.AddComponent<Localization>().languages = new[] { Resources.Load<TextAsset>("English") };
            manager.AddComponent<LocalizationManager>();
            UILabel title = Widget<UILabel>("Title", camera.transform);
            title.font = Widget<UIFont>("Font");
            title.transform.localScale = new Vector3(40f, 40f, 1f);
            UILocalizeAndScale localize = title.gameObject.AddComponent<UILocalizeAndScale>();
            localize._key = "LABEL_SCALED_TO_FIT_SAMPLE";
            // One frame lets the localizer run. The key's text replaces the label and the scale
            // shrinks from 40 to 30 on both axes, with z kept. The later Localize call switches
            // the text at once, without frames.
            Engine.RunFrames(1);
            Assert.Equal("Slice your way through the horde", title.text);
            Assert.Equal(new Vector3(30f, 30f, 1f), title.transform.localScale);
            localize.Localize("TUTORIAL_TURN");
            Assert.Equal("Tilt left and right to turn", title.text);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void GoTweenExtensions_TweenWhatTheirNamesSay()
    {
        OnMain(() =>
        {
            UISprite sprite = Widget<UISprite>("Sprite");
            Transform t = sprite.transform;
            // Three 0.5 s tweens run together. At 0.25 s the position is halfway, (5, 10, 0). The
            // sound attached with PlaySoundOnComplete plays only after the scale tween ends.
            sprite.ColorTo(0.5f, new Color(0f, 1f, 0f, 1f));
            t.LocalPositionTo(0.5f, new Vector3(10f, 20f, 0f));
            t.LocalScaleTo(0.5f, new Vector3(2f, 2f, 1f)).PlaySoundOnComplete("Whoosh");
            Engine.RunSeconds(0.25f);
            Assert.Equal(new Vector3(5f, 10f, 0f), t.localPosition);
            Assert.DoesNotContain("Whoosh", AudioController.Instance.PlayedAudioIDs);
            Engine.RunSeconds(0.3f);
            Assert.Equal(new Vector3(10f, 20f, 0f), t.localPosition);
            Assert.Equal(new Vector3(2f, 2f, 1f), t.localScale);
            Assert.Equal(new Color(0f, 1f, 0f, 1f), sprite.color);
            Assert.Contains("Whoosh", AudioController.Instance.PlayedAudioIDs);

            // AlphaTo reaches 0.2 within its 0.5 s.
            sprite.AlphaTo(0.5f, 0.2f);
            Engine.RunSeconds(0.55f);
            Assert.Equal(0.2f, sprite.alpha, 4);

            // The punch scales around the current 2×2 and returns exactly to it when it ends.
            t.PunchLocalScale(0.5f, 1.5f);
            Engine.RunSeconds(0.1f);
            Assert.NotEqual(new Vector3(2f, 2f, 1f), t.localScale);
            Engine.RunSeconds(0.45f);
            Assert.Equal(new Vector3(2f, 2f, 1f), t.localScale);

            t.LocalPositionTo(1f, Vector3.zero);
            Engine.RunSeconds(0.1f);
            // DestroyAllTweens stops the running position tween where it is, and the position no
            // longer changes.
            sprite.gameObject.DestroyAllTweens();
            Vector3 stopped = t.localPosition;
            Engine.RunSeconds(0.2f);
            Assert.Equal(stopped, t.localPosition);
            Assert.Empty(Engine.Exceptions);
        });
    }

    // ---- rules and branches the jobs rest on ----

    [Fact]
    public void Flashers_RestartWhileFadingOutStopAtOnceAndQueueFlashOutAfterFlashIn()
    {
        OnMain(() =>
        {
            UILabel full = Widget<UILabel>("FullMana");
            AlphaFlasher flasher = full.gameObject.AddComponent<AlphaFlasher>();
            flasher.StartFlashing();
            Engine.RunSeconds(2f);
            // Starting again half a second into StopFlashing(false) keeps the object active and
            // flashing instead of letting the fade-out finish.
            flasher.StopFlashing(false);
            Engine.RunSeconds(0.5f);
            flasher.StartFlashing();
            Engine.RunSeconds(2f);
            Assert.True(flasher.IsFlashing);
            Assert.True(full.gameObject.activeSelf);
            Assert.InRange(full.alpha, 0.4f, 1f);
            // StopFlashing(true) ends at once, with no frames run: alpha 0 and the object
            // inactive.
            flasher.StopFlashing(true);
            Assert.Equal(0f, full.alpha);
            Assert.False(full.gameObject.activeSelf);

            UISprite darkness = Widget<UISprite>("WarpZoneDarkness");
            HurtFlasher hurt = darkness.gameObject.AddComponent<HurtFlasher>();
            // FlashOut called right after FlashIn waits for the flash-in. At 1.05 s it is still
            // flashing with alpha near full, and by 3.15 s it is done with alpha 0.
            hurt.FlashIn(Color.black);
            hurt.FlashOut(Color.black);
            Engine.RunSeconds(1.05f);
            Assert.True(hurt.IsFlashing);
            Assert.InRange(darkness.alpha, 0.8f, 1f);
            Engine.RunSeconds(2.1f);
            Assert.False(hurt.IsFlashing);
            Assert.Equal(0f, darkness.alpha);

            UILabel warning = Widget<UILabel>("Warning");
            ColorFlasher colors = warning.gameObject.AddComponent<ColorFlasher>();
            // One second in, the label's red channel is near 0. After StopFlashing(false) and
            // another second, flashing has stopped and the colour is back to white.
            colors.StartFlashing();
            Engine.RunSeconds(1.05f);
            Assert.InRange(warning.color.r, 0f, 0.1f);
            colors.StopFlashing(false);
            Engine.RunSeconds(1.05f);
            Assert.False(colors.IsFlashing);
            Assert.Equal(Color.white, warning.color);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void VitalityBar_SecondHitWhileTheHurtBarFadesKeepsItShownUntilItsOwnFadeEnds()
    {
        OnMain(() =>
        {
            VitalityBar bar = Vitality();
            bar.UpdateDisplayHealth(1f, 0f);
            // Worked timeline: the first hit lands at 0 s and the second at 1 s. The hurt bar
            // keeps showing 0.6, the health before the second hit. It is still shown at 2.5 s and
            // hidden by 3.1 s, in line with a 2 s fade counted from the second hit (1 + 2 = 3),
            // while the main bar settles at 0.3.
            bar.UpdateDisplayHealth(0.6f, 2f, 0f, true);
            Engine.RunSeconds(1f);
            bar.UpdateDisplayHealth(0.3f, 2f, 0f, true);
            Assert.Equal(0.6f, bar._healthBarHurt.sliderValue, 3);
            Engine.RunSeconds(1.5f);
            Assert.True(bar._healthBarHurt.gameObject.activeSelf);
            Assert.Equal(0.3f, bar._healthBar.sliderValue, 3);
            Engine.RunSeconds(0.6f);
            Assert.False(bar._healthBarHurt.gameObject.activeSelf);
            Assert.Equal(0.3f, bar._healthBar.sliderValue, 3);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void ManaBar_QuickTweenFirstThenTheRestAndColourBlendsWhereRangesOverlap()
    {
        OnMain(() =>
        {
            ManaBarFill bar = ManaBar();
            // Worked: the display reaches about 0.8 within 0.21 s, is about 0.9 at 0.61 s and
            // reaches 1 by 1.06 s. The last 0.2 of the range takes far longer than the first 0.8.
            bar.UpdateDisplay(1f, 1f, 0f, false, true, 0.8f);
            Engine.RunSeconds(0.21f);
            Assert.InRange(bar.ValueDisplay, 0.79f, 0.82f);
            Engine.RunSeconds(0.4f);
            Assert.InRange(bar.ValueDisplay, 0.88f, 0.92f);
            Engine.RunSeconds(0.45f);
            Assert.Equal(1f, bar.ValueDisplay);

            // 0.5 lies inside both colour ranges, so the pie colour blends blue and red evenly.
            bar.UpdateDisplay(0.5f, 0f);
            Assert.Equal(0.5f, bar._pieFill.color.r, 4);
            Assert.Equal(0.5f, bar._pieFill.color.b, 4);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Layout_DependantAlignsBesideItsParentAndStretchUsesTheRootsVirtualHeight()
    {
        OnMain(() =>
        {
            Camera camera = UiCamera();
            // With automatic off and a manual height of 1080, 1080 virtual units span the
            // 720-pixel screen height, so one unit is 720/1080 of a pixel.
            camera.transform.parent.GetComponent<UIRoot>().automatic = false;
            camera.transform.parent.GetComponent<UIRoot>().manualHeight = 1080;
            Engine.RunFrames(1);

            UIAlign parent = Widget<UISprite>("Panel", camera.transform).gameObject.AddComponent<UIAlign>();
            parent.transform.localScale = new Vector3(120f, 60f, 1f);
            parent._side = UIAlign.Side.TopRight;
            GameObject childGo = Inactive("Badge");
            childGo.transform.parent = camera.transform;
            UIAlign child = childGo.AddComponent<UIAlign>();
            child._parent = parent;
            child._side = UIAlign.Side.Left;
            childGo.SetActive(true);
            // Only the parent's Align is called, and the child, linked through _parent, ends up
            // beside it. Worked: the parent sits at the corner, 1280, 720. The child on its Left
            // side sits 60 units, half the parent's 120 width, to the left: 1280 − 60 × 720 / 1080
            // = 1240, at the same height.
            parent.Align();
            Assert.Equal(new Vector3(1280f, 720f, 0f), camera.WorldToScreenPoint(parent.transform.position));
            Vector3 badge = camera.WorldToScreenPoint(child.transform.position);
            Assert.Equal(1280f - 60f * 720f / 1080f, badge.x, 2);
            Assert.Equal(720f, badge.y, 2);

            UISprite background = Widget<UISprite>("Background", camera.transform);
            background.transform.localScale = new Vector3(100f, 50f, 1f);
            UIStretchEvlanix stretch = background.gameObject.AddComponent<UIStretchEvlanix>();
            stretch.style = UIStretchEvlanix.Style.VerticalRelative;
            // VerticalRelative takes the root's 1080 virtual height and keeps the sprite's 100:50
            // aspect, so the height goes from 50 to 1080 and the width from 100 to 2160.
            stretch.Stretch();
            Assert.Equal(new Vector3(2160f, 1080f, 1f), background.transform.localScale);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void Localize_KeyComesFromTheLabelTextAndRelocalizesOnEnable()
    {
        OnMain(() =>
        {
            GameObject manager = new GameObject("LocalizationManager");
            manager.AddComponent<Localization>().languages = new[] { Resources.Load<TextAsset>("English") };
            manager.AddComponent<LocalizationManager>();
            UILabel title = Widget<UILabel>("Title");
            title.font = Widget<UIFont>("Font");
            title.text = "TUTORIAL_TURN";
            // No _key is set, so the key is taken from the label's text, and the scale stays at
            // one.
            UILocalizeAndScale localize = title.gameObject.AddComponent<UILocalizeAndScale>();
            Engine.RunFrames(1);
            Assert.Equal("Tilt left and right to turn", title.text);
            Assert.Equal(Vector3.one, title.transform.localScale);

            title.gameObject.SetActive(false);
            // The key changes while the object is inactive, and enabling it again relocalizes at
            // once, without running a frame.
            localize._key = "TUTORIAL_MANA";
            title.gameObject.SetActive(true);
            Assert.Equal("Kill zombies to fill your mana", title.text);
            Assert.Empty(Engine.Exceptions);
        });
    }

    [Fact]
    public void GoTweenExtensions_CentredPunchRestoresPivotAndPosition()
    {
        OnMain(() =>
        {
            UISprite icon = Widget<UISprite>("Icon");
            icon.pivot = UIWidget.Pivot.TopLeft;
            icon.transform.localPosition = new Vector3(10f, 10f, 0f);
            icon.transform.localScale = new Vector3(100f, 50f, 1f);
            // Worked: a 100×50 TopLeft widget at (10, 10) switches to a Center pivot and shifts by
            // half its size to stay in place: (10 + 50, 10 − 25) = (60, −15). When the 0.4 s punch
            // ends, pivot, position and scale are back to their starting values.
            icon.PunchWidgetLocalScaleCentered(0.4f, 1.2f);
            Engine.RunSeconds(0.1f);
            Assert.Equal(UIWidget.Pivot.Center, icon.pivot);
            Assert.Equal(new Vector3(60f, -15f, 0f), icon.transform.localPosition);
            Assert.NotEqual(new Vector3(100f, 50f, 1f), icon.transform.localScale);
            Engine.RunSeconds(0.35f);
            Assert.Equal(UIWidget.Pivot.TopLeft, icon.pivot);
            Assert.Equal(new Vector3(10f, 10f, 0f), icon.transform.localPosition);
            Assert.Equal(new Vector3(100f, 50f, 1f), icon.transform.localScale);
            Assert.Empty(Engine.Exceptions);
        });
    }
}
