// Stand-in for the Unity engine API (immediate-mode GUI: GUI, GUISkin, GUIStyle, GUIStyleState, GUIContent, Event, EventType): nothing is drawn; a button is pressed only when a test or the start presses it (GUI.Press), and label texts are kept (GUI.Labels).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown,
        MouseUp,
        Repaint,
        Layout,
        Used
    }

    public class Event
    {
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Layout;

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }

        // No font metrics: each character is taken as half the font size wide (13 when 0).
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2(content.text.Length * size * 0.5f, size);
        }
    }

    // Styles are kept by name, so a change to one is seen by the next GetStyle.
    public class GUISkin
    {
        private readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>();

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle style;
            if (!_styles.TryGetValue(styleName, out style))
                _styles[styleName] = style = new GUIStyle();
            return style;
        }
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        private static string _pressed;

        // Stand-in only: the next OnGUI's button whose text contains this is pressed, once.
        public static void Press(string text) { _pressed = text; }

        public static bool Button(Rect position, string text)
        {
            if (_pressed == null || !text.Contains(_pressed))
                return false;
            _pressed = null;
            return true;
        }

        // Stand-in only: the texts labels were drawn with, for a test to read (and clear).
        public static readonly List<string> Labels = new List<string>();

        public static void Label(Rect position, string text)
        {
            Labels.Add(text);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Labels.Add(text);
        }
    }
}
