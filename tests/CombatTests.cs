/*
 * Checks rocket, grenade and healing attacks, a bitten bot's knockback, and hatching again after a
 * death. Setup boots Zuckerberg with the bots stopped, moves every other fighter to z 38, sets the
 * player's role and refreshes the faction. Tests then place a foe and a teammate relative to the
 * player's forward direction and compare their health before and after an input.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Rockets, grenades, healing, and hatching again after a death.</summary>
public class CombatTests
{
    static AWCombatant Setup(string role)
    {
        Play.Boot("Zuckerberg"); Play.HoldBots(); var player = Play.Player;
        foreach (var f in Play.Fighters.Where(f => f != player)) f.SetSpawn(new Vector3(0, .5f, 38));
        // RefreshFaction follows the role change, so the player fights with the new role.
        player.Team.role = role; player.RefreshFaction();
        return player;
    }

    [Fact]
    public void RocketBlastHurtsEnemiesSparesTeammatesAndPushesTheThrower()
    {
        // Foe 3 units ahead, teammate 1.2 units to its side, both near the blast; only the foe may
        // lose health, and the thrower must rise 0.2 within half a second.
        var player = Setup("Rocket"); var ahead = player.transform.forward;
        var foe = Play.Bot(2, "Tank"); foe.SetSpawn(player.transform.position + ahead * 3);
        var mate = Play.Bot(1, "Tank"); mate.SetSpawn(foe.transform.position + Vector3.Cross(Vector3.up, ahead) * 1.2f);
        float foeHealth = foe.health, mateHealth = mate.health, height = player.transform.position.y;
        Session.Play("Mouse0");
        Assert.True(foe.health < foeHealth); Assert.Equal(mateHealth, mate.health);
        Assert.True(Play.Until(() => player.transform.position.y > height + .2f, .5f), "the blast lifts the thrower");
    }

    [Fact]
    public void GrenadeBlastHurtsEnemiesAndSparesTeammates()
    {
        var player = Setup("Grenade"); var ahead = player.transform.forward;
        // The grenade lands farther: foe 12.5 units ahead, teammate 1.5 to its side, one second of
        // flight before the check.
        var foe = Play.Bot(2, "Tank"); foe.SetSpawn(player.transform.position + ahead * 12.5f);
        var mate = Play.Bot(1, "Tank"); mate.SetSpawn(foe.transform.position + Vector3.Cross(Vector3.up, ahead) * 1.5f);
        float foeHealth = foe.health, mateHealth = mate.health;
        Session.Play("Mouse0 wait:1");
        Assert.True(foe.health < foeHealth); Assert.Equal(mateHealth, mate.health);
    }

    [Fact]
    public void SupportHealsAHurtTeammateAndSaysWhenNobodyNeedsIt()
    {
        var player = Setup("Support");
        var mate = Play.Bot(1, "Tank"); mate.SetSpawn(player.transform.position + player.transform.forward * 2);
        // From 20 health: Mouse1 heals to 48, Shift to 83, E to 128, each checked to one decimal.
        mate.health = 20;
        Session.Play("Mouse1"); Assert.Equal(48, mate.health, 1); Assert.Contains("Sekundärheilung", Play.Screen);
        Session.Play("LeftShift"); Assert.Equal(83, mate.health, 1); Assert.Contains("Pflege erfolgreich", Play.Screen);
        Session.Play("E"); Assert.Equal(128, mate.health, 1); Assert.Contains("Nektarwelle · 1 Verbündete geheilt", Play.Screen);
        // At full health, after 8.2 s, the same three inputs report their empty cases.
        mate.health = mate.maxHealth; Session.Run(8.2f);
        Session.Play("Mouse1"); Assert.Contains("Niemand braucht Heilung", Play.Screen);
        Session.Play("LeftShift"); Assert.Contains("Keine Kolonie in Heilreichweite", Play.Screen);
        Session.Play("E"); Assert.Contains("Nektarwelle · 0 Verbündete geheilt", Play.Screen);
    }

    [Fact]
    public void BotBitingAnEnemyIsCarriedByKnockbackAndLandsAgain()
    {
        // 10000 health keeps the player alive through the bites.
        var player = Setup("Damage"); player.maxHealth = player.health = 10000;
        var foe = Play.Bot(2, "Damage"); foe.SetSpawn(player.transform.position + player.transform.forward * 1.5f);
        // Half a second lets the foe settle to measure its ground height; then its bot is switched
        // back on.
        Session.Run(.5f); float ground = foe.transform.position.y;
        foe.GetComponent<AWBot>().enabled = true; Session.Run(.5f);
        Assert.True(player.health < player.maxHealth, "the bot bites");
        // A push 6 outward and 8 up must lift it over 1 unit within 0.5 s, land it in 2 s and
        // leave it over 1 unit from its start.
        var start = foe.transform.position; foe.Knockback((foe.transform.position - player.transform.position).normalized * 6 + Vector3.up * 8);
        Assert.True(Play.Until(() => foe.transform.position.y > ground + 1f, .5f), "the knockback lifts the bot");
        Assert.True(Play.Until(() => foe.GetComponent<CharacterController>().isGrounded && foe.transform.position.y < ground + .1f, 2f), "the bot lands again");
        Assert.True(Vector3.Distance(foe.transform.position, start) > 1f);
    }

    [Fact]
    public void FighterKilledInAWaveModeHatchesAgainAtItsColonySpawn()
    {
        Play.Boot("Lehmbruch"); Play.HoldBots();
        // Lehmbruch uses waves: the foe stays dead until 0.2 s before the hatch delay, lives
        // within 0.4 s after, at colony 2's spawn and full health.
        var campaign = Play.One<AWCampaign>(); Assert.True(campaign.UsesWaves);
        var foe = Play.Bot(2, "Tank"); foe.SetSpawn(new Vector3(0, .5f, 30));
        float delay = campaign.HatchDelay; var spawn = campaign.SpawnFor(2, Vector3.zero);
        foe.TakeDamage(10000, 1, Play.Player);
        Assert.False(foe.IsAlive);
        Session.Run(delay - .2f); Assert.False(foe.IsAlive);
        Assert.True(Play.Until(() => foe.IsAlive, .4f));
        Assert.True(Vector3.Distance(foe.transform.position, spawn) < .5f);
        Assert.Equal(foe.maxHealth, foe.health);
    }
}
