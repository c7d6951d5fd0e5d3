/*
 * Inspector-driven test components for game systems: JSON and expression parsing under a chosen
 * culture, music, notifications, pooling, scoring, tweens, raycasts, tutorials and UI pivots. Most
 * classes watch a public bool that is ticked in the Inspector, clear it on the next Update or
 * FixedUpdate so the action runs once, then call the game system and log what comes back. Classes
 * marked ExecuteInEditMode also react in the editor outside play mode. A few run without a flag,
 * from Start or every LateUpdate. The classes share no state; many read
 * SingletonMonoBehaviour<T>.instance, so those singletons must exist in the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Sets the thread culture, then parses a JSON number and evaluates an NCalc expression, so the
/// logs show whether those results change with the culture.
/// </summary>
public class MiniJsonTests : MonoBehaviour
{
    public bool _check;
    public string _locale = "en-US";
    public string _number = "1.99";
    public string _expression = "1.99 - 0.99";
    public string _unicode = string.Empty;

    void Update()
    {
        if (!_check)
        {
            return;
        }

        // The flag is cleared before any parsing, so an exception thrown below does not make the
        // check repeat every frame.
        _check = false;
        // Set first so the JSON parse and the NCalc evaluation both run under the chosen culture.
        SetCurrentThreadLocale(_locale);

        // _number is inserted without quotes, so it must form a JSON number token; the default
        // "1.99" gives { "Key" : 1.99 }.
        string json = "{ \"Key\" : " + _number + " }";
        Hashtable table = MiniJsonExtensions.hashtableFromJson(json);
        Log.Debug(this, "Hashtable count: {0}", new object[] { table.Count });
        Log.Debug(this, "Value: {0}", new object[] { table["Key"] });

        NCalc.Expression expression = new NCalc.Expression(_expression);
        Log.Debug(this, "Expression result: {0}", new object[] { expression.Evaluate() });
    }

    void SetCurrentThreadLocale(string locale)
    {
        Log.Debug(this, "Using locale of {0}", new object[] { locale });
        try
        {
            // Passing false for useUserOverride takes the culture's default formats and ignores
            // user overrides set in the operating system.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(locale, false);
        }
        catch
        {
            // An unknown culture name throws from the CultureInfo constructor; the previous
            // culture stays in effect and the parsing in Update still runs.
            Log.Error(this, "Error setting .net locale to {0}", new object[] { locale });
        }
    }
}

[ExecuteInEditMode]
public class MissionTagTest : MonoBehaviour
{
    public bool _execute;

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;

        MissionTag doorShortcut = MissionTag.Door | MissionTag.Shortcut;
        MissionTag spikesTightrope = MissionTag.Spikes | MissionTag.Tightrope;
        MissionTag spikesDoor = MissionTag.Spikes | MissionTag.Door;

        // Stores separate MissionTag values under one key as an ArrayList, so the log shows what
        // GetValueAsIntEnumFlags returns for that list form.
        Hashtable table = new Hashtable();
        ArrayList list = new ArrayList();
        list.Add(MissionTag.Door);
        list.Add(MissionTag.Spikes);
        list.Add(MissionTag.Tightrope);
        table.Add("ArrayList", list);

        Log.Debug(this, "HashTable.ArrayList EnumFlags: {0}", new object[] { DictionaryExtensions.GetValueAsIntEnumFlags<MissionTag>(table, "ArrayList", true) });
        // Needs a MissionManager singleton in the scene, or the instance access fails.
        Log.Debug(this, "CurrentMission: {0}", new object[] { SingletonMonoBehaviour<MissionManager>.instance.CurrentMission });
    }
}

/// <summary>
/// Each tick of _change alternates between playing the next track and stopping the music.
/// </summary>
public class MusicTest : MonoBehaviour
{
    public bool _change;
    public string[] _musicTracks = new string[] { "MusicSplash", "MusicCastle" };

    private Queue<string> _musicTrackQueue;
    private bool _stopSwitch;

    void Awake()
    {
        // The queue is built once in Awake, so later edits to _musicTracks have no effect; with an
        // empty array the first play press makes Dequeue throw.
        _musicTrackQueue = new Queue<string>(_musicTracks);
    }

    void Update()
    {
        if (!_change)
        {
            return;
        }

        _change = false;

        if (_stopSwitch)
        {
            AudioController.StopMusic();
        }
        else
        {
            // Dequeuing and re-enqueuing rotates the queue; with the two default tracks, presses
            // go: play MusicSplash, stop, play MusicCastle, stop, play MusicSplash.
            string track = _musicTrackQueue.Dequeue();
            _musicTrackQueue.Enqueue(track);
            AudioController.PlayMusic(track);
        }

        // Flipped after either branch, so a play press is always followed by a stop press.
        _stopSwitch = !_stopSwitch;
    }
}

public class NotificationTest : MonoBehaviour
{
    public bool _showNotification;
    public string _title;
    public string _message;
    public IconType _icon;

    void Update()
    {
        if (!_showNotification)
        {
            return;
        }

        _showNotification = false;
        MenuPageNotificationWindow.ShowNotificationMessage(_title, _message, _icon);
    }
}

public class ObjectEnabler : MonoBehaviour
{
    void Start()
    {
        // Starts the player running as soon as this object starts; the PlayerController singleton
        // must already exist by then.
        SingletonMonoBehaviour<PlayerController>.instance.StartRunning();
    }
}

public class ObjectMoverTest : MonoBehaviour
{
    public Vector3 _velocity;
    public bool _callLateManaUpdate;

    public void LateUpdate()
    {
        // Scaling by deltaTime gives a speed per second; for example, a _velocity of (0,0,6) at 60
        // fps moves 0.1 units each frame.
        transform.position += _velocity * Time.deltaTime;
        // The GoKit tween turns to absolute Euler angles (30,0,10) over 2 seconds and ping-pongs
        // forever (iterations -1) with sine easing; a new tween is created on each LateUpdate.
        Go.to(transform, 2f, new GoTweenConfig()
            .eulerAngles(new Vector3(30f, 0f, 10f), false)
            .setIterations(-1, GoLoopType.PingPong)
            .setEaseType(GoEaseType.SineInOut));

        if (_callLateManaUpdate)
        {
            // Raises the camera-moved callback only when the flag is set, so the effect of the
            // move can be seen with and without it.
            ZensaLor.ActionUtils.TryCall(CameraFollow.OnCameraMoved);
        }
    }
}

[RequireComponent(typeof(CharacterController))]
public class ObstaclePickupCapsuleColliderTester : MonoBehaviour
{
    public bool _cast;
    public float _castDistance = 10f;

    private CharacterController _characterController;

    void Awake()
    {
        // RequireComponent guarantees that the CharacterController exists here.
        _characterController = GetComponent<CharacterController>();
    }

    void Update()
    {
        if (!_cast)
        {
            return;
        }

        _cast = false;
        // Vector3.forward is world +Z, not this object's facing, so the capsule cast always runs
        // along world Z for _castDistance units.
        ObstaclePickup.TryCollectObstaclePickupsByCapsuleCast(_castDistance, Vector3.forward, _characterController, false);
    }
}

public class ParseTest : MonoBehaviour
{
    public bool _execute;

    /// <summary>
    /// Times 10000 calls each of parsing and formatting, with the current culture and with the
    /// invariant culture, and logs the four elapsed times.
    /// </summary>
    void Execute()
    {
        double value = 0d;
        string text = "1000.00";

        ZensaLor.Stopwatch stopwatch = ZensaLor.Stopwatch.StartNew();
        for (int i = 0; i < 10000; i++)
        {
            // The result is discarded; only the timing matters. Without a format provider the
            // current culture decides how "1000.00" is read.
            double.Parse(text);
        }
        stopwatch.Stop();
        Debug.Log(string.Format("No culture info parse took: {0}", stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime)));

        stopwatch = ZensaLor.Stopwatch.StartNew();
        for (int i = 0; i < 10000; i++)
        {
            double.Parse(text, CultureInfo.InvariantCulture);
        }
        stopwatch.Stop();
        Debug.Log(string.Format("Invariant culture info parse took: {0}", stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime)));

        stopwatch = ZensaLor.Stopwatch.StartNew();
        for (int i = 0; i < 10000; i++)
        {
            // value stays 0, so every iteration formats the same number.
            text = Convert.ToString(value);
        }
        stopwatch.Stop();
        Debug.Log(string.Format("No culture info conversion took: {0}", stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime)));

        stopwatch = ZensaLor.Stopwatch.StartNew();
        for (int i = 0; i < 10000; i++)
        {
            text = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        stopwatch.Stop();
        Debug.Log(string.Format("Invariant culture info conversion took: {0}", stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime)));
    }

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;
        Execute();
    }
}

[ExecuteInEditMode]
public class PhysicsCastTest : MonoBehaviour
{
    public GameObject _origin;
    public GameObject _target;
    public LayerMask _layerMask;
    public float _distance;
    public bool _raycastRecursive;
    public bool _raycastAll;
    public int _iterations = 500;

    /// <summary>
    /// Runs in FixedUpdate, and through ExecuteInEditMode also in the editor. Each flag times
    /// _iterations calls of one line-of-sight method; the elapsed time is read without stopping the
    /// stopwatch.
    /// </summary>
    void FixedUpdate()
    {
        if (_raycastRecursive)
        {
            _raycastRecursive = false;
            ZensaLor.Stopwatch stopwatch = ZensaLor.Stopwatch.StartNew();
            for (int i = 0; i < _iterations; i++)
            {
                RaycastRecursive(_origin.transform.position, _target, _distance, _layerMask);
            }
            Log.Debug(this, "{0} iterations of recursive raycasting took {1}ms", new object[] { _iterations, stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime) });
        }

        if (_raycastAll)
        {
            _raycastAll = false;
            ZensaLor.Stopwatch stopwatch = ZensaLor.Stopwatch.StartNew();
            for (int i = 0; i < _iterations; i++)
            {
                RaycastAll(_origin.transform.position, _target, _distance, _layerMask);
            }
            Log.Debug(this, "{0} iterations of RaycastAll took {1}ms", new object[] { _iterations, stopwatch.GetElapsedTime(ZensaLor.TimeType.RealTime) });
        }
    }

    /// <summary>
    /// Casts from origin toward target and steps through the hits one at a time. It returns true
    /// only if every collider hit up to and including the target is tagged ObstacleEnemy. Because
    /// the tag test comes before the target test, an untagged target also returns false.
    /// </summary>
    bool RaycastRecursive(Vector3 origin, GameObject target, float distance, LayerMask layerMask)
    {
        Vector3 direction = (target.transform.position - origin).normalized;
        RaycastHit hit;

        if (Physics.Raycast(origin, direction, out hit, distance, layerMask.value))
        {
            if (ObjectTagHelper.GetObjectTag(hit.collider) != ObjectTag.ObstacleEnemy)
            {
                return false;
            }

            if (hit.collider.gameObject == target)
            {
                return true;
            }

            // Restarts 0.01 past the hit point so the next ray does not hit the same surface
            // again. The distance shrinks by the same amount: with distance 10 and a hit at 3, the
            // remaining distance is 6.99.
            origin = hit.point + 0.01f * direction;
            distance -= hit.distance + 0.01f;
            if (distance <= 0f)
            {
                return false;
            }

            return RaycastRecursive(origin, target, distance, layerMask);
        }

        return false;
    }

    /// <summary>
    /// The same test as RaycastRecursive, done with one RaycastAll query. Unity does not guarantee
    /// the order of the hits, so they are sorted by distance before walking them nearest-first.
    /// </summary>
    bool RaycastAll(Vector3 origin, GameObject target, float distance, LayerMask layerMask)
    {
        Vector3 direction = (target.transform.position - origin).normalized;
        RaycastHit[] hits = Physics.RaycastAll(origin, direction, distance, layerMask.value);

        foreach (RaycastHit hit in hits.OrderBy(item => item.distance))
        {
            if (ObjectTagHelper.GetObjectTag(hit.collider) != ObjectTag.ObstacleEnemy)
            {
                return false;
            }

            if (hit.collider.gameObject == target)
            {
                return true;
            }
        }

        return false;
    }
}

public class PoissonTest : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}

public class PoolableObjectTest : MonoBehaviour
{
    public PoolableObject _poolableObjectPrefab1;
    public PoolableObject _poolableObjectPrefab2;
    public bool _poolEm;
    public bool _unpoolEm;

    private PoolableObject _poolableObjectInstance1;
    private PoolableObject _poolableObjectInstance2;
    private PoolableObject _poolableObjectInstance3;

    void Update()
    {
        // Requires a prior _unpoolEm press; otherwise _poolableObjectInstance1 is still null.
        if (_poolEm)
        {
            _poolEm = false;
            ObjectPoolController.Destroy(_poolableObjectInstance1.gameObject);
        }

        if (_unpoolEm)
        {
            _unpoolEm = false;
            // Two of the three instances come from the same prefab, so the pool hands out two
            // objects of one prefab.
            _poolableObjectInstance1 = ObjectPoolController.Instantiate(_poolableObjectPrefab1.gameObject).GetComponent<PoolableObject>();
            _poolableObjectInstance2 = ObjectPoolController.Instantiate(_poolableObjectPrefab2.gameObject).GetComponent<PoolableObject>();
            _poolableObjectInstance3 = ObjectPoolController.Instantiate(_poolableObjectPrefab2.gameObject).GetComponent<PoolableObject>();
            // Instances 2 and 3 become children of instance 1, so returning instance 1 to the pool
            // shows how the pool treats pooled children.
            _poolableObjectInstance2.transform.parent = _poolableObjectInstance1.transform;
            _poolableObjectInstance3.transform.parent = _poolableObjectInstance1.transform;
        }
    }
}

public class PowerupActivationTest : MonoBehaviour
{
    public ItemType _powerupType;
    public bool _activate;

    void Update()
    {
        if (_activate)
        {
            _activate = false;
            Activate();
        }
    }

    void Activate()
    {
        PlayerController player = SingletonMonoBehaviour<PlayerController>.instance;
        // Mana is filled to the maximum first; the pickup is attempted one second later through a
        // delayed call owned by this component.
        player.GiveMana(player.ManaPointsMax);
        ZensaLor.ActionUtils.CallDelayed(this, 1f, () =>
        {
            SingletonMonoBehaviour<PlayerController>.instance.TryPickupPowerup(_powerupType);
        });
    }
}

public class RotateAroundTest : MonoBehaviour
{
    public Vector3 _rotateBy;
    public GoEaseType _rotationEaseType;
    public float _rotationDuration = 2f;

    private Vector3 _baseAngle;
    private Vector3 _currentRotation;

    void Start()
    {
        _baseAngle = transform.eulerAngles;
        // Tweens the CurrentRotation property by name from zero to _rotateBy (absolute), so the
        // property name string must match the property below.
        Go.to(this, _rotationDuration, new GoTweenConfig()
            .vector3Prop("CurrentRotation", _rotateBy, false)
            .setEaseType(_rotationEaseType));
    }

    public Vector3 CurrentRotation
    {
        get { return _currentRotation; }
        // Each set restores the starting angles and then applies the whole tweened rotation around
        // the object's own position, so the steps do not add up. With _rotateBy (0,90,0) and
        // linear easing, halfway gives (0,45,0) from the base.
        set
        {
            _currentRotation = value;
            transform.eulerAngles = _baseAngle;
            TransformExtensions.RotateAround(transform, transform.position, _currentRotation);
        }
    }
}

[ExecuteInEditMode]
public class RotationTest : MonoBehaviour
{
    public bool _execute;

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;

        // Rotates the position vector about the world origin by the object's rotation, then clears
        // the rotation. For example, a 90° Y rotation turns position (1,0,0) into (0,0,-1).
        Vector3 rotatedPosition = transform.rotation * transform.position;
        transform.position = rotatedPosition;
        transform.rotation = Quaternion.identity;
        Log.Debug(this, "Rotated position: {0}", new object[] { rotatedPosition });
    }
}

public class ScoreManagerTest : MonoBehaviour
{
    public bool _loginToPrimaryHandler;
    public bool _logoutFromPrimaryHandler;
    public int _score;
    public bool _saveHighScore;
    public bool _loadHighScore;
    public ScoreType _scoreType = ScoreType.Points;

    void Update()
    {
        if (_loginToPrimaryHandler)
        {
            _loginToPrimaryHandler = false;
            // Authentication is requested only when the player is not already authenticated.
            if (!SingletonMonoBehaviour<ScoreManager>.instance.IsPlayerAuthenticated)
            {
                SingletonMonoBehaviour<ScoreManager>.instance.AuthenticatePlayer();
            }
        }

        if (_logoutFromPrimaryHandler)
        {
            _logoutFromPrimaryHandler = false;
            // Logs out of both the Parse user session and the Facebook manager.
            Parse.ParseUser.LogOut();
            FacebookSylatroManager.Logout();
        }

        if (_saveHighScore)
        {
            _saveHighScore = false;
            // The score value is set before the save so that TrySaveHighScore works with _score
            // for this score type.
            SingletonMonoBehaviour<ScoreManager>.instance.SetScoreValue(_scoreType, _score);
            SingletonMonoBehaviour<ScoreManager>.instance.TrySaveHighScore(_scoreType);
        }

        if (_loadHighScore)
        {
            _loadHighScore = false;
            Log.Debug(this, "{0}", new object[] { SingletonMonoBehaviour<ScoreManager>.instance.GetScore(_scoreType) });
        }
    }
}

public class SettingsUpdateManagerTest : MonoBehaviour
{
    public bool _forceUpdate;

    void Update()
    {
        if (_forceUpdate)
        {
            _forceUpdate = false;
            SettingsUpdateManager.CheckForUpdates(true);
        }
    }
}

public class SkillTest : MonoBehaviour
{
    public bool _unlockAllSkills;

    void Update()
    {
        if (!_unlockAllSkills)
        {
            return;
        }

        _unlockAllSkills = false;

        // Enum.GetValues lists every ItemType; only those in the UpgradableItemSkill category are
        // marked as purchased.
        var skills = ((ItemType[])Enum.GetValues(typeof(ItemType)))
            .Where(item => ItemTypeExtensions.GetCategory(item) == ItemTypeCategory.UpgradableItemSkill);

        foreach (ItemType skill in skills)
        {
            Log.Debug(this, "Unlocking skill: {0}", new object[] { skill });
            SingletonMonoBehaviour<PurchaseManager>.instance.SetIsPurchased(skill);
        }
    }
}

[ExecuteInEditMode]
public class SpawnRateConfigurationTest : MonoBehaviour
{
    public bool _process;
    public TextAsset _configuration;

    void Update()
    {
        if (_process)
        {
            _process = false;
            ProcessConfiguration();
        }
    }

    void ProcessConfiguration()
    {
        // Parses the assigned TextAsset's text, so _configuration must be set before _process is
        // ticked.
        ObstacleSpawnRateCalculator calculator = new ObstacleSpawnRateCalculator(_configuration.text);
        // Selects the configuration for every LevelTileArea in turn and keeps none of the results,
        // so this only exercises parsing and selection for each area.
        foreach (LevelTileArea area in Enum.GetValues(typeof(LevelTileArea)))
        {
            calculator.SelectConfiguration(area);
        }
    }
}

public class SwooshMoveTest : MonoBehaviour
{
    public Vector3 _endPosition = new Vector3(5f, 0f, 0f);
    public float _duration = 2f;

    void Start()
    {
        // Passing true makes _endPosition an offset from the start position; the move ping-pongs
        // forever.
        Go.to(transform, _duration, new GoTweenConfig()
            .position(_endPosition, true)
            .setIterations(-1, GoLoopType.PingPong));
    }
}

[ExecuteInEditMode]
public class TightRopeSplineTest : MonoBehaviour
{
    public ObstacleFixedTightRope _target;
    public Transform _walker;
    public bool _execute;
    public float _position;
    public float _movementSpeed = 12f;

    private GoSpline _spline;
    private float _splineLength;
    private float _splinePosition;
    private bool _hasCaughtUpToSplinePoint;
    private Vector3 _closestSplinePoint = Vector3.zero;

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;
        // The spline is built from the world positions of the rope's transforms at the moment of
        // the press; after those transforms move, the flag must be ticked again.
        _spline = new GoSpline(GetSplineWorldPoints(_target._splineTransforms), false);
        _spline.buildPath();
    }

    void OnDrawGizmos()
    {
        if (_spline != null)
        {
            // Draws only after a spline has been built; 100 is the resolution passed to the gizmo
            // drawing.
            _spline.drawGizmos(100f);
        }
    }

    Vector3[] GetSplineWorldPoints(Transform[] splineTransforms)
    {
        // The array keeps the order of splineTransforms, which sets the order of the spline's
        // nodes.
        Vector3[] points = new Vector3[splineTransforms.Length];
        for (int i = 0; i < splineTransforms.Length; i++)
        {
            points[i] = splineTransforms[i].position;
        }
        return points;
    }
}

public class TutorialStepGenericSkillTest : MonoBehaviour
{
    public TutorialStepGenericSkill _tutorialStepGenericSkill;
    public bool _executeGeneric;
    public TutorialStep _tutorialStep;
    public bool _execute;
    public ItemType _skill = ItemType.SkillDoubleJump;

    void Update()
    {
        TutorialController controller = SingletonMonoBehaviour<TutorialController>.instance;

        if (_executeGeneric)
        {
            _executeGeneric = false;
            // Input is enabled before the step is shown so the tutorial step can receive taps.
            SingletonMonoBehaviour<TapInput>.instance.enabled = true;
            // ItemType.None leaves the step's existing skill unchanged.
            if (_skill != ItemType.None)
            {
                _tutorialStepGenericSkill._skill = _skill;
            }
            // Uses the TutorialController's fade, highlight and colour settings, so the step looks
            // as it does in the real tutorial.
            _tutorialStepGenericSkill.Show(controller._durationFadeIn, controller._durationFadeOut, controller._durationHighlight, controller._colorHighlight);
        }

        if (_execute)
        {
            _execute = false;
            _tutorialStep.Show(controller._durationFadeIn, controller._durationFadeOut, controller._durationHighlight, controller._colorHighlight);
        }
    }
}

[ExecuteInEditMode]
public class TweenPathTest : MonoBehaviour
{
    public Vector3[] _tweenSplineNodes;
    public bool _useStraightLines;
    public bool _closePath;
    public GameObject _tweenTarget;
    public float _tweenDuration;
    public GoEaseType _easeType;
    public bool _go;

    private AbstractGoTween _tween;

    void Update()
    {
        if (!_go)
        {
            return;
        }

        _go = false;

        // The previous tween is destroyed first, so only one path tween runs at a time.
        if (_tween != null)
        {
            _tween.destroy();
        }

        // Works on a clone so the template stays untouched; SetActive(true) lets the template
        // itself be inactive in the scene.
        GameObject tweenTargetInstance = (GameObject)Instantiate(_tweenTarget);
        tweenTargetInstance.SetActive(true);

        // Follows the spline in world positions, faces the next path node, and destroys the clone
        // when the tween completes.
        _tween = Go.to(tweenTargetInstance.transform, _tweenDuration, new GoTweenConfig()
            .positionPath(GenerateSpline(), false, GoLookAtType.NextPathNode, null)
            .setEaseType(_easeType)
            .onComplete(tween => Destroy(tweenTargetInstance)));
    }

    public GoSpline GenerateSpline()
    {
        // The straight-lines flag picks straight segments between nodes; closePath joins the last
        // node back to the first.
        GoSpline spline = new GoSpline(_tweenSplineNodes, _useStraightLines);
        if (_closePath)
        {
            spline.closePath();
        }
        return spline;
    }

    void OnDrawGizmos()
    {
        // The spline is rebuilt on every gizmo draw, so changes to nodes or flags show at once in
        // the Scene view.
        GenerateSpline().drawGizmos(100f);
    }
}

public class UpgradableItemLocalizationKeys : MonoBehaviour
{
    public bool _execute;

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;

        // Builds a localization template: for each upgradable item, one "key = " line for its name
        // and one for each level's description, then a blank line. An item with 3 levels gives 4
        // lines and a blank line.
        StringBuilder builder = new StringBuilder();
        var upgradableItems = ((ItemType[])Enum.GetValues(typeof(ItemType)))
            .Where(item => ItemTypeExtensions.GetIsUpgradable(item));

        foreach (ItemType item in upgradableItems)
        {
            // The name key is taken at level 0 only; the descriptions follow per level.
            builder.AppendFormat("{0} = \n", ItemTypeExtensions.GetName(item, 0));
            for (int level = 0; level < ItemTypeExtensions.GetUpgradeLevelsCount(item); level++)
            {
                builder.AppendFormat("{0} = \n", ItemTypeExtensions.GetDescription(item, level));
            }
            builder.AppendLine();
        }

        Log.Debug(this, (object)builder);
    }
}

[ExecuteInEditMode]
[RequireComponent(typeof(UIWidget))]
public class WidgetPivotTest : MonoBehaviour
{
    public bool _execute;
    public UIWidget.Pivot _newPivot;

    void Update()
    {
        if (!_execute)
        {
            return;
        }

        _execute = false;
        UIWidget widget = GetComponent<UIWidget>();
        // Changes the widget's pivot while keeping its visible position, which the helper's name
        // describes; RequireComponent guarantees the UIWidget exists.
        NGUIExtensions.ChangePivotAndMaintainRelativePosition(widget, _newPivot);
    }
}
