/*
 * Checks the game start twice: as a separate dotnet process given a map, scripted input and a run
 * time, reading its printed screen text, and in-process through Play.Boot, where time must stay
 * frozen during the first class choice until it is confirmed.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start as a user runs it, and the first class choice.</summary>
public class StartTests
{
    [Fact]
    public void CommandLineOpensTheRequestedMapWithTheFirstClassChoice()
    {
        var prefs = Path.Combine(Path.GetTempPath(), "antwars-start-prefs.txt");
        // Sets the language to de, which the German screen texts asserted below depend on.
        File.WriteAllText(prefs, "ant-wars-language\tde\n");
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in new[] { typeof(Session).Assembly.Location, "--ant-wars-map", "Zuckerberg", "--input", "screen Alpha1 Alpha2 Alpha3 Return", "--seconds", ".5" }) start.ArgumentList.Add(arg);
        start.Environment["UNITY_PLAYERPREFS"] = prefs;
        using var run = Process.Start(start);
        string output = run.StandardOutput.ReadToEnd(); run.WaitForExit();
        Assert.Equal(0, run.ExitCode);
        // LastIndexOf takes the last mention of the chosen class, so the Substring check below
        // only reads output from there on.
        int choice = output.IndexOf("Fortbewegung wählen"), chosen = output.LastIndexOf("Leimspritzerin");
        Assert.True(choice >= 0 && chosen > choice, output);
        Assert.Contains("Unterstützung / Termiten", output.Substring(chosen));
    }

    [Fact]
    public void FirstClassChoiceFreezesTimeUntilConfirmed()
    {
        Play.Boot("Zuckerberg", batch: false);
        Assert.Equal(0f, Time.timeScale); Assert.Contains("Fortbewegung wählen", Play.Screen);
        // With timeScale at zero, a full second of running must leave Time.time unchanged.
        float frozen = Time.time; Session.Run(1); Assert.Equal(frozen, Time.time);
        Session.Play("Alpha1 Alpha1 Alpha2 Return");
        Assert.Equal(1f, Time.timeScale);
        Assert.Contains("Türsteherin", Play.Screen);
        Assert.Equal("Tank", Play.Player.Team.role);
    }
}
