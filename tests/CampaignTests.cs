/*
 * Drives campaign scenes and checks nest supply, forager deliveries, route blocking, outposts and
 * defeat, the queen escort, conquest, territory and firefly scoring, and the build, call, upgrade,
 * tunnel and pouch keys. Boot starts a scene, stops every bot and moves the other fighters away by
 * team, so the tests place fighters themselves. Hold parks a fighter on a point and lets time pass
 * so that it takes the point. Round reads the current colony round, whose scores, Winner and
 * Overtime the tests assert on.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Nest supply, conquest, territory and firefly watch, and the campaign's keys.</summary>
public class CampaignTests
{
    /// <summary>
    /// Other fighters go to z 38, team 1 at x -50 and the rest at x 50, so they stay off every
    /// point; a given mode is passed on to Play.Boot.
    /// </summary>
    static AWCombatant Boot(string scene, AWMatchMode.Mode? mode = null)
    {
        Play.Boot(scene, mode); Play.HoldBots(); var player = Play.Player;
        foreach (var f in Play.Fighters.Where(f => f != player)) f.SetSpawn(new Vector3(f.Team.team == 1 ? -50 : 50, .5f, 38));
        return player;
    }
    /// <summary>
    /// The half unit up spawns the fighter above the ground; the default 4.2 s is the hold these
    /// tests count on to take a point, longer holds serve slower services, and 0 only places the
    /// fighter.
    /// </summary>
    static void Hold(AWCombatant who, Vector3 point, float seconds = 4.2f) { who.SetSpawn(point + Vector3.up * .5f); Session.Run(seconds); }
    static AWColonyRound Round => AWColonyRound.Current;

    [Fact]
    public void NestSupplyForagersOutpostsAndDefeat()
    {
        // On Lehmbruch the inner point is locked ("gesperrt") until the outer one is held, and an
        // outpost at x -18.7 costs 30 supply.
        var player = Boot("Lehmbruch");
        Vector3 outer = new Vector3(-30, 0, -12), inner = new Vector3(-30, 0, 12);
        Hold(player, inner); Assert.Contains("B  | gesperrt", Play.Screen);
        // Two Escapes close the build panel again before the player moves to the outpost spot.
        Session.Play("G"); Assert.Contains("BAUEN", Play.Screen); Session.Play("Escape Escape");
        // With no supply yet, G at the outpost spot only reports the 30 missing.
        player.SetSpawn(new Vector3(-18.7f, .5f, 0)); Session.Play("G");
        Assert.Contains("30 Vorrat fehlen für das Nebennest", Play.Screen);
        // Outer first, so the inner one is unlocked when the player holds it.
        Hold(player, outer); Hold(player, inner);
        Assert.Contains("A  | Kolonie 1", Play.Screen); Assert.Contains("B  | Kolonie 1", Play.Screen);
        // The trailing space keeps "Vorrat 10" from matching "Vorrat 100" and the like.
        Assert.True(Play.Until(() => Play.Screen.Contains("Vorrat 10 "), 10), "a forager delivers food");
        Assert.True(Play.Until(() => Play.Screen.Contains("Vorrat 30 "), 20));
        // The tank stands 1.5 units off the forager named Sammlerin, beside its route, and must
        // cut the supply road within a second.
        var foe = Play.Bot(2, "Tank"); foe.SetSpawn(GameObject.Find("Sammlerin").transform.position + new Vector3(1.5f, .5f, 1.5f));
        Assert.True(Play.Until(() => Play.Screen.Contains("Nachschubstraße unterbrochen"), 1), "an enemy in the open beside the route blocks it");
        foe.SetSpawn(new Vector3(50, .5f, 38));
        // Counting team 1's nests before and after G shows that the 30 supply bought exactly one
        // nest.
        int nests = Object.FindObjectsByType<AWColonyNest>().Count(n => n.team == 1);
        player.SetSpawn(new Vector3(-18.7f, .5f, 0)); Session.Play("G");
        Assert.Equal(nests + 1, Object.FindObjectsByType<AWColonyNest>().Count(n => n.team == 1));
        // 5000 damage razes each enemy nest; a tenth of a second lets the round name colony 1 the
        // winner.
        foreach (var nest in Object.FindObjectsByType<AWColonyNest>().Where(n => n.team == 2)) nest.TakeDamage(5000);
        Session.Run(.1f);
        Assert.Equal(1, Round.Winner); Assert.Contains("Kolonie 1 gewinnt", Play.Screen);
        // ResetTarget restores a razed nest, and its collider must be on again for hits to land.
        var razed = Object.FindObjectsByType<AWColonyNest>().First(n => n.team == 2); razed.ResetTarget();
        Assert.True(razed.GetComponent<Collider>().enabled, "a nest restored for a new round can be hit again");
    }

    [Fact]
    public void PlayerWalksOffTheSpawnSidewaysPastTheHomeNest()
    {
        // No Boot helper here, so the bots keep their places; after 0.3 s the player turns by 135
        // and holds W for 1.5 s, which must carry it over 2 units.
        Play.Boot("Lehmbruch"); var player = Play.Player.transform; var spawn = player.position;
        Session.Play("wait:0.3 turn:135 W*1.5");
        Assert.True(Vector3.Distance(player.position, spawn) > 2, $"from {spawn} to {player.position}");
    }

    [Fact]
    public void RoyalQueenEscortedFromBesideHerReachesTheNewChamber()
    {
        // Picks a class in the F3 menu, then gets 30 in the pouch to build at the outpost spot,
        // and waits 6.5 s for the brood chamber.
        var player = Boot("Wurzelkammern"); Session.Play("F3 Alpha1 Alpha1 Alpha3 Return");
        player.Pouch = 30; player.SetSpawn(new Vector3(-18.7f, .5f, 0)); Session.Play("G wait:6.5");
        Assert.Contains("Brutkammer bereit · H bei der Königin", Play.Screen);
        // The last team 1 nest of kind Nest is the new chamber, the first of kind Queen the queen.
        var nests = Object.FindObjectsByType<AWColonyNest>(); var chamber = nests.Last(n => n.team == 1 && n.kind == AWColonyNest.Kind.Nest);
        var queen = nests.First(n => n.team == 1 && n.kind == AWColonyNest.Kind.Queen).transform;
        player.SetSpawn(queen.position + new Vector3(0, .5f, 2)); Session.Play("H");
        Assert.Contains("Königin auf dem Weg · Eskorte benötigt", Play.Screen);
        // Each check puts the player 2.5 units behind the queen's current spot, so the escort
        // keeps pace for up to 30 s.
        Assert.True(Play.Until(() => { player.SetSpawn(queen.position + new Vector3(0, .5f, 2.5f)); return Play.Screen.Contains("Königin angekommen · Brut schlüpft hier"); }, 30), $"the queen stops at {queen.position}");
        Assert.True(Round.GetComponent<AWCampaign>().CanHatch(1)); Assert.True(Vector3.Distance(queen.position, chamber.spawn) < 2);
    }

    [Fact]
    public void ConquestMajorityWinsAtOneHundred()
    {
        // Holding the centre alone gives about 50 after 25 s and the cap of 100, and the win, 26 s
        // later.
        var player = Boot("Sandwall");
        Hold(player, Vector3.zero);
        Session.Run(25); Assert.InRange(Round.scores[0], 48, 52); Assert.Equal(0, Round.Winner);
        Session.Run(26); Assert.Equal(100, Round.scores[0]); Assert.Equal(1, Round.Winner);
    }

    [Fact]
    public void ConquestServicesHealStockGuardAndSpawn()
    {
        var player = Boot("Sandwall");
        // At 50 health, 5 s on the centre must heal; the point at -19,-12 yields 5 supply in 10 s,
        // and -28,0 becomes the spawn checked at the end.
        player.health = 50; Hold(player, Vector3.zero, 5); Assert.True(player.health > 50, "the centre heals");
        Hold(player, new Vector3(-19, 0, -12), 10); Assert.Contains("Vorrat 5", Play.Screen);
        Hold(player, new Vector3(-28, 0, 0));
        var turret = new Vector3(-12, 0, 16); Hold(player, turret);
        var foe = Play.Bot(2, "Tank"); float before = foe.health; foe.SetSpawn(turret + new Vector3(4.4f, .5f, 0));
        Assert.True(Play.Until(() => foe.health < before, 2), "the turret point shoots an enemy");
        // 10000 damage kills the player, who must hatch within 14 s at the held spawn point, 0.59
        // up.
        player.TakeDamage(10000, 2, foe);
        Assert.True(Play.Until(() => player.IsAlive, 14));
        Assert.True(Vector3.Distance(player.transform.position, new Vector3(-28, .59f, 0)) < .5f, "hatches at the held spawn point");
    }

    [Fact]
    public void TerritoryTwoOfThreeGainsTwoASecondAndATiePlaysOn()
    {
        var player = Boot("Zuckerberg", AWMatchMode.Mode.Territory);
        Assert.Equal(AWMatchMode.Mode.Territory, Round.Mode);
        // A clock cut to 0.5 s with no point held ends in a tie, so the round plays on in
        // overtime.
        Round.remaining = .5f; Session.Run(1);
        Assert.Equal(0, Round.Winner); Assert.True(Round.Overtime);
        // 3.9 s on the second point is just short of taking it, so the score stays 0; 0.3 s more
        // takes two of three and colony 1 wins the overtime.
        Hold(player, Vector3.zero); Hold(player, new Vector3(0, 0, 15), 3.9f);
        Assert.Equal(0, Round.scores[0]);
        Session.Run(.3f); Assert.Equal(1, Round.Winner);
    }

    [Fact]
    public void TerritoryScoreGrowsTwoASecond()
    {
        var player = Boot("Zuckerberg", AWMatchMode.Mode.Territory);
        // Two of three held for 5 s should add 10, two a second; 9 to 11 allows for frame steps.
        Hold(player, Vector3.zero); Hold(player, new Vector3(0, 0, 15));
        int start = Round.scores[0]; Session.Run(5);
        Assert.InRange(Round.scores[0] - start, 9, 11);
    }

    [Fact]
    public void FireflyHoldOfAllFiveWinsAndAContestResetsIt()
    {
        var player = Boot("Gluhlichtgrund");
        // Holds all five sites, then leaves for z -30 so none is contested; 5 s give about one
        // point a second.
        var sites = new[] { new Vector3(-25, 0, -12), new Vector3(-13, 0, 14), Vector3.zero, new Vector3(13, 0, -14), new Vector3(25, 0, 12) };
        foreach (var site in sites) Hold(player, site);
        player.SetSpawn(new Vector3(0, .5f, -30)); Session.Run(5);
        Assert.InRange(Round.scores[0], 4, 6);
        // A hold of 0 only places the player; a tank 1 unit off the centre site contests it and
        // within 0.5 s resets the score to 0.
        var foe = Play.Bot(2, "Tank"); Hold(player, sites[2], 0); foe.SetSpawn(sites[2] + new Vector3(1, .5f, 0)); Session.Run(.5f);
        Assert.Equal(0, Round.scores[0]); Assert.Contains("umkämpft", Play.Screen);
        // With the tank gone, 11 s are too few to win and 12.5 s enough.
        foe.SetSpawn(new Vector3(50, .5f, 38)); Session.Run(11);
        Assert.Equal(0, Round.Winner);
        Session.Run(1.5f); Assert.Equal(1, Round.Winner);
    }

    [Fact]
    public void CampaignPanelsTunnelsAndPouch()
    {
        var player = Boot("Lehmbruch");
        // Foragers bring 20 supply, the healing plant's price, which Alpha1 then buys.
        Hold(player, new Vector3(-30, 0, -12));
        Assert.True(Play.Until(() => Play.Screen.Contains("Vorrat 20 "), 20));
        player.SetSpawn(new Vector3(-20, .5f, -20)); Session.Play("G");
        Assert.Contains("1   Heilpflanze · 20", Play.Screen);
        Session.Play("Alpha1");
        Assert.Single(Object.FindObjectsByType<AWColonyPlant>());
        Session.Play("C"); Assert.Contains("KOLONIERUF", Play.Screen);
        Session.Play("Alpha2"); Assert.Contains("Verstärkung · ", Play.Screen);
        // One token spent on U's first entry raises max health by 12.
        player.UpgradeTokens = 1; float health = player.maxHealth;
        Session.Play("U"); Assert.Contains("VERBESSERUNG", Play.Screen);
        Session.Play("Alpha1"); Assert.Equal(0, player.UpgradeTokens); Assert.Equal(health + 12, player.maxHealth);
        // T at the mouth at x -40 puts the player, after 1.3 s, at the paired mouth at x 40, 0.7
        // up.
        player.SetSpawn(new Vector3(-40, .5f, -10)); Session.Play("T wait:1.3");
        Assert.True(Vector3.Distance(player.transform.position, new Vector3(40, .7f, -10)) < .6f, "out of the paired tunnel mouth");
        Assert.True(Play.Until(() => Play.Screen.Contains("Vorrat 10 "), 20));
        // J at colony 1's spawn with 10 supply leaves 5 in stock and 5 in the pouch.
        var spawn = Play.One<AWCampaign>().SpawnFor(1, Vector3.zero);
        player.SetSpawn(spawn + Vector3.up * .2f); Session.Play("J");
        Assert.Equal(5, player.Pouch); Assert.Contains("Vorrat 5 · Beutel 5", Play.Screen);
    }
}
