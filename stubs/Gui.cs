// Stand-in for the Unity engine (not Unity itself): immediate-mode GUI. Nothing is drawn; each
// OnGUI pass records what it would draw (kind, rect, text, colour) for the host to read.
namespace UnityEngine
{
    /// <summary>
    /// One thing drawn by the last OnGUI pass (host-side record, not engine API).
    /// </summary>
    public readonly struct GuiDraw
    {
        public readonly string kind;
        public readonly Rect rect;
        public readonly string text;
        public readonly Color color;

        internal GuiDraw(string kind, Rect rect, string text, Color color)
        {
            this.kind = kind;
            this.rect = rect;
            this.text = text;
            this.color = color;
        }
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft,
        MiddleCenter
    }

    public class GUIContent
    {
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }

        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Texture2D background;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { background = other.normal.background };
        }

        /// <summary>
        /// Height of the text at this width: lines of 1.25 × the font size, with an average glyph
        /// 0.55 × the font size wide when wrapping.
        /// </summary>
        public float CalcHeight(GUIContent content, float width)
        {
            float size = fontSize > 0 ? fontSize : 13f;
            int lines = 1;
            if (wordWrap && width > 0f)
            {
                lines = System.Math.Max(1, (int)System.Math.Ceiling(content.text.Length * size * 0.55f / width));
            }
            return lines * size * 1.25f;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { wordWrap = true };
        public GUIStyle box = new GUIStyle();
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Engine.guiDraws.Add(new GuiDraw("Label", position, text, color));
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Engine.guiDraws.Add(new GuiDraw("Box", position, content.text, color));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            Engine.guiDraws.Add(new GuiDraw("Texture", position, null, color));
        }
    }
}
