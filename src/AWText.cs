/*
 * Translates German UI source strings into English at draw time unless German is selected, and
 * wraps IMGUI labels, boxes and buttons so every caption passes through that translation. The
 * choice persists in PlayerPrefs, and the phrase table loads on first use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public static class AWText
{
	const string LanguagePreference = "ant-wars-language";
	static Dictionary<string, string> phrases;
	static Regex patterns;
	static readonly Dictionary<string, string> cache = new Dictionary<string, string>(System.StringComparer.Ordinal);
	static bool german = PlayerPrefs.GetString(LanguagePreference, "en") == "de";

	public static bool German
	{
		get => german;
		set { german = value; PlayerPrefs.SetString(LanguagePreference, value ? "de" : "en"); PlayerPrefs.Save(); }
	}

	static void ReadPhrases()
	{
		phrases = new Dictionary<string, string>(System.StringComparer.Ordinal);
		var asset = Resources.Load<TextAsset>("AntWarsLanguage");
		if (!asset) return;
		foreach (var line in asset.text.Split('\n'))
		{
			int split = line.IndexOf('|');
			// Each line is key|value; a key needs at least one character, later duplicates
			// overwrite, and a trailing carriage return is dropped.
			if (split > 0) phrases[line.Substring(0, split)] = line.Substring(split + 1).TrimEnd('\r');
		}
		// Longest keys first, so a longer phrase wins over a shorter one inside it; the
		// lookarounds stop matches within a word or number.
		var alternatives = string.Join("|", phrases.Keys.OrderByDescending(k => k.Length).Select(Regex.Escape));
		if (phrases.Count > 0) patterns = new Regex("(?<![\\p{L}\\p{N}])(?:" + alternatives + ")(?![\\p{L}\\p{N}])", RegexOptions.Compiled);
	}

	public static string T(string source)
	{
		if (German || string.IsNullOrEmpty(source)) return source;
		if (phrases == null) ReadPhrases();
		// Whole-string matches come first, then the cache; with an empty or missing table the text
		// comes back unchanged.
		if (phrases.TryGetValue(source, out string known) || cache.TryGetValue(source, out known)) return known;
		if (patterns == null) return source;
		string translated = patterns.Replace(source, m => phrases[m.Value]);
		// The cache is emptied at 1024 entries rather than evicting single items.
		if (cache.Count >= 1024) cache.Clear();
		return cache[source] = translated;
	}

	public static void Label(Rect rect, string value) => GUI.Label(rect, T(value));
	public static void Label(Rect rect, string value, GUIStyle style) => GUI.Label(rect, T(value), style);
	public static void Box(Rect rect, string value)
	{
		AWUi.Panel(rect);
		// Boxes taller than 60 show a gold 15-point heading near the top; shorter ones centre the
		// text at 13 points.
		bool slim = rect.height > 60f;
		GUI.Label(slim ? new Rect(rect.x, rect.y + 7f, rect.width, 22f) : rect, T(value),
			AWUi.Style(slim ? 15 : 13, TextAnchor.MiddleCenter, slim ? AWUi.Gold : AWUi.Bright));
	}
	public static void Box(Rect rect, string value, GUIStyle style) => GUI.Box(rect, T(value), style);
	public static bool Button(Rect rect, string value)
	{
		bool hot = GUI.enabled && rect.Contains(Event.current.mousePosition);
		var tint = GUI.backgroundColor; var row = hot ? new Color(0.19f, 0.27f, 0.27f, 0.97f) : AWUi.Row;
		// A background tint other than white or gray is blended 38 % into the row colour.
		if (tint != Color.white && tint != Color.gray) row = Color.Lerp(row, new Color(tint.r, tint.g, tint.b, 0.97f), 0.38f);
		AWUi.Fill(rect, row);
		GUI.Label(rect, T(value), AWUi.Style(15, TextAnchor.MiddleCenter, GUI.enabled ? AWUi.Bright : AWUi.Dim));
		// An invisible button over the drawn row reports the click.
		return GUI.Button(rect, GUIContent.none, GUIStyle.none);
	}
	public static bool Button(Rect rect, string value, GUIStyle style) => GUI.Button(rect, T(value), style);
}
