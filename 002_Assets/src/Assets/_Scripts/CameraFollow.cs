/*
 * Places and angles the follow camera around a look target, tweening between named follow configs
 * that are chosen from player state and trigger state. Start creates the shake target and the
 * trigger counter, then calls Reset, which snaps to the "Default" config and starts a tween toward
 * "Tunnel". The trigger callbacks keep per-config entry counts that set the tunnel and stairs
 * flags. UpdateManual is called from outside rather than by a Unity update message: it picks a
 * config from those flags and the player, recomputes the offset when a tween or shake has made it
 * stale, then moves the camera, fog wall and obstacle cleaner. Tweens write the ViewingAngle and
 * ViewingOffset properties by name, so those setters are how tween progress reaches the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Camera follow. Controls camera position, rotation, 
/// enable/disable fog, triggers camera shake and tweens
/// </summary>
public class CameraFollow : SingletonMonoBehaviour<CameraFollow>
{
    #region Data
    #region Constants

    /// <summary>
    /// Raised after every UpdateManual and at the end of Reset.
    /// </summary>
    public static Action OnCameraMoved;
    /// <summary>
    /// Raised only when UpdateManual recomputed the follow offset, and at the end of Reset.
    /// </summary>
    public static Action OnCameraChangedAngle;

    #endregion // Constants
    #region Editor Members

    /// <summary>
    /// Config names must be unique, because the trigger counter adds each name as a dictionary key.
    /// Reset needs one config named "Default". Lookups hand out copies, so tweens never change
    /// these entries.
    /// </summary>
    public FollowConfig[] _followConfigs;
    /// <summary>
    /// When false, the camera's x comes only from the offset and ignores the look target's x.
    /// </summary>
    public bool _followX;
    /// <summary>
    /// Both fog distances are pushed to RenderSettings whenever FogEnabled is set, and the fog wall
    /// sits 1 unit past the end distance.
    /// </summary>
    public float _fogStartDistance = 50;
    public float _fogEndDistance = 60;
    public Transform _fogWall;

    /// <summary>
    /// Kept a fixed z distance behind the look target on each UpdateManual.
    /// </summary>
    public Transform _obstacleCleaner;

    #endregion // Editor Members
    #region Members

    // Current follow configuration
    private FollowConfig _followConfigCurrent;

    //Tween options
    private FollowConfig _followConfigTweenTarget;

    /// <summary>
    /// Camera position minus look target, including any shake displacement. It is reused every
    /// frame until a tween step, a shake or Reset recomputes it.
    /// </summary>
    private Vector3 _precalculatedFollowOffset;
    /// <summary>
    /// Set by the ViewingAngle and ViewingOffset setters while a tween runs, and cleared by
    /// UpdateFollowOffset.
    /// </summary>
    private bool _followOffsetStale;
    /// <summary>
    /// Used only when a cleaner is assigned. Start replaces the -15 with six times the level's
    /// remove distance, negated, so a remove distance of 10 gives -60.
    /// </summary>
    private float _obstacleCleanerDistance = -15;

    // Current tween flow
    private GoTweenFlow _tweenFlow;

    // Determine if tunnel enter/exit triggers were hit in sequence
    private TriggerTypeEntryDictionary _triggerTypeEntryDictionary;

    /// <summary>
    /// Reset returns early until Start has run, because it needs the trigger counter and the shake
    /// target.
    /// </summary>
    private bool _isInitialized;

    // Camera shake
    private Transform _shakeTweenTarget;
    /// <summary>
    /// The first camera among the children. It may be null, which SetCameraBackgroundColor checks.
    /// </summary>
    private Camera _camera;
    /// <summary>
    /// Non-null only while a shake runs; during that time UpdateManual recomputes the offset every
    /// frame.
    /// </summary>
    private AbstractGoTween _shakeTween;

    #endregion // Members
    #endregion // Data
    #region Methods
    #region Unity

    public void Start()
    {
        _camera = GetComponentInChildren<Camera>();

        // Precalculate distance at x times the remove distance of level piece
        if (_obstacleCleaner != null)
            _obstacleCleanerDistance = -LevelGenerator.instance._removePastBlockDistance * 6f;

        // Record all entries and exits for follow configs that defined triggers
        _triggerTypeEntryDictionary = new TriggerTypeEntryDictionary(_followConfigs);

        _isInitialized = true;

        // The shake target must exist before Reset, because Reset calls StopShakeCamera, which
        // writes the target's position.
        GameObject go = new GameObject(string.Format("{0} - Shake Tween Target", this.name));
        _shakeTweenTarget = go.transform;

        // Passed as a respawn so the Default config is always loaded on start.
        Reset(Vector3.zero, true);
    }

    #endregion // Unity
    #region Custom
    #region Logic

    /// <summary>
    /// Uses the camera's own transform as scratch space. It places the camera at the look target
    /// plus the config offset, with y raised by the player height and z negated so that a positive
    /// z offset puts the camera at lower z than the target. It then rotates around the target by
    /// the x, y and z angles. RotateAround also turns the camera, so its final rotation becomes the
    /// viewing angle, and only the position is read back as the offset. For example, offset (0,
    /// 2.1, 5) with player height 1 starts at target + (0, 3.1, -5), which is then swung 23 degrees
    /// about the horizontal axis.
    /// </summary>
    private Vector3 UpdateFollowOffset(Vector3 lookTarget, FollowConfig followConfig)
    {
        // Start from player look target position
        transform.position = lookTarget;

        // Reset original angle
        transform.eulerAngles = Vector3.zero;

        // Move look target to defined position
        transform.position = lookTarget + new Vector3(followConfig._viewingOffset.x, followConfig._viewingOffset.y + PlayerController.instance.Height, -followConfig._viewingOffset.z);

        // Adjust viewing angle
        if (followConfig._viewingAngle.x != 0f)
            transform.RotateAround(lookTarget, Vector3.right, followConfig._viewingAngle.x);

        // Rotations are applied in x, y, z order, so the y and z turns act on the position already
        // tilted about x. A zero angle skips its turn.
        if (followConfig._viewingAngle.y != 0f)
            transform.RotateAround(lookTarget, Vector3.up, followConfig._viewingAngle.y);

        if (followConfig._viewingAngle.z != 0f)
            transform.RotateAround(lookTarget, Vector3.forward, followConfig._viewingAngle.z);

        Vector3 newFollowOffset = transform.position - lookTarget;
        if(_shakeTween != null)
        {
            // The shake target oscillates around the origin, so its world position is a small
            // displacement added on top of the offset.
            newFollowOffset += _shakeTweenTarget.position;
        }

        _followOffsetStale = false;

        return newFollowOffset;
    }

    /// <summary>
    /// Snaps to the Default config when nothing is loaded yet, on respawn, or when the current
    /// config isn't Default and the tween target isn't Tunnel; otherwise the running tween is kept.
    /// In every case the trigger counts are cleared, the tunnel flag is set and the stairs flag is
    /// cleared, so the next UpdateManual picks "Tunnel" unless the player is respawning.
    /// </summary>
    public void Reset(Vector3 lookTarget, bool isPlayerRespawn)
    {
        if(_isInitialized == false)
        {
            return;
        }

        StopShakeCamera();

        var tunnelName = "Tunnel";
        var initialName = "Default";
        
        if(_followConfigCurrent == null || 
            (_followConfigCurrent._name != initialName && _followConfigTweenTarget._name != tunnelName) ||
            isPlayerRespawn)
        {
            // The old tween must stop first; otherwise it would keep writing its values into the
            // new current config through the property setters.
            StopTween();

            _followConfigCurrent = GetFollowConfigCopy(initialName);
            // A separate copy named Default, so the ChangePosition call below sees a different
            // name and starts the tween to Tunnel.
            _followConfigTweenTarget = _followConfigCurrent.MakeCopy();
            _precalculatedFollowOffset = UpdateFollowOffset(lookTarget, _followConfigCurrent);
            ChangePosition(tunnelName);
        }

        _triggerTypeEntryDictionary.ResetEntries();
        IsInTunnel = true;
        IsOnStairs = false;

        // Reassigning the current value reapplies the fog distances and the fog wall's active
        // state.
        FogEnabled = RenderSettings.fog;
        
        ZensaLor.ActionUtils.TryCall(OnCameraMoved);
        ZensaLor.ActionUtils.TryCall(OnCameraChangedAngle);

        Log.Debug(this, "Reset()");
    }

    /// <summary>
    /// Takes the first config whose trigger type matches and counts the entry under that config's
    /// name. A repeated instance id is not counted twice. Tags other than stairs and tunnel are
    /// counted but set no flag, and a trigger type with no config is logged and ignored.
    /// </summary>
    public void OnCameraTriggerEnter(ObjectTag triggerType, int triggerInstanceId)
    {
        Log.Debug(this, "OnCameraTriggerEnter({0}, {1})", triggerType, triggerInstanceId);

        FollowConfig followConfig = GetFollowConfigCopy(triggerType);
        if (followConfig != null)
        {
            _triggerTypeEntryDictionary.RecordEntry(followConfig._name, triggerInstanceId);

            switch (triggerType)
            {
                case ObjectTag.TriggerStairs:
                    IsOnStairs = true;
                    break;
                case ObjectTag.TriggerTunnel:
                    IsInTunnel = true;
                    break;
            }
        }
    }

    /// <summary>
    /// A flag clears only when its name's count reaches zero, so overlapping triggers keep it set.
    /// For example: enter tunnel A (count 1), enter B (2), exit A (1, still in the tunnel), exit B
    /// (0, flag cleared).
    /// </summary>
    public void OnCameraTriggerExit(ObjectTag triggerType, int triggerInstanceId)
    {
        Log.Debug(this, "OnCameraTriggerExit({0}, {1})", triggerType, triggerInstanceId);

        FollowConfig followConfig = GetFollowConfigCopy(triggerType);
        if (followConfig != null)
        {
            int remainingTriggers = _triggerTypeEntryDictionary.RecordExit(followConfig._name, triggerInstanceId);

            if (remainingTriggers == 0)
            {
                switch (triggerType)
                {
                    case ObjectTag.TriggerStairs:
                        IsOnStairs = false;
                        break;
                    case ObjectTag.TriggerTunnel:
                        IsInTunnel = false;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns a copy of the first config with that name, so tweening the result never changes the
    /// inspector array. Returns null and logs an error when no config matches.
    /// </summary>
    private FollowConfig GetFollowConfigCopy(string name)
    {
        FollowConfig followConfig = _followConfigs
                                .Where((config) => { return config._name == name; })
                                .Select((config) => config.MakeCopy())
                                .FirstOrDefault();

        if (followConfig == null)
        {
            Log.Error(this, "Unable to find follow config with name {0}", name);
        }

        return followConfig;
    }

    private FollowConfig GetFollowConfigCopy(ObjectTag triggerType)
    {
        FollowConfig followConfig = _followConfigs
                                .Where((config) => { return config._triggerType == triggerType; })
                                .Select((config) => config.MakeCopy())
                                .FirstOrDefault();

        if(followConfig == null)
        {
            Log.Error(this, "Unable to find follow config for trigger type {0}", triggerType);
        }

        return followConfig;
    }

    /// <summary>
    /// Called every frame through SetFollowConfigFromPlayerState; the name check keeps repeat calls
    /// for the current target from doing a lookup or restarting the tween.
    /// </summary>
    private void ChangePosition(string name)
    {
        if(_followConfigTweenTarget == null || name != _followConfigTweenTarget._name)
        {
            ChangePosition(GetFollowConfigCopy(name));
        }
    }

    /// <summary>
    /// Replaces any running tween with a flow that, after the config's delay, tweens ViewingAngle
    /// and ViewingOffset to the config's values over its duration. The tween library drives those
    /// public properties by name, so renaming them breaks the tween. The new config becomes only
    /// the tween target; the current config changes gradually through the setters.
    /// </summary>
    private void ChangePosition(FollowConfig followConfig)
    {
        if (followConfig == null ||
            (_followConfigTweenTarget != null && followConfig._name == _followConfigTweenTarget._name))
        {
            return;
        }

        Log.Debug(this, "Changing follow config to {0}", followConfig._name);
        _followConfigTweenTarget = followConfig;

        StopTween();

        // Both tweens are inserted at the same time, so angle and offset move in parallel.
        _tweenFlow = new GoTweenFlow();
        _tweenFlow.insert(followConfig._tweenDelay, Go.to(this, followConfig._tweenDuration, new GoTweenConfig().vector3Prop("ViewingAngle", followConfig._viewingAngle).setEaseType(followConfig._tweenEaseType)));
        _tweenFlow.insert(followConfig._tweenDelay, Go.to(this, followConfig._tweenDuration, new GoTweenConfig().vector3Prop("ViewingOffset", followConfig._viewingOffset).setEaseType(followConfig._tweenEaseType)));
        _tweenFlow.play();
    }

    private void StopTween()
    {
        if(_tweenFlow != null)
        {
            _tweenFlow.destroy();
            _tweenFlow = null;
        }
    }

    /// <summary>
    /// Default weight is 0.4 on x and y and none on z.
    /// </summary>
    public void ShakeCamera()
    {
        ShakeCamera(new Vector3(0.4f, 0.4f, 0));
    }

    /// <summary>
    /// Cancels any running shake, then shakes the helper target's position for 0.3 seconds; when it
    /// completes, the shake is stopped and the target returned to the origin.
    /// </summary>
    public void ShakeCamera(Vector3 shakeWeight)
    {
        StopShakeCamera();

        _shakeTween = _shakeTweenTarget.shake(.3f, shakeWeight, GoShakeType.Position, 0, false);
        _shakeTween.setOnCompleteHandler((tween) => 
        {
            StopShakeCamera();
        });
    }

    /// <summary>
    /// Zeroing the target's position removes the shake displacement from later offset recomputes.
    /// </summary>
    private void StopShakeCamera()
    {
        if(_shakeTween != null)
        {
            _shakeTween.destroy();
        }

        _shakeTween = null;
        _shakeTweenTarget.position = Vector3.zero;
    }

    public void SetCameraBackgroundColor(Color color)
    {
        if (_camera != null)
        {
            _camera.backgroundColor = color;
        }
    }

    /// <summary>
    /// The steps run in order: pick the config (which may start a tween), recompute the offset if
    /// it is stale or a shake is running, then place the camera, fog wall and cleaner along z from
    /// the look target. With look target z 100 and fog end 60, the wall goes to z 161; with a
    /// remove distance of 10, the cleaner goes to z 40.
    /// </summary>
    public void UpdateManual(Vector3 lookTarget)
    {
        SetFollowConfigFromPlayerState();

        if (_followOffsetStale || _shakeTween != null)
        {
            _precalculatedFollowOffset = UpdateFollowOffset(lookTarget, _followConfigCurrent);

            ZensaLor.ActionUtils.TryCall(OnCameraChangedAngle);
        }

        // Move camera to global position
        if (_followX)
        {
            transform.position = lookTarget + _precalculatedFollowOffset;
        }
        else
        {
            transform.position = new Vector3(0f, lookTarget.y, lookTarget.z) + _precalculatedFollowOffset;
        }

        // Move fog wall
        if(_fogWall != null)
        {
            _fogWall.position = new Vector3(0, 0, lookTarget.z + _fogEndDistance + 1);
        }

        if(_obstacleCleaner != null)
        {
            _obstacleCleaner.position = new Vector3(0, 0, lookTarget.z + _obstacleCleanerDistance);
        }

        ZensaLor.ActionUtils.TryCall(OnCameraMoved);
    }

    /// <summary>
    /// Priority is respawn, then stairs, then tunnel, then airborne (not grounded and no ground
    /// within 0.5), then default; only the first matching state picks the config.
    /// </summary>
    private void SetFollowConfigFromPlayerState()
    {
        if (PlayerController.instance.IsRespawning)
        {
            ChangePosition("PlayerDie");
        }
        else if (IsOnStairs)
        {
            ChangePosition("Stairs");
        }
        else if (IsInTunnel)
        {
            ChangePosition("Tunnel");
        }
        else if (!PlayerController.instance.IsGrounded && !PlayerController.instance.IsGroundWithinDistance(.5f))
        {
            ChangePosition("Jumping");
        }
        else
        {
            ChangePosition("Default");
        }
    }

    #endregion // Logic
    #region Properties

    private bool IsInTunnel { get; set; }
    private bool IsOnStairs { get; set; }

    /// <summary>
    /// The getter and setter act on the current config, which is null before the first Reset.
    /// Tweens set them on each step, and the stale flag makes the next UpdateManual recompute the
    /// offset.
    /// </summary>
    public Vector3 ViewingOffset
    {
        get { return _followConfigCurrent._viewingOffset; }
        set
        {
            _followConfigCurrent._viewingOffset = value;
            _followOffsetStale = true;
        }
    }

    public Vector3 ViewingAngle
    {
        get { return _followConfigCurrent._viewingAngle; }
        set
        {
            _followConfigCurrent._viewingAngle = value;
            _followOffsetStale = true;
        }
    }

    /// <summary>
    /// The getter reads the global render settings; the setter also writes this component's start
    /// and end distances and toggles the fog wall.
    /// </summary>
    public bool FogEnabled
    {
        get { return RenderSettings.fog; }
        set
        {
            RenderSettings.fog = value;
            RenderSettings.fogStartDistance = _fogStartDistance;
            RenderSettings.fogEndDistance = _fogEndDistance;

            if(_fogWall != null)
            {
                _fogWall.gameObject.SetActive(value);
            }
        }
    }

    #endregion // Properties
    #region Helper Classes

    // Follows transform of target, positioned at viewing angle with an offset of viewing offset.
    // Variation of tunnel positions is achieved through definition of follow configs for
    // each method of entry into the tunnel
    [Serializable]
    public class FollowConfig
    {
        public string _name;
        public ObjectTag _triggerType;
        public Vector3 _viewingAngle = new Vector3(23f, 0f, 0f);
        public Vector3 _viewingOffset = new Vector3(0f, 2.1f, 5f);
        public GoEaseType _tweenEaseType;
        public float _tweenDelay;
        public float _tweenDuration = .25f;

        public FollowConfig MakeCopy()
        {
            return new FollowConfig()
            {
                _name = _name,
                _triggerType = _triggerType,
                _viewingAngle = _viewingAngle,
                _viewingOffset = _viewingOffset,
                _tweenEaseType = _tweenEaseType,
                _tweenDelay = _tweenDelay,
                _tweenDuration = _tweenDuration,
            };
        }
    }

    /// <summary>
    /// Counts entries per config name and remembers which trigger instance ids have entered, so one
    /// trigger is counted once until it exits. The constructor seeds each config name with 0 and
    /// throws on a repeated name. ResetEntries drops both the seeds and the ids, and RecordEntry
    /// adds names back as needed.
    /// </summary>
    private class TriggerTypeEntryDictionary : Dictionary<string, int>
    {
        private List<int> _enteredTriggerIds;

        public TriggerTypeEntryDictionary(FollowConfig[] acceptableTriggerTypeFollowConfigs)
        {
            _enteredTriggerIds = new List<int>();

            foreach (var acceptableEntry in acceptableTriggerTypeFollowConfigs)
            {
                this.Add(acceptableEntry._name, 0);
            }
        }

        public void ResetEntries()
        {
            _enteredTriggerIds.Clear();

            this.Clear();
        }

        public int RecordEntry(string name, int triggerInstanceId)
        {
            if (_enteredTriggerIds.Contains(triggerInstanceId))
            {
                // This id has already been entered
                return this.ContainsKey(name) ? this[name] : 0;
            }
            else
            {
                // Record the trigger instance id
                _enteredTriggerIds.Add(triggerInstanceId);
            }

            if(!this.ContainsKey(name))
            {
                Add(name, 1);
            }
            else
            {
                // Record entry
                this[name]++;
            }

            return this[name];
        }

        public int RecordExit(string name, int triggerInstanceId)
        {
            if (this.ContainsKey(name))
            {
                // Record exit
                this[name]--;

                _enteredTriggerIds.Remove(triggerInstanceId);

                // Clamping keeps an exit with no matching entry from driving the count below zero,
                // which would stop later entries from ever reaching zero on exit.
                if (this[name] < 0)
                {
                    this[name] = 0;
                }

                return this[name];
            }

            // A name that was never entered returns 0, which clears the matching flag in
            // OnCameraTriggerExit.
            return 0;
        }
    }

    #endregion // Helper Classes
    #endregion // Custom
    #endregion // Methods
}
