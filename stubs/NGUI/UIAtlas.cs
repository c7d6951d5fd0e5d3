// Stand-in for NGUI's UIAtlas (NGUI 2.x): sprite list, material and pixel size state; no art is packed.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [System.Serializable]
    public class Sprite
    {
        public string name = "Unity Bug";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
        public Rect inner = new Rect(0f, 0f, 1f, 1f);
    }

    [SerializeField] Material material;
    [SerializeField] List<Sprite> sprites = new List<Sprite>();
    [SerializeField] float mPixelSize = 1f;
    [SerializeField] UIAtlas mReplacement;

    public Material spriteMaterial
    {
        get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
        set { if (mReplacement != null) mReplacement.spriteMaterial = value; else material = value; }
    }
    public List<Sprite> spriteList
    {
        get { return mReplacement != null ? mReplacement.spriteList : sprites; }
        set { if (mReplacement != null) mReplacement.spriteList = value; else sprites = value; }
    }
    public float pixelSize
    {
        get { return mReplacement != null ? mReplacement.pixelSize : mPixelSize; }
        set { if (mReplacement != null) mReplacement.pixelSize = value; else mPixelSize = value; }
    }
    public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }

    // An atlas without sprite data (missing art) answers every name with a blank sprite.
    public Sprite GetSprite(string name)
    {
        if (mReplacement != null) return mReplacement.GetSprite(name);
        if (string.IsNullOrEmpty(name)) return null;
        // NGUI gives null for any name it does not hold, even when the list is empty. Only this
        // stub makes up a sprite.
        if (sprites == null || sprites.Count == 0)
        {
            Sprite blank = new Sprite();
            blank.name = name;
            return blank;
        }
        foreach (Sprite s in sprites)
            if (s != null && s.name == name) return s;
        return null;
    }
}
