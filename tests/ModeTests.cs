/*
 * Plays control point, payload, Ultimate and colony build-up. Foe stops the bots, moves the other
 * fighters to z 38 and puts a tank of 10000 health 1.5 units before the player, so every swing
 * lands and the foe never dies; it needs a booted scene.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Control point, Ultimate and colony build-up, played through the game's classes.</summary>
public class ModeTests
{
    [Fact]
    public void LoneColonyCapturesAndWinsTheControlPoint()
    {
        Play.Boot("Zuckerberg"); Play.HoldBots();
        // winSeconds cut to 6; teams go to x -20 and 20, and the player alone stands on the point.
        var point = Play.One<AWControlPoint>(); point.winSeconds = 6;
        foreach (var f in Play.Fighters) f.SetSpawn(new Vector3(f.Team.team == 1 ? -20 : 20, .5f, f.transform.position.z));
        Play.Player.SetSpawn(point.transform.position + Vector3.up * .5f);
        // Capture shows at captureSeconds minus 0.2 and holding at plus 0.2; no win at
        // captureSeconds plus winSeconds minus 0.3, a win 0.7 past it.
        Session.Run(point.captureSeconds - .2f); Assert.Contains("Einnahme", Play.Screen);
        Session.Run(.4f); Assert.Contains("Ameisen hält den Punkt", Play.Screen);
        Session.Run(point.winSeconds - .5f); Assert.DoesNotContain("gewinnt", Play.Screen);
        Session.Run(1); Assert.Contains("Ameisen gewinnt!", Play.Screen);
    }

    [Fact]
    public void TwoColoniesOnThePointKeepItNeutral()
    {
        Play.Boot("Zuckerberg"); Play.HoldBots();
        var point = Play.One<AWControlPoint>();
        Play.Player.SetSpawn(point.transform.position + Vector3.up * .5f);
        Play.Bot(2, "Tank").SetSpawn(point.transform.position + new Vector3(2, .5f, 0));
        // Player and tank 2 apart on the point for twice the capture time keep it neutral.
        Session.Run(point.captureSeconds * 2);
        Assert.Contains("Punkt neutral", Play.Screen);
    }

    [Fact]
    public void PayloadOfFourColoniesLaysALaneForEach()
    {
        Play.Boot("Lichtung", AWMatchMode.Mode.Payload);
        // Four colonies on Lichtung lay four lanes named Nektar-Raupe, and booting logs no error.
        Play.NoErrors(); Assert.Equal(4, Object.FindObjectsByType<Transform>().Count(t => t.name.StartsWith("Nektar-Raupe")));
    }

    static AWCombatant Foe()
    {
        Play.HoldBots(); var player = Play.Player;
        foreach (var f in Play.Fighters.Where(f => f != player)) f.SetSpawn(new Vector3(0, .5f, 38));
        var foe = Play.Bot(2, "Tank"); foe.maxHealth = foe.health = 10000;
        foe.SetSpawn(player.transform.position + player.transform.forward * 1.5f);
        return foe;
    }

    [Fact]
    public void UltimateChargesByFightingAndHitsNearbyEnemies()
    {
        Play.Boot("Ultimate"); var player = Play.Player; var foe = Foe();
        // One hit charges part of the ultimate, shown to a whole percent; Q before full only
        // reports it.
        Session.Play("Mouse0 Q");
        Assert.True(player.ultimateCharge > 0 && player.ultimateCharge < 100);
        Assert.Contains($"Ultimativ {player.ultimateCharge:0}% geladen", Play.Screen);
        // Up to 12 hits 0.8 s apart fill it; then Q deals 95 to the foe and empties the charge.
        for (int i = 0; i < 12 && player.ultimateCharge < 100; i++) Session.Play("Mouse0 wait:.8");
        Assert.Equal(100, player.ultimateCharge);
        float before = foe.health;
        Session.Play("Q");
        Assert.Equal(before - 95, foe.health, 1); Assert.Equal(0, player.ultimateCharge);
        Assert.Contains("ULTIMATE · 1 Gegner getroffen", Play.Screen);
    }

    [Fact]
    public void UltimateChargesInThatModeOnly()
    {
        // Outside Ultimate hits land but charge nothing.
        Play.Boot("Zuckerberg"); var player = Play.Player; var foe = Foe();
        Session.Play("Mouse0");
        Assert.True(foe.health < foe.maxHealth); Assert.Equal(0, player.ultimateCharge);
        Session.Play("Q");
        Assert.Contains("Ultimates gibt es nur im Modus Ultimate", Play.Screen);
    }

    [Fact]
    public void ColonySugarBuysAnAcidTurret()
    {
        Play.Boot("Kolonie"); Play.HoldBots(); var player = Play.Player;
        player.SetSpawn(new Vector3(0, .5f, 0));
        // F away from sugar and B without 30 sugar report their lack; three crumbs give 10 each,
        // 30 in stock, and three fewer food objects.
        Session.Play("F"); Assert.Contains("Kein Zucker in Reichweite", Play.Screen);
        Session.Play("B"); Assert.Contains("30 Zucker nötig · F sammelt Zucker ein", Play.Screen);
        var crumbs = Object.FindObjectsByType<AWFood>();
        for (int i = 0; i < 3; i++) { player.SetSpawn(crumbs[i].transform.position + new Vector3(1, .2f, 0)); Session.Play("F"); }
        Assert.Contains("+10 Zucker · Vorrat 30", Play.Screen);
        Assert.Equal(crumbs.Length - 3, Object.FindObjectsByType<AWFood>().Length);
        // B spends the 30 on the acid turret, leaving 0, and the tank 8 units off must be hit
        // within 2 s.
        var foe = Play.Bot(2, "Tank"); foe.SetSpawn(player.transform.position + new Vector3(0, 0, 8));
        float before = foe.health;
        Session.Play("B");
        Assert.Contains("Säuredrüse gebaut · Vorrat 0", Play.Screen);
        Assert.NotNull(Play.One<AWDefenseTurret>());
        Assert.True(Play.Until(() => foe.health < before, 2));
    }
}
