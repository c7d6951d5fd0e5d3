// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIUtility): colours and matrix as state; nothing is drawn, but the
// labels and buttons of the last OnGUI pass are kept (Drawn), and a button the start presses by its text (SimulatePress) returns true
// when a pass draws it, as a click on it does on a device.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUI
    {
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static int depth;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;

        static readonly List<string> s_drawn = new List<string>();
        static string s_press;

        public static void Label(Rect position, string text) { Draw("label", text); }
        public static void Label(Rect position, string text, GUIStyle style) { Draw("label", text); }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        // The last pass's labels and buttons ("button \"TEXT\""); a press held until a pass draws a button with that text (trimmed).
        public static IList<string> Drawn { get { return s_drawn.AsReadOnly(); } }
        public static void SimulatePress(string text) { s_press = text; }
        public static bool PressPending { get { return s_press != null; } }
        internal static void BeginPass() { s_drawn.Clear(); }
        internal static void Reset() { s_drawn.Clear(); s_press = null; }

        internal static bool Draw(string kind, string text)
        {
            text = (text ?? "").Trim();
            s_drawn.Add(kind + " \"" + text + "\"");
            if (kind != "button" || text != s_press) return false;
            s_press = null;
            return true;
        }
    }

    public class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Draw("button", text); }
    }

    public sealed class GUILayoutOption { }

    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 p = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public sealed class GUIStyleState
    {
        public Color textColor = Color.black;
        public Texture2D background;
    }

    public sealed class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public bool wordWrap;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public Font font;
        public GUIStyle() { }
    }

    public sealed class Font : Object { }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }
}
