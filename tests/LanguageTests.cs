/*
 * Boots Zuckerberg in English and checks the map and key hints, an attack message and the options
 * menu, then picks German with two down arrows and Return; the texts must switch and the choice be
 * stored as "de" under the language key.
 */
using UnityEngine;
using Xunit;

/// <summary>English texts from the phrase table, and the language choice in the options.</summary>
public class LanguageTests
{
    [Fact]
    public void EnglishScreensAndTheChoiceOfGerman()
    {
        Play.Boot("Zuckerberg", german: false);
        Assert.Contains("Sugar Hill · Hold Sugar Hill to gain round progress.", Play.Screen);
        Assert.Contains("F1 mode · F3 class · F4 map · Esc options", Play.Screen);
        Session.Play("Mouse0");
        Assert.Contains("No enemy in reach", Play.Screen);
        Session.Play("Escape");
        Assert.Contains("Options", Play.Screen); Assert.Contains("Resume", Play.Screen); Assert.Contains("English  ✓", Play.Screen); Assert.Contains("Quit game", Play.Screen);
        Session.Play("DownArrow DownArrow Return");
        Assert.True(AWText.German);
        Assert.Contains("Optionen", Play.Screen); Assert.Contains("Fortsetzen", Play.Screen); Assert.Contains("Deutsch  ✓", Play.Screen);
        PlayerPrefs.Path = PlayerPrefs.Path;
        Assert.Equal("de", PlayerPrefs.GetString("ant-wars-language", "en"));
    }
}
