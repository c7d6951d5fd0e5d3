using UnityEngine;

/// <summary>
/// Makes a material transparent when the
/// player collides with it (<see cref="OnTriggerEnter"/>).
/// </summary>
[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(Collider))]
public class FadeMaterialOutTrigger : MonoBehaviour
{
    /// <summary>
    /// The current color tween being used to fade out the material.
    /// </summary>
    private AbstractGoTween _colorTween;

    /// <summary>
    /// The time taken to fade out the material.
    /// </summary>
    public float _fadeOutTime = 2;

    /// <summary>
    /// Writing to sharedMaterial persists on the shared asset, so a fade left by an earlier
    /// instance is undone here before this one is used.
    /// </summary>
    private void Awake()
    {
        ResetMaterial();
    }

    /// <summary>
    /// Stops the current tween if there is one and resets the material.
    /// </summary>
    private void StopTween()
    {
        if (_colorTween != null)
        {
            _colorTween.destroy();
        }

        _colorTween = null;
        ResetMaterial();
    }

    /// <summary>
    /// Resets the current material color to 1.
    /// </summary>
    private void ResetMaterial()
    {
        // sharedMaterial is shared by every renderer using it, so restoring alpha affects all of
        // them. Only alpha goes back to 1; RGB is kept.
        var color = renderer.sharedMaterial.color;
        color.a = 1;
        renderer.sharedMaterial.color = color;
    }

    private void OnDestroy ()
    {
        // Restores full alpha so the shared material is not left transparent once this object is
        // gone.
        StopTween();
    }
	
    /// <summary>
    /// Trigger collision - Fade out.
    /// </summary>
	private void OnTriggerEnter (Collider other)
    {
        if (_colorTween == null)
        {
            var other_objectTag = other.GetObjectTag();
            if (other_objectTag == ObjectTag.Player)
            {
                Log.Debug(this, "Tweening color out");

                var color = renderer.sharedMaterial.color;
                // Alpha drops straight to 0 on the shared material, hiding every renderer that
                // uses it.
                color.a = 0;
                renderer.sharedMaterial.color = color;
            }
        }
	}
}
