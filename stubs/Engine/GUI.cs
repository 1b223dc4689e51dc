// Stand-in for Unity's immediate-mode GUI (UnityEngine): GUI draw calls recorded in EngineHost.GuiRecord, GUIStyle, GUISkin, GUITexture, GUIText.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>Draws nothing: each call adds a line to EngineHost.GuiRecord; Button answers presses queued by EngineHost.Click.</summary>
    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin _skin;
        public static GUISkin skin { get { return _skin ?? (_skin = new GUISkin()); } set { _skin = value; } }
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) { Label(position, text, skin.label); }
        public static void Label(Rect position, string text, GUIStyle style) { EngineHost.GuiRecord.Add("Label: " + text); }
        public static void Box(Rect position, string text) { Box(position, text, skin.box); }
        public static void Box(Rect position, string text, GUIStyle style) { EngineHost.GuiRecord.Add("Box: " + text); }
        public static void DrawTexture(Rect position, Texture image) { EngineHost.GuiRecord.Add("Texture: " + (image ? image.name : "")); }

        public static bool Button(Rect position, string text) { return Button(position, text, skin.button); }
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            EngineHost.GuiRecord.Add("Button: " + text);
            return EngineHost.TakeClick(text);
        }

        public static string TextField(Rect position, string text) { return TextField(position, text, skin.textField); }
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            EngineHost.GuiRecord.Add("TextField: " + text);
            return text;
        }

        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text) { return ModalWindow(id, clientRect, func, text, skin.window); }
        public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { return Window(id, clientRect, func, text, style); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return Window(id, clientRect, func, text, skin.window); }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            EngineHost.GuiRecord.Add("Window: " + text);
            func(id);
            return clientRect;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { normal = new GUIStyleState(); }
        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
            name = other.name;
            font = other.font;
            fontSize = other.fontSize;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
        }
        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
    }

    public class GUISkin : Object
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
        public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
        public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
        public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
    }

    /// <summary>A screen-space image: keeps its texture, pixel rectangle and colour.</summary>
    public class GUITexture : Behaviour
    {
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
    }

    /// <summary>A screen-space text: keeps its text, font and material.</summary>
    public class GUIText : Behaviour
    {
        Material _material;
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
        public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
    }
}
