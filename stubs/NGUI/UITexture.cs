// Stand-in for NGUI's UITexture (NGUI 2.x): the texture reference only, no rendering.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;

    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
