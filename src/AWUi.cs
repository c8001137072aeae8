/*
 * Draws the game's immediate-mode interface from flat rectangles, rotated lines and cached label
 * styles. Begin scales the GUI matrix so layouts are written for a 720-pixel-high screen and
 * publishes the virtual width and height in W and H; End restores the matrix, so calls must be
 * paired and not nested. Dialog, RowButton and the glyphs build on Fill, Stroke and Style, and
 * text passes through AWText.T.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AWUi
{
	public static readonly Color Ink = new Color(0.085f, 0.125f, 0.125f, 0.90f);
	public static readonly Color Deep = new Color(0.045f, 0.075f, 0.075f, 0.94f);
	public static readonly Color Row = new Color(0.14f, 0.20f, 0.20f, 0.95f);
	public static readonly Color Line = new Color(0.62f, 0.70f, 0.66f, 0.45f);
	public static readonly Color Gold = new Color(0.93f, 0.8f, 0.5f);
	public static readonly Color Sky = new Color(0.47f, 0.78f, 0.95f);
	public static readonly Color Bright = new Color(0.91f, 0.93f, 0.89f);
	public static readonly Color Dim = new Color(0.66f, 0.73f, 0.7f);
	public static readonly Color Good = new Color(0.8f, 0.86f, 0.48f);
	public static readonly Color Warn = new Color(0.98f, 0.7f, 0.3f);
	public static readonly Color Bad = new Color(0.96f, 0.38f, 0.32f);

	/// <summary>
	/// Caching by a packed integer key lets every frame reuse the same GUIStyle objects.
	/// </summary>
	static readonly Dictionary<int, GUIStyle> styles = new Dictionary<int, GUIStyle>();
	static Matrix4x4 saved;
	public static float W, H;

	public static void Begin()
	{
		saved = GUI.matrix;
		// Scale follows screen height, clamped to 0.6–3; a 2560×1440 screen gives s = 2, W = 1280
		// and H = 720.
		float s = Mathf.Clamp(Screen.height / 720f, 0.6f, 3f);
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(s, s, 1));
		W = Screen.width / s; H = Screen.height / s;
	}

	public static void End() => GUI.matrix = saved;

	public static GUIStyle Style(int size, TextAnchor anchor, Color color, bool bold = false)
	{
		// The key packs size, anchor, bold and rounded colour channels; colours that round alike
		// reuse the first style made for them.
		int key = size * 4096 + (int)anchor * 128 + (bold ? 64 : 0) + Mathf.RoundToInt(color.r * 7) * 8
			+ Mathf.RoundToInt(color.g * 7) + Mathf.RoundToInt(color.b * 251) * 100000;
		if (styles.TryGetValue(key, out var found)) return found;
		// Copies the current skin's label with no wrapping, overflow clipping and zero padding, so
		// the rect alone places the text.
		var style = new GUIStyle(GUI.skin.label) { fontSize = size, alignment = anchor,
			fontStyle = bold ? FontStyle.Bold : FontStyle.Normal, wordWrap = false, clipping = TextClipping.Overflow };
		style.normal.textColor = color;
		style.padding = new RectOffset(0, 0, 0, 0);
		return styles[key] = style;
	}

	public static void Fill(Rect r, Color color)
	{
		// GUI.color is restored afterwards so later drawing keeps its tint.
		var previous = GUI.color; GUI.color = color;
		GUI.DrawTexture(r, Texture2D.whiteTexture);
		GUI.color = previous;
	}

	public static void Panel(Rect r, bool line = true)
	{
		Fill(r, Ink);
		if (line) Fill(new Rect(r.x, r.yMax - 1, r.width, 1), Line);
	}

	public static void Text(Rect r, string text, int size, Color color, TextAnchor anchor = TextAnchor.MiddleLeft, bool bold = false)
		=> GUI.Label(r, AWText.T(text), Style(size, anchor, color, bold));

	public static void Stroke(Vector2 a, Vector2 b, Color color, float width = 2f)
	{
		var d = b - a;
		// Segments shorter than 0.1 are skipped.
		if (d.sqrMagnitude < 0.01f) return;
		var saved = GUI.matrix; var prev = GUI.color; GUI.color = color;
		// Rotating around a lays a horizontal rect of length |d| along the segment; matrix and
		// colour are restored afterwards.
		GUIUtility.RotateAroundPivot(Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg, a);
		GUI.DrawTexture(new Rect(a.x, a.y - width * 0.5f, d.magnitude, width), Texture2D.whiteTexture);
		GUI.matrix = saved; GUI.color = prev;
	}

	public static void Poly(Color color, float width, bool closed, params Vector2[] p)
	{
		for (int i = 0; i + 1 < p.Length; i++) Stroke(p[i], p[i + 1], color, width);
		// The closing segment needs three or more points.
		if (closed && p.Length > 2) Stroke(p[p.Length - 1], p[0], color, width);
	}

	public static void Hexagon(Vector2 c, float r, Color color, float width = 2f)
	{
		var p = new Vector2[6];
		// Vertices start at 30 degrees and step 60, so two point straight up and down and the left
		// and right sides are vertical.
		for (int i = 0; i < 6; i++) { float a = 30f * Mathf.Deg2Rad + i * Mathf.PI / 3; p[i] = c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r; }
		Poly(color, width, true, p);
	}

	public enum Glyph { Jaw, Shield, Heal, Dash, Burst, Target, Pack }

	public static void Draw(Glyph glyph, Vector2 c, float s, Color color)
	{
		// Glyph coordinates run roughly from -1 to 1, scaled by s around c; strokes are at least 2
		// wide.
		Vector2 Map(float x, float y) => c + new Vector2(x, y) * s;
		float w = Mathf.Max(2f, s * 0.16f);
		switch (glyph)
		{
		case Glyph.Jaw:
			Poly(color, w, false, Map(-1, -0.7f), Map(-0.75f, 0.6f), Map(0, -0.1f), Map(0.75f, 0.6f), Map(1, -0.7f));
			break;
		case Glyph.Shield:
			Poly(color, w, true, Map(0, -1), Map(0.85f, -0.6f), Map(0.7f, 0.35f), Map(0, 1), Map(-0.7f, 0.35f), Map(-0.85f, -0.6f));
			Poly(color, w, false, Map(-0.35f, 0), Map(-0.05f, 0.3f), Map(0.4f, -0.3f));
			break;
		case Glyph.Heal:
			Stroke(Map(-0.85f, 0), Map(0.85f, 0), color, w * 1.6f); Stroke(Map(0, -0.85f), Map(0, 0.85f), color, w * 1.6f);
			break;
		case Glyph.Dash:
			Poly(color, w, false, Map(-0.9f, -0.7f), Map(-0.2f, 0), Map(-0.9f, 0.7f));
			Poly(color, w, false, Map(0.05f, -0.7f), Map(0.75f, 0), Map(0.05f, 0.7f));
			break;
		case Glyph.Burst:
			// Four lines through the centre at 45-degree steps make an eight-pointed star.
			for (int i = 0; i < 4; i++)
			{
				float a = i * Mathf.PI / 4; var d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
				Stroke(c - d * s * 0.95f, c + d * s * 0.95f, color, w * 0.8f);
			}
			break;
		case Glyph.Target:
			Hexagon(c, s * 0.8f, color, w * 0.8f);
			Stroke(Map(-1.1f, 0), Map(-0.35f, 0), color, w * 0.8f); Stroke(Map(0.35f, 0), Map(1.1f, 0), color, w * 0.8f);
			Stroke(Map(0, -1.1f), Map(0, -0.35f), color, w * 0.8f); Stroke(Map(0, 0.35f), Map(0, 1.1f), color, w * 0.8f);
			break;
		// Pack, and any glyph without its own case, uses this shape.
		default:
			Poly(color, w, true, Map(-0.8f, -0.3f), Map(0.8f, -0.3f), Map(0.6f, 0.9f), Map(-0.6f, 0.9f));
			Poly(color, w, false, Map(-0.4f, -0.3f), Map(-0.3f, -0.9f), Map(0.3f, -0.9f), Map(0.4f, -0.3f));
			break;
		}
	}

	public static Color RoleColor(string role) => role switch
	{
		"Tank" => new Color(0.37f, 0.72f, 0.92f),
		"Support" => new Color(0.45f, 0.83f, 0.59f),
		"Rocket" or "Grenade" => new Color(0.98f, 0.68f, 0.33f),
		_ => new Color(0.97f, 0.51f, 0.33f)
	};

	public static Glyph RoleGlyph(string role) => role switch
	{
		"Tank" => Glyph.Shield, "Support" => Glyph.Heal, "Rocket" => Glyph.Target, "Grenade" => Glyph.Burst, _ => Glyph.Jaw
	};

	public static Rect Dialog(string heading, float width, float height, string hint = null)
	{
		// The whole virtual screen is dimmed first, so W and H must already be set by Begin.
		Fill(new Rect(0, 0, W, H), new Color(0.03f, 0.05f, 0.05f, 0.72f));
		var dialog = new Rect((W - width) * 0.5f, (H - height) * 0.5f, width, height);
		Fill(dialog, new Color(0.085f, 0.125f, 0.125f, 0.97f));
		Fill(new Rect(dialog.x, dialog.y, dialog.width, 1), Line);
		Fill(new Rect(dialog.x, dialog.yMax - 1, dialog.width, 1), Line);
		Text(new Rect(dialog.x, dialog.y + 16, dialog.width, 28), heading, 19, Gold, TextAnchor.MiddleCenter);
		if (hint != null) Text(new Rect(dialog.x, dialog.yMax - 36, dialog.width, 20), hint, 12, Bright, TextAnchor.MiddleCenter);
		return dialog;
	}

	public static bool RowButton(Rect r, string text, bool selected)
	{
		bool hot = r.Contains(Event.current.mousePosition);
		// Selected overrides hover, which overrides the plain row colour.
		Fill(r, selected ? new Color(0.42f, 0.39f, 0.26f, 0.97f) : hot ? new Color(0.19f, 0.27f, 0.27f, 0.97f) : Row);
		Text(r, text, 14, selected ? Gold : Bright, TextAnchor.MiddleCenter, selected);
		return GUI.Button(r, GUIContent.none, GUIStyle.none);
	}
}
