/*
 * Contract for an animation host that only has to supply a Transform.
 */
using UnityEngine;

public interface IGoAnimationHost
{
    Transform transform { get; }
}
