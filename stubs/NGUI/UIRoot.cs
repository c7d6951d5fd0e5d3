// Stand-in for NGUI's UIRoot (NGUI 2.x): the virtual screen height and the root scale (2 / height) it keeps.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    static List<UIRoot> mRoots = new List<UIRoot>();

    public bool automatic = true;
    public int manualHeight = 720;

    public int activeHeight { get { return automatic ? Mathf.Max(2, Screen.height) : manualHeight; } }

    public float pixelSizeAdjustment { get { return (float)activeHeight / Mathf.Max(2, Screen.height); } }

    public static float GetPixelSizeAdjustment(GameObject go)
    {
        UIRoot root = go != null ? NGUITools.FindInParents<UIRoot>(go) : null;
        return root != null ? root.pixelSizeAdjustment : 1f;
    }

    // Sends the message to every object under every root, as NGUI does on a language change.
    public static void Broadcast(string funcName, object param)
    {
        foreach (UIRoot root in new List<UIRoot>(mRoots))
            if (root != null) root.BroadcastMessage(funcName, param, SendMessageOptions.DontRequireReceiver);
    }

    void OnEnable() { if (!mRoots.Contains(this)) mRoots.Add(this); }
    void OnDisable() { mRoots.Remove(this); }
    void Start() { UpdateScale(); }
    void Update() { UpdateScale(); }

    void UpdateScale()
    {
        float size = 2f / activeHeight;
        if (transform.localScale != new Vector3(size, size, size)) transform.localScale = new Vector3(size, size, size);
    }
}
