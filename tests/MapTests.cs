/*
 * Checks map rules and ground navigation: the desert scorpion's sting and fall, the pond's class
 * menu, which species each map admits, routes around walls and nests and to walled-in goals, bots
 * reaching fights, and the climbing course. The route tests add primitives to a booted scene and a
 * fresh AWNavigation, whose routes must avoid them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Map rules, the neutral scorpion, ground routes, bots and the climbing course.</summary>
public class MapTests
{
    [Fact]
    public void DesertScorpionHurtsThePlayerNextToIt()
    {
        Play.Boot("Staubstadt");
        var scorpion = Play.One<AWScorpion>(); Assert.NotNull(scorpion);
        // 1.5 units beside the scorpion, with the bots at x 60, so only the scorpion can hurt the
        // player within 3 s.
        var player = Play.Player; player.SetSpawn(scorpion.transform.position + Vector3.right * 1.5f);
        foreach (var bot in Play.Fighters.Where(f => f != player)) bot.SetSpawn(new Vector3(60, 1, 0));
        Assert.True(Play.Until(() => player.health < player.maxHealth, 3));
        // The first normal must point up and the sixth down, so the sting's faces face outward.
        var sting = GameObject.Find("Giftstachel").GetComponent<MeshFilter>().sharedMesh;
        Assert.True(sting.normals[0].y > 0 && sting.normals[5].y < 0, "the sting's faces look outward");
    }

    [Fact]
    public void DesertScorpionThatHasChasedLongFallsAtGravity()
    {
        Play.Boot("Staubstadt"); Play.HoldBots();
        // With every fighter at 100,100, the scorpion chases for 5 s; a fall at gravity covers
        // about 0.2 units in 0.2 s, so a drop of a whole unit fails.
        foreach (var f in Play.Fighters) f.SetSpawn(new Vector3(100, 1, 100));
        var scorpion = Play.One<AWScorpion>().transform; Session.Run(5);
        scorpion.position += Vector3.up * 3; float height = scorpion.position.y; Session.Run(.2f);
        Assert.True(scorpion.position.y > height - 1, $"drops from {height} to {scorpion.position.y} in 0.2 s");
    }

    [Fact]
    public void PondClassMenuOffersOnlyWaterInsects()
    {
        Play.Boot("Teichkarte");
        Session.Play("F3 Alpha1");
        // The control point's standings name colonies by number, so only the menu's cards are read.
        var cards = string.Join("\n", Session.Screen().Where(line => !line.Contains("%")));
        Assert.Contains("Volk auswählen", cards); Assert.Contains("Wasserinsekten", cards);
        // The first 14 species must not appear; the pond's own is index 14, as
        // MapRulesPlaceTheSpeciesTheyAdmit asserts.
        foreach (var other in AWClassCatalog.Species.Take(14)) Assert.DoesNotContain(other, cards);
    }

    [Fact]
    public void RouteGoesRoundAWall()
    {
        Play.Boot("Zuckerberg");
        var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // A wall 1 wide and 12 long across the line from x -10 to 10: no route point inside |x| ≤
        // 0.5, |z| ≤ 6, and some point beyond |z| 6.
        wall.transform.position = new Vector3(0, 1.5f, 0); wall.transform.localScale = new Vector3(1, 3, 12);
        var navigation = new GameObject("Bodennavigation").AddComponent<AWNavigation>();
        var route = navigation.Route(new Vector3(-10, .1f, 0), new Vector3(10, .1f, 0));
        Assert.NotEmpty(route);
        Assert.DoesNotContain(route, p => Mathf.Abs(p.x) <= .5f && Mathf.Abs(p.z) <= 6);
        Assert.Contains(route, p => Mathf.Abs(p.z) > 6);
        // Consecutive points under 1.5 apart mean the route has no jumps.
        Assert.True(route.Zip(route.Skip(1), (a, b) => Vector3.Distance(a, b)).All(d => d < 1.5f), "the route steps from cell to neighbouring cell");
    }

    [Fact]
    public void RouteGoesRoundANestUnlessItEndsThere()
    {
        Play.Boot("Zuckerberg");
        // A sphere of diameter 3.5 carrying AWColonyNest: routes keep 1.5 from its centre, yet one
        // ending at its centre is found.
        var nest = GameObject.CreatePrimitive(PrimitiveType.Sphere); nest.AddComponent<AWColonyNest>();
        nest.transform.position = new Vector3(0, 1.3f, 0); nest.transform.localScale = Vector3.one * 3.5f;
        var navigation = new GameObject("Bodennavigation").AddComponent<AWNavigation>();
        var route = navigation.Route(new Vector3(-10, .1f, 0), new Vector3(10, .1f, 0));
        Assert.NotEmpty(route); Assert.DoesNotContain(route, p => new Vector2(p.x, p.z).magnitude < 1.5f);
        Assert.NotEmpty(navigation.Route(new Vector3(-10, .1f, 0), nest.transform.position));
    }

    [Fact]
    public void WalledInGoalHasNoRoute()
    {
        Play.Boot("Zuckerberg");
        // Two walls at z ±3 and two at x 7 and 13 box in x 10, so no route; a start at x -200 gets
        // none either, though its goal is open.
        foreach (var (at, size) in new[] { (new Vector3(10, 1.5f, 3), new Vector3(7, 3, 1)), (new Vector3(10, 1.5f, -3), new Vector3(7, 3, 1)), (new Vector3(7, 1.5f, 0), new Vector3(1, 3, 7)), (new Vector3(13, 1.5f, 0), new Vector3(1, 3, 7)) })
        { var wall = GameObject.CreatePrimitive(PrimitiveType.Cube); wall.transform.position = at; wall.transform.localScale = size; }
        var navigation = new GameObject("Bodennavigation").AddComponent<AWNavigation>();
        Assert.Empty(navigation.Route(new Vector3(-10, .1f, 0), new Vector3(10, .1f, 0)));
        Assert.Empty(navigation.Route(new Vector3(-200, .1f, 0), new Vector3(-10, .1f, 0)));
    }

    [Theory]
    [InlineData("Huegelkrieg", 0, 1)] [InlineData("Teichkarte", 14, 14)] [InlineData("Flugkarte", 3, 3)] [InlineData("Zuckerberg", 0, 1)]
    public void MapRulesPlaceTheSpeciesTheyAdmit(string scene, int first, int second)
    {
        Play.Boot(scene);
        // Team 1 gets the first index, the rest the second; the pond and flight maps admit one
        // species for both.
        Assert.All(Play.Fighters, f => Assert.Equal(f.Team.team == 1 ? first : second, f.Team.species));
    }

    [Fact]
    public void TeamBattleBotReachesAndHurtsAnEnemy()
    {
        Play.Boot("Teamkampf");
        // With the player switched off only bots fight; some team 2 fighter must be hurt or dead
        // within 20 s.
        Play.One<AWPlayer>().gameObject.SetActive(false);
        var enemies = Play.Fighters.Where(f => f.Team.team == 2).ToArray();
        Assert.True(Play.Until(() => enemies.Any(e => e.health < e.maxHealth || !e.IsAlive), 20));
    }

    [Fact]
    public void ControlPointBotsOfBothColoniesMakeForThePointAndFightThere()
    {
        Play.Boot("Teichkarte");
        var point = Play.One<AWControlPoint>().transform.position;
        var bots = Object.FindObjectsByType<AWBot>().Select(b => b.GetComponent<AWCombatant>()).ToArray();
        // In one check, both colonies need a hurt bot within 5 units of the point.
        Assert.True(Play.Until(() => new[] { 1, 2 }.All(team => bots.Any(b => b.Team.team == team && Vector3.Distance(b.transform.position, point) < 5 && b.health < b.maxHealth)), 20));
    }

    [Fact]
    public void ClimbingCourseReturnsFinishesAndRestarts()
    {
        Play.Boot("Rindensprung");
        var course = Play.One<AWKreedz>(); var player = Play.Player; var points = course.checkpoints;
        Assert.True(points.Length > 2 && points[points.Length - 1].position.y > 10);
        Assert.True(Vector3.Distance(player.transform.position, points[0].position) < 1.5f);
        // After touching checkpoint 1, being 8 units off it for 2 s must return the player there.
        player.SetSpawn(points[1].position + Vector3.up * .6f); Session.Run(.2f);
        player.SetSpawn(points[1].position + new Vector3(8, 0, 0)); Session.Run(2f);
        Assert.True(Vector3.Distance(player.transform.position, points[1].position) < 1.5f, "back on the last checkpoint");
        // The last checkpoint opens the finish menu with a time to two decimals; Return closes it
        // and resets the player to the start.
        player.SetSpawn(points[points.Length - 1].position + Vector3.up * .6f); Session.Run(.2f);
        Assert.True(course.InMenu); Assert.True(Play.One<AWPlayer>().InMenu);
        Assert.Contains("Kronendach erreicht", Play.Screen); Assert.Matches(@"Zeit \d+[.,]\d\d s", Play.Screen);
        Session.Play("Return");
        Assert.False(course.InMenu);
        Assert.True(Vector3.Distance(player.transform.position, points[0].position) < 1.5f);
    }
}
