// Stand-in for the Unity engine (not the engine itself): immediate-mode GUI. Nothing is drawn;
// each label of a repaint is recorded with its text and its rectangle in screen pixels.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Clip = 1 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        /// <summary>
        /// A new empty content is made each time this is read, unlike Unity, which keeps one shared
        /// instance.
        /// </summary>
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText = true;
        public TextClipping clipping;
        public RectOffset border = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        /// <summary>Estimated from the text's length: a character is 0.55 of the font size wide.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : font ? font.fontSize : 13;
            return new Vector2(Mathf.Ceil((content.text ?? "").Length * size * .55f), Mathf.Ceil(size * 1.3f));
        }
        /// <summary>
        /// Only the text is recorded, through GUI.Record and so only in a repaint; no background or
        /// image is drawn, unlike Unity, whose GUIStyle.Draw renders the style's background and
        /// content.
        /// </summary>
        public void Draw(Rect position, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            if (!string.IsNullOrEmpty(content.text)) GUI.Record(position, content.text, this);
        }
    }

    /// <summary>One label that a repaint drew: its text and its rectangle in screen pixels.</summary>
    public struct DrawnLabel
    {
        public string Text;
        public Rect Rect;
        public Color Color;
    }

    public static class GUI
    {
        static readonly List<DrawnLabel> drawn = new List<DrawnLabel>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>The labels of the last repaint, in the order they were drawn.</summary>
        public static IReadOnlyList<DrawnLabel> Drawn => drawn.ToArray();
        internal static void BeginRepaint() => drawn.Clear();
        internal static void Record(Rect r, string text, GUIStyle style)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint || string.IsNullOrEmpty(text)) return;
            // The rectangle's corners go through the matrix; the label covers their bounding box.
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var corner in new[] { new Vector3(r.x, r.y, 0), new Vector3(r.xMax, r.y, 0), new Vector3(r.x, r.yMax, 0), new Vector3(r.xMax, r.yMax, 0) })
            {
                var p = matrix.MultiplyPoint3x4(corner);
                minX = Math.Min(minX, p.x); minY = Math.Min(minY, p.y); maxX = Math.Max(maxX, p.x); maxY = Math.Max(maxY, p.y);
            }
            drawn.Add(new DrawnLabel { Text = text, Rect = new Rect(minX, minY, maxX - minX, maxY - minY), Color = style.normal.textColor });
        }
        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text, style);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record(position, content.text, style);
        /// <summary>
        /// These texture calls draw and record nothing, unlike Unity, which draws the image, so no
        /// texture ever shows in GUI.Drawn.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Used = 12 }

    public class Event
    {
        static readonly List<Event> queued = new List<Event>();
        public static Event current { get; internal set; }
        public EventType type;
        public Vector2 mousePosition;
        public int button;
        public KeyCode keyCode;
        public void Use() => type = EventType.Used;
        internal static void Queue(Event e) => queued.Add(e);
        internal static Event[] TakeQueued() { var all = queued.ToArray(); queued.Clear(); return all; }
    }
}
