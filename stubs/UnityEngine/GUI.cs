// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, styles, Event, TextEditor), driven by the host's presses and typing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }
    public enum FocusType { Native, Keyboard, Passive }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        // Where the mouse was released, in GUI coordinates (y down from the top); zero for the host's presses.
        public Vector2 mousePosition { get; set; }
        /// <summary>
        /// Every control sees the event's own type here, whatever its id. In Unity, a control that
        /// is not the hot one can be given Ignore or Used for mouse events.
        /// </summary>
        public EventType GetTypeForControl(int controlID) => type;
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text; }
    }
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }
    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public float CalcHeight(GUIContent content, float width) => (fontSize > 0 ? fontSize : 12) + 6 + padding.top + padding.bottom;
        /// <summary>
        /// Any string gives a new default style here, and the name is ignored. Unity instead looks
        /// up a style of that name in the current skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle();
    }
    public sealed class GUILayoutOption { }

    public static class GUI
    {
        internal static string pendingPress, press, label;
        internal static List<(string label, string text)> pendingText = new List<(string, string)>(), typed = new List<(string, string)>();
        internal static int ids, seen;
        internal static Dictionary<string, int> fields = new Dictionary<string, int>();
        internal static void Clear() { pendingPress = press = label = null; pendingText.Clear(); typed.Clear(); }
        internal static void Begin() { press = pendingPress; pendingPress = null; typed.AddRange(pendingText); pendingText.Clear(); ids = seen = 0; fields.Clear(); }
        internal static void End()
        {
            if (press != null) EngineHost.Output.WriteLine("[GUI] no button \"" + press + "\"");
            foreach (var t in typed) EngineHost.Output.WriteLine("[GUI] no text field for \"" + t.text + "\"");
            press = null; typed.Clear();
        }
        // "LABEL#N" names the N-th button labelled LABEL, or the N-th text field after a label LABEL, in a frame.
        static string Want(string name, out int nth)
        {
            int hash = name.LastIndexOf('#');
            if (hash >= 0 && int.TryParse(name.Substring(hash + 1), out nth)) return name.Substring(0, hash);
            nth = 1; return name;
        }
        internal static bool Pressed(string text)
        {
            if (press == null || Want(press, out int nth) != text || ++seen < nth) return false;
            press = null; return true;
        }
        internal static string Field(string text)
        {
            string at = label ?? "";
            int n = fields[at] = (fields.TryGetValue(at, out int c) ? c : 0) + 1;
            int i = typed.FindIndex(t => t.label == null || (Want(t.label, out int nth) == at && nth == n));
            if (i < 0) return text;
            text = typed[i].text; typed.RemoveAt(i); return text;
        }
        public static Color backgroundColor { get; set; } = Color.white;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;
        public delegate void WindowFunction(int id);
        public static void Box(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// The rectangle is ignored. True comes only from a host press whose label matches this
        /// text, not from a mouse click inside the rectangle as in Unity.
        /// </summary>
        public static bool Button(Rect position, string text) => Pressed(text);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Pressed(content?.text);
        public static void DragWindow() { }
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style)
        {
            int i = press == null ? -1 : Array.FindIndex(content, c => c?.text == press);
            if (i < 0) return selected;
            press = null; return i;
        }
    }

    public static class GUILayout
    {
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Label(string text, params GUILayoutOption[] options) => GUI.label = text;
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Pressed(text);
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.Field(text);
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        /// <summary>
        /// The window function runs once, and the rectangle comes back unchanged. Unity can resize
        /// the rectangle to fit the laid-out contents and move it by dragging.
        /// </summary>
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { func(id); return screenRect; }
    }
    /// <summary>
    /// This is always the same 1-by-1 rectangle at the origin, not the rectangle of the last layout
    /// control as in Unity.
    /// </summary>
    public static class GUILayoutUtility { public static Rect GetLastRect() => new Rect(0, 0, 1, 1); }
    public static class GUIUtility { public static int GetControlID(FocusType focus) => ++GUI.ids; }

    public class TextEditor
    {
        public GUIContent content = new GUIContent("");
        public void SelectAll() { }
        public void ReplaceSelection(string replace) => content.text = replace;
        public void Copy() => EngineHost.Clipboard = content.text;
    }
}
