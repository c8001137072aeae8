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
        var mesh = terrain.GetComponent<MeshCollider>().sharedMesh;
        Assert.Equal(32768, mesh.triangles.Length / 3);
        // The ground texture is a map of the whole field, so its far corner lies on the field's.
        Assert.Equal((1f, 1f), (mesh.uv[^1].x, mesh.uv[^1].y));
        Assert.Equal(76, Object.FindObjectsByType<Transform>().Count(t => t.name == "Waldbuche · Stamm"));
        foreach (var bot in Object.FindObjectsByType<AWBot>()) Assert.InRange(new Vector2(bot.transform.position.x, bot.transform.position.z).magnitude, 24f, 30f);
        Session.Run(1);
        Assert.True(Play.One<AWPlayer>().GetComponent<CharacterController>().isGrounded, "the player stands on the forest ground");
    }
}
