using System.Collections;
using Xunit;

/// <summary>The game's own checks of bites, walls, door and dung-beetle tanks, workers and ant roads.</summary>
public class EngineChecks
{
    // The checks run as the game runs them: without worker swarms, which Workers switches on for itself.
    static void Check(IEnumerator check)
    {
        Play.Boot("Zuckerberg"); AWWorkers.Enabled = false;
        try { Play.Coroutine(check); } finally { AWWorkers.Enabled = true; }
    }
    [Fact] public void CombatDuration() => Check(AWParityChecks.CombatDuration());
    [Fact] public void Tanks() => Check(AWParityChecks.Tanks());
    [Fact] public void Workers() => Check(AWParityChecks.Workers());
}
