// Stand-in for the Unity engine (not the engine): input that the host feeds, and an immediate-mode
// GUI that records each text with its place on the screen instead of drawing it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, Mouse0, Mouse1, Mouse2
    }
    public enum CursorLockMode { None, Locked, Confined }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        static Vector2 look;
        /// <summary>The host holds a key down or lets it go; a press lasts until it is let go.</summary>
        public static void SetKey(KeyCode key, bool down) { if (down) held.Add(key); else held.Remove(key); }
        /// <summary>The mouse movement of the coming frame, in the engine's axis units.</summary>
        public static void SetLook(float x, float y) => look = new Vector2(x, y);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        /// <summary>
        /// Only "Jump" is known here, bound to Space, and any other name gives false; Unity throws
        /// for a button that is not set up.
        /// </summary>
        public static bool GetButtonDown(string button) => button == "Jump" && GetKeyDown(KeyCode.Space);
        /// <summary>
        /// Horizontal and Vertical come back raw, only -1, 0 or 1, without the smoothing Unity's
        /// GetAxis applies, and an unknown axis gives 0 where Unity throws.
        /// </summary>
        public static float GetAxis(string axis) => axis == "Mouse X" ? look.x : axis == "Mouse Y" ? look.y : GetAxisRaw(axis);
        public static float GetAxisRaw(string axis) => axis switch
        {
            "Horizontal" => (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1 : 0) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0),
            _ => 0
        };
        internal static void EndFrame() { before.Clear(); before.UnionWith(held); look = Vector2.zero; }
        internal static void Reset() { held.Clear(); before.Clear(); look = Vector2.zero; }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 whatever the host does, while Unity reports the real window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public sealed class Event
    {
        /// <summary>
        /// One shared event that is never null, even outside OnGUI, where Unity's Event.current is
        /// null.
        /// </summary>
        public static Event current { get; } = new Event();
        /// <summary>The mouse in the coordinates of the current GUI.matrix.</summary>
        public Vector2 mousePosition => GUI.matrix.inverse.MultiplyPoint(GUI.mouse);
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUIStyleState { public Color textColor = Color.black; }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public TextClipping clipping;
        public bool wordWrap;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; alignment = other.alignment; fontStyle = other.fontStyle; clipping = other.clipping; wordWrap = other.wordWrap;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom); normal = new GUIStyleState { textColor = other.normal.textColor };
        }
        public static GUIStyle none => new GUIStyle();
        /// <summary>An estimate: a little over half the font size for each character.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 13;
            return new Vector2((content?.text?.Length ?? 0) * size * .55f + padding.left + padding.right, size * 1.3f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13, normal = { textColor = Color.white } };
    }

    /// <summary>One text that a frame's OnGUI drew, with its rect on the screen.</summary>
    public readonly struct DrawnText
    {
        public readonly Rect rect; public readonly string text;
        public DrawnText(Rect rect, string text) { this.rect = rect; this.text = text; }
    }

    public static class GUI
    {
        public static Color color = Color.white, backgroundColor = Color.white;
        public static bool enabled = true;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();
        internal static Vector2 mouse;
        static Vector2? click;
        static List<DrawnText> frame = new List<DrawnText>();
        /// <summary>The texts of the last finished frame.</summary>
        public static IReadOnlyList<DrawnText> Drawn { get; private set; } = new List<DrawnText>();
        /// <summary>The host moves the mouse; with click, the next frame's buttons get a click there.</summary>
        public static void SetMouse(Vector2 screenPoint, bool clicked) { mouse = screenPoint; click = clicked ? screenPoint : (Vector2?)null; }

        internal static void BeginFrame() => frame = new List<DrawnText>();
        internal static void EndFrame() { Drawn = frame; click = null; }
        internal static void Reset() { matrix = Matrix4x4.identity; color = backgroundColor = Color.white; enabled = true; depth = 0; }
        static Rect OnScreen(Rect r)
        {
            Vector3 a = matrix.MultiplyPoint(new Vector3(r.x, r.y)), b = matrix.MultiplyPoint(new Vector3(r.xMax, r.yMax));
            return new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
        }
        static void Record(Rect r, string text) { if (!string.IsNullOrEmpty(text)) frame.Add(new DrawnText(OnScreen(r), text)); }

        public static void Label(Rect r, string text) => Record(r, text);
        public static void Label(Rect r, string text, GUIStyle style) => Record(r, text);
        public static void Label(Rect r, GUIContent content, GUIStyle style) => Record(r, content?.text);
        public static void Box(Rect r, string text, GUIStyle style) => Record(r, text);
        public static bool Button(Rect r, string text, GUIStyle style) => Button(r, new GUIContent(text), style);
        /// <summary>True for the first enabled button whose rect holds this frame's click.</summary>
        public static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            Record(r, content?.text);
            if (!enabled || click == null || !OnScreen(r).Contains(click.Value)) return false;
            click = null; return true;
        }
        /// <summary>
        /// Texture draws do nothing and add no entry to Drawn, so only text shows up in what a
        /// frame records.
        /// </summary>
        public static void DrawTexture(Rect r, Texture image) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode) { }
        public static void DrawTexture(Rect r, Texture image, ScaleMode mode, bool alphaBlend) { }
        public static void DrawTextureWithTexCoords(Rect r, Texture image, Rect texCoords) { }
    }

    public static class GUIUtility
    {
        /// <summary>Turns the GUI by angle degrees about pivot, given in the current GUI coordinates.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivot) =>
            GUI.matrix = GUI.matrix * Matrix4x4.TRS(pivot, Quaternion.identity, Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-(Vector3)pivot, Quaternion.identity, Vector3.one);
    }
}
