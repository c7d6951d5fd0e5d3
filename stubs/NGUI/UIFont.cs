// Stand-in for NGUI's UIFont (NGUI 2.x): font reference state and an estimated printed size, no glyph data.
using UnityEngine;

public class UIFont : MonoBehaviour
{
    public enum SymbolStyle { None, Uncolored, Colored }

    [SerializeField] Material mMat;
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] UIFont mReplacement;
    [SerializeField] int mSize = 32;

    public UIFont replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }
    public Material material
    {
        get { return mReplacement != null ? mReplacement.material : (mAtlas != null ? mAtlas.spriteMaterial : mMat); }
        set { if (mReplacement != null) mReplacement.material = value; else mMat = value; }
    }
    public UIAtlas atlas
    {
        get { return mReplacement != null ? mReplacement.atlas : mAtlas; }
        set { if (mReplacement != null) mReplacement.atlas = value; else mAtlas = value; }
    }
    public int size
    {
        get { return mReplacement != null ? mReplacement.size : mSize; }
        set { if (mReplacement != null) mReplacement.size = value; else mSize = value; }
    }

    // Printed size in units of the font size (a label's localScale turns it into pixels).
    public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle)
    {
        return EstimatePrintedSize(text, encoding);
    }

    // Estimate: every character is half the font size wide, every line one font size high.
    internal static Vector2 EstimatePrintedSize(string text, bool encoding)
    {
        if (string.IsNullOrEmpty(text)) return Vector2.zero;
        if (encoding) text = StripEncoding(text);
        string[] lines = text.Split('\n');
        int longest = 0;
        foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
        return new Vector2(longest * 0.5f, lines.Length);
    }

    internal static string StripEncoding(string text)
    {
        return System.Text.RegularExpressions.Regex.Replace(text, @"\[([0-9a-fA-F]{6}|-)\]", "");
    }
}
