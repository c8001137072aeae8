/*
 * Holds a readme asset's title, icon, style sheets and sections, each with heading, text, link
 * text and URL.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class Readme : ScriptableObject {
	public StyleSheet commonStyle;
	public StyleSheet darkStyle;
	public StyleSheet lightStyle;
	public Texture2D icon;
	public string title;

	public Section[] sections;

	[Serializable]
	public class Section {
		public string heading, text, linkText, url;
	}
}
