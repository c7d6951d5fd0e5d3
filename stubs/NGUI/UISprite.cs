// Stand-in for NGUI's UISprite and UIFilledSprite (NGUI 2.x): atlas, sprite name, type and fill state, no rendering.
using UnityEngine;

public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;
    [SerializeField] Type mType = Type.Simple;
    [SerializeField] float mFillAmount = 1f;
    [SerializeField] bool mInvert;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
    public virtual Type type { get { return mType; } set { mType = value; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
    public bool invert { get { return mInvert; } set { mInvert = value; } }

    public UIAtlas.Sprite GetAtlasSprite()
    {
        return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
    }

    public override Material material
    {
        get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
        // Assigning a material does nothing here, while NGUI's UISprite throws
        // NotImplementedException.
        set { }
    }

    public override Texture mainTexture
    {
        get { Material m = material; return m != null ? m.mainTexture : null; }
        set { }
    }

    // The sprite's outer rectangle in texture coordinates (the atlas keeps it in pixels).
    public Rect outerUV
    {
        get
        {
            UIAtlas.Sprite s = GetAtlasSprite();
            if (s == null) return new Rect(0f, 0f, 0f, 0f);
            Texture tex = mainTexture;
            if (tex == null || tex.width <= 0 || tex.height <= 0) return s.outer;
            // The outer rect is always taken as pixels here. An NGUI atlas may already keep it in
            // texture coordinates and then uses it as is.
            Rect r = s.outer;
            return new Rect(r.x / tex.width, r.y / tex.height, r.width / tex.width, r.height / tex.height);
        }
    }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UIAtlas.Sprite s = GetAtlasSprite();
        if (s == null || s.outer.width <= 0f || s.outer.height <= 0f || type == Type.Sliced || type == Type.Tiled) return;
        float px = mAtlas.pixelSize;
        transform.localScale = new Vector3(Mathf.RoundToInt(s.outer.width * px), Mathf.RoundToInt(s.outer.height * px), 1f);
    }
}

public class UIFilledSprite : UISprite
{
    public override Type type { get { return Type.Filled; } set { } }
}
