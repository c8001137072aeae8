using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts scenes through the example's own host code, in batch mode, with German texts and preferences of their own.</summary>
static class Play
{
    public static readonly List<string> Printed = new List<string>();
    public static void Boot(string scene, AWMatchMode.Mode? mode = null, bool batch = true, bool german = true)
    {
        PlayerPrefs.Path = Path.Combine(Path.GetTempPath(), "antwars-tests-prefs.txt");
        AWText.German = german;
        Host.BatchMode = batch; Printed.Clear(); Session.Print = Printed.Add;
        Session.Boot(scene, scene, mode);
        Session.Run(.1f);
    }
    public static string Screen => string.Join("\n", Session.Screen());
    public static T One<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
    public static AWCombatant Player => One<AWPlayer>().GetComponent<AWCombatant>();
    public static AWCombatant[] Fighters => UnityEngine.Object.FindObjectsByType<AWCombatant>();
    public static void NoErrors() => Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));

    sealed class Runner : MonoBehaviour { }
    /// <summary>Runs a check as a coroutine through the frame loop until it ends; a failed check fails the test.</summary>
    public static void Coroutine(IEnumerator check, float limit = 60)
    {
        bool done = false;
        IEnumerator Wrap() { yield return check; done = true; }
        new GameObject("Prüfung").AddComponent<Runner>().StartCoroutine(Wrap());
        for (float t = 0; !done && t < limit && Host.Errors.Count == 0; t += Session.Step) Host.Frame(Session.Step);
        NoErrors(); Assert.True(done, "the check did not finish");
    }
    /// <summary>Runs frames until the condition holds or the time is up; says whether it held.</summary>
    public static bool Until(Func<bool> condition, float seconds)
    {
        for (float t = 0; t < seconds; t += Session.Step) { if (condition()) return true; Host.Frame(Session.Step); }
        return condition();
    }

    /// <summary>Stops every bot where it stands, so that a test places the fighters itself.</summary>
    public static void HoldBots() { foreach (var bot in UnityEngine.Object.FindObjectsByType<AWBot>()) bot.enabled = false; }
    /// <summary>Clicks inside the first text on the screen that equals the given one.</summary>
    public static void Click(string text)
    {
        var hit = GUI.Drawn.First(d => d.text.Trim() == text);
        Session.Play($"click:{hit.rect.x + 4},{hit.rect.y + 4}");
    }
    public static AWCombatant Bot(int colony, string role) => Fighters.First(f => f.Team.team == colony && f.Team.role == role && !f.GetComponent<AWPlayer>());
}
