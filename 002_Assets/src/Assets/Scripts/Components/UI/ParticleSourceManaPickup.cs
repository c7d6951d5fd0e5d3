/*
 * Keeps this UI element aligned with the player's shoulders on screen. Each time the follow camera
 * changes angle, the shoulders are projected through that camera and shifted to be relative to the
 * screen center. The result is divided by the UI camera's pixel size to get the relative offset
 * that Align applies. Example: shoulders at (960, 700) on 1920×1080 give (0, 160), so the offset
 * is (0, about 0.148).
 */
using UnityEngine;

public class ParticleSourceManaPickup : UIAlign
{
    private Camera _cameraFollowCamera;

    private void Start()
    {
        // In the editor outside play mode nothing is subscribed or looked up.
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        CameraFollow.OnCameraChangedAngle += OnCameraChangedAngle;
        _cameraFollowCamera = SingletonMonoBehaviour<CameraFollow>.instance.transform.GetComponentInChildren<Camera>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CameraFollow.OnCameraChangedAngle -= OnCameraChangedAngle;
    }

    private void OnCameraChangedAngle()
    {
        var position = _cameraFollowCamera.WorldToScreenPoint(SingletonMonoBehaviour<PlayerController>.instance._shoulders.transform.position);

        position.x -= _uiCamera.pixelWidth / 2.0f;
        position.y -= _uiCamera.pixelHeight / 2.0f;

        _relativeOffset = new Vector2(position.x / _uiCamera.pixelWidth, position.y / _uiCamera.pixelHeight);

        Align();
    }
}
