/*
 * Supplies the expected camera resolution that UIAlign copies from its ancestors in the editor.
 */
using UnityEngine;
using ZensaLor;

public class UIAlignDefaults : MonoBehaviour {

    public Vector2 _expectedCameraResolution = new Vector2(640f, 960f);
}
