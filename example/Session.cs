// The host's part of a run: it loads the first scene as the engine's player would, runs fixed
// frames, feeds the scripted input and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Session
{
    public const float Step = 1f / 60f;
    public static Action<string> Print = Console.WriteLine;

    /// <summary>Loads firstScene, then the game's own start hooks run. mode, when given, is what requestedScene holds.</summary>
    public static void Boot(string firstScene = "Testarena", string requestedScene = null, AWMatchMode.Mode? mode = null)
    {
        Scenes.ModeScene = mode.HasValue ? requestedScene ?? firstScene : null;
        if (mode.HasValue) Scenes.ModeOverride = mode.Value;
        Host.Scenes = name => Scenes.Exists(name);
        Host.LayOut = Scenes.LayOut;
        Host.Start(firstScene);
    }

    /// <summary>Runs frames for the given seconds, or until the game quits.</summary>
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 1e-4f && !Host.QuitRequested; t += Step) Host.Frame(Step);
    }

    /// <summary>Runs an input script: KEY, KEY*S, wait:S, turn:D, click:X,Y and screen, in order.</summary>
    public static void Play(string script)
    {
        foreach (var token in (script ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (Host.QuitRequested) return;
            if (token == "screen") { foreach (var line in Screen()) Print(line); continue; }
            int colon = token.IndexOf(':');
            string verb = colon > 0 ? token.Substring(0, colon) : null, value = colon > 0 ? token.Substring(colon + 1) : null;
            if (verb == "wait") Run(Number(value));
            else if (verb == "turn")
            {
                var player = UnityEngine.Object.FindAnyObjectByType<AWPlayer>();
                Input.SetLook(Number(value) / (player ? player.lookSpeed : 1), 0); Run(Step);
            }
            else if (verb == "click")
            {
                var xy = value.Split(',');
                GUI.SetMouse(new Vector2(Number(xy[0]), Number(xy[1])), true); Run(Step); GUI.SetMouse(new Vector2(Number(xy[0]), Number(xy[1])), false); Run(.1f);
            }
            else
            {
                int star = token.IndexOf('*'); var key = (KeyCode)Enum.Parse(typeof(KeyCode), star > 0 ? token.Substring(0, star) : token, true);
                Input.SetKey(key, true);
                if (star > 0) { Run(Number(token.Substring(star + 1))); Input.SetKey(key, false); }
                else { Run(Step); Input.SetKey(key, false); Run(.1f); }
            }
        }
    }
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>Every text that the last frame's OnGUI drew, as "y x text", top to bottom.</summary>
    public static List<string> Screen() =>
        GUI.Drawn.OrderBy(d => Mathf.RoundToInt(d.rect.y)).ThenBy(d => Mathf.RoundToInt(d.rect.x))
            .Select(d => $"{Mathf.RoundToInt(d.rect.y)} {Mathf.RoundToInt(d.rect.x)} {d.text.Replace("\n", " | ")}").ToList();
}
