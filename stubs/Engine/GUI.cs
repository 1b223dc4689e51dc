// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI draw calls recorded in EngineHost.GuiRecord, GUIStyle, GUISkin, GUITexture, GUIText.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft, LowerLeft }

    /// <summary>Draws nothing: each call adds a line to EngineHost.GuiRecord; Button answers presses queued by EngineHost.Click.</summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color backgroundColor { get; set; } = Color.white;

        public static void Label(Rect position, string text, GUIStyle style) { EngineHost.GuiRecord.Add("Label: " + text); }

        public static bool Button(Rect position, string text) { return Button(position, text, null); }
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            EngineHost.GuiRecord.Add("Button: " + text);
            return EngineHost.TakeClick(text);
        }

        /// <summary>
        /// The returned string is always the text passed in, so typed input never reaches the
        /// caller, unlike Unity, where TextField returns the text as the user has edited it.
        /// </summary>
        public static string TextField(Rect position, string text)
        {
            EngineHost.GuiRecord.Add("TextField: " + text);
            return text;
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            EngineHost.GuiRecord.Add("Window: " + text);
            func(id);
            return clientRect;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { normal = new GUIStyleState(); }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor };
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
        }
        public GUIStyleState normal { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle window { get; set; } = new GUIStyle();
    }

    /// <summary>A screen-space image: keeps its texture, pixel rectangle and colour.</summary>
    public class GUITexture : Behaviour
    {
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    /// <summary>A screen-space text: keeps its text and material.</summary>
    public class GUIText : Behaviour
    {
        Material _material;
        public string text { get; set; } = "";
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }
}
