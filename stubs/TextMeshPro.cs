// Stand-in for the Unity engine (not Unity itself): the TextMeshPro label the scripts fill.
// It keeps its text and settings; nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontStyles
    {
        Normal,
        Bold
    }

    public enum TextAlignmentOptions
    {
        Center
    }

    public enum TextOverflowModes
    {
        Overflow
    }

    public class TMP_FontAsset : Object
    {
    }

    public static class TMP_Settings
    {
        /// <summary>
        /// No TMP settings asset exists here, so there is no default font.
        /// </summary>
        public static TMP_FontAsset defaultFontAsset => null;
    }

    public class TextMeshProUGUI : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public TMP_FontAsset font;
    }
}
