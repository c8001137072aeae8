/*
 * Boots Zuckerberg, picks a faction and slot in the F3 class menu, and checks that the team takes
 * that class's species, role, shield and dung flags, max health of the listed value times 1.75,
 * and move speed of the listed value times the species speed factor, and that the class name shows
 * on screen.
 */
using Xunit;

/// <summary>Changing class with F3 in the middle of a round.</summary>
public class ClassTests
{
    [Theory]
    [InlineData("Alpha1", "Alpha5", 0, "Rocket", false, false, 95, 4.8f)]
    [InlineData("Alpha2", "Alpha6", 1, "Grenade", false, false, 95, 4.4f)]
    [InlineData("Alpha1", "Alpha4", 0, "Tank", true, false, 150, 4.5f)]
    [InlineData("Alpha3", "Alpha7", 2, "Tank", false, true, 230, 4.2f)]
    public void ClassTakesItsRoleHealthAndSpeed(string faction, string slot, int species, string role, bool shield, bool dung, float health, float speed)
    {
        Play.Boot("Zuckerberg"); Session.Run(1);
        Session.Play($"F3 Alpha1 {faction} {slot} Return");
        var player = Play.Player; var team = player.Team;
        Assert.Equal(species, team.species); Assert.Equal(role, team.role); Assert.Equal(shield, team.shieldTank); Assert.Equal(dung, team.dungBeetle);
        Assert.Equal(health * 1.75f, player.maxHealth, 3);
        Assert.Equal(speed * AWClassCatalog.Speed(species), Play.One<AWPlayer>().moveSpeed, 3);
        Assert.Contains(team.ClassName, Play.Screen);
    }
}
