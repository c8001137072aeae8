using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The test arena, dressed as a forest by the game's start hook.</summary>
public class ForestTests
{
    [Fact]
    public void TestArenaBecomesAForestWithItsBotsSpreadOut()
    {
        // The hook dresses the arena once a run; each test is a run of its own.
        typeof(AWForestDecorator).GetField("applied", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        Play.Boot("Testarena");
        Assert.Null(GameObject.Find("Waldlichtung"));
        var terrain = GameObject.Find("Waldhügel · Laufbare Landschaft");
        Assert.Equal(32768, terrain.GetComponent<MeshCollider>().sharedMesh.triangles.Length / 3);
        Assert.Equal(76, Object.FindObjectsByType<Transform>().Count(t => t.name == "Waldbuche · Stamm"));
        foreach (var bot in Object.FindObjectsByType<AWBot>()) Assert.InRange(new Vector2(bot.transform.position.x, bot.transform.position.z).magnitude, 24f, 30f);
        Session.Run(1);
        Assert.True(Play.One<AWPlayer>().GetComponent<CharacterController>().isGrounded, "the player stands on the forest ground");
    }
}
