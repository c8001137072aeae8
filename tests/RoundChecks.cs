using Xunit;

/// <summary>The game's own round check, AWParityChecks.Round, on the scenes whose rules it covers.</summary>
public class RoundChecks
{
    [Theory]
    [InlineData("BrutRaub")] [InlineData("Beutezug")] [InlineData("Eskorte")] [InlineData("Teamkampf")]
    [InlineData("Lichtung")] [InlineData("Huegelkrieg")] [InlineData("Bluetenwiese")] [InlineData("Wurzelkammern")]
    public void Round(string scene)
    {
        Play.Boot(scene); Session.Run(.2f);
        Assert.NotNull(AWColonyRound.Current);
        AWParityChecks.Round();
        Play.NoErrors();
    }
}
