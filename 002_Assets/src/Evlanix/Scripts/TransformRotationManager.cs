/*
 * Keeps a list of transforms and, each Update, rotates every one about its local up axis by
 * _degreesPerSecond times the frame's delta time; destroyed transforms are dropped before
 * rotating.
 */
using System.Collections.Generic;
using UnityEngine;

// Spins the registered pickup models around their up axis each frame.
public class TransformRotationManager : SingletonMonoBehaviour<TransformRotationManager>
{
    public float _degreesPerSecond = 90f;

    private readonly List<Transform> _targets = new List<Transform>();

    public void AddRotationTarget(Transform target)
    {
        // Null and duplicate targets are ignored, so a target never turns faster for being added
        // twice.
        if (target != null && !_targets.Contains(target)) { _targets.Add(target); }
    }

    public void RemoveRotationTarget(Transform target)
    {
        _targets.Remove(target);
    }

    public void RemoveAllRotationTargets()
    {
        _targets.Clear();
    }

    void Update()
    {
        // Unity's == null is true for destroyed objects, so they are removed before Rotate could
        // touch them.
        _targets.RemoveAll(t => t == null);
        foreach (var target in _targets)
        {
            target.Rotate(0f, _degreesPerSecond * Time.deltaTime, 0f);
        }
    }
}
