/*
 * Drives the options, mode and map menus with keys and a click. Options pause time at scale 0 and
 * put the player in a menu, Fortsetzen resumes both, and the fourth entry asks the host to quit.
 * In the mode and map menus one right arrow and Return load the next choice, with 0.1 s for the
 * load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The options, mode and map menus.</summary>
public class MenuTests
{
    [Fact]
    public void OptionsResumeByClickAndQuitByKeys()
    {
        Play.Boot("Zuckerberg");
        Session.Play("Escape");
        Assert.Contains("Optionen", Play.Screen); Assert.Equal(0f, Time.timeScale); Assert.True(Play.One<AWPlayer>().InMenu);
        Play.Click("Fortsetzen");
        Assert.Equal(1f, Time.timeScale); Assert.False(Play.One<AWPlayer>().InMenu); Assert.DoesNotContain("Fortsetzen", Play.Screen);
        Session.Play("Escape DownArrow DownArrow DownArrow Return");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void ModeMenuStartsAnotherModesScene()
    {
        Play.Boot("Zuckerberg");
        Session.Play("F1");
        Assert.Contains("Spielmodus", Play.Screen);
        Session.Play("RightArrow Return wait:.1");
        Assert.Equal("Ultimate", SceneManager.GetActiveScene().name);
        Assert.Equal(AWMatchMode.Mode.Ultimate, Play.One<AWMatchMode>().mode);
    }

    [Fact]
    public void ModeMenuOnAnExpeditionMapReloadsItInTheNewMode()
    {
        // On an expedition map the next mode, Conquest, reloads the same scene instead of another.
        Play.Boot("Wurzelkammern");
        Session.Play("F1 RightArrow Return wait:.1");
        Assert.Equal("Wurzelkammern", SceneManager.GetActiveScene().name);
        Assert.Equal(AWMatchMode.Mode.Conquest, Play.One<AWMatchMode>().mode);
        Assert.Contains("Eroberung", Play.Screen);
    }

    [Fact]
    public void MapMenuLoadsAnotherMap()
    {
        Play.Boot("Zuckerberg");
        Session.Play("F4");
        Assert.Contains("Kartenwahl", Play.Screen); Assert.Contains("Zuckerberg", Play.Screen);
        Session.Play("RightArrow Return wait:.1");
        Assert.Equal("Ultimate", SceneManager.GetActiveScene().name);
    }
}
