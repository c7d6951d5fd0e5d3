// Stand-in for NGUI's UILabel (NGUI 2.x): text and colour state with an estimated printed size, no rendering.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] UIFont mFont;
    [SerializeField] string mText = "";
    [SerializeField] bool mEncoding = true;
    [SerializeField] bool mShrinkToFit;
    [SerializeField] int mMaxLineWidth;
    [SerializeField] int mMaxLineCount;
    [SerializeField] Color mEffectColor = Color.black;
    [SerializeField] UIFont.SymbolStyle mSymbols = UIFont.SymbolStyle.Uncolored;

    public UIFont font { get { return mFont; } set { mFont = value; } }
    public string text { get { return mText; } set { mText = value ?? ""; } }
    /// <summary>
    /// NGUI wraps this text to lineWidth and maxLineCount. Here it is the raw text, so those limits
    /// have no effect on size.
    /// </summary>
    public string processedText { get { return mText; } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
    public UIFont.SymbolStyle symbolStyle { get { return mSymbols; } set { mSymbols = value; } }
    public bool shrinkToFit { get { return mShrinkToFit; } set { mShrinkToFit = value; } }
    public int lineWidth { get { return mMaxLineWidth; } set { mMaxLineWidth = value; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = Mathf.Max(value, 0); } }
    public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }

    /// <summary>
    /// The setter does nothing here, while NGUI's throws NotImplementedException.
    /// </summary>
    public override Material material { get { return mFont != null ? mFont.material : null; } set { } }
    public override Texture mainTexture { get { Material m = material; return m != null ? m.mainTexture : null; } set { } }

    public override Vector2 relativeSize
    {
        get
        {
            if (string.IsNullOrEmpty(mText)) return Vector2.one;
            Vector2 size = mFont != null ? mFont.CalculatePrintedSize(processedText, mEncoding, mSymbols) : UIFont.EstimatePrintedSize(processedText, mEncoding);
            size.y = Mathf.Max(size.y, 1f);
            return size;
        }
    }
}
