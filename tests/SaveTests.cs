using Xunit;

public class SaveTests
{
    [Fact]
    public void SaveIsLoadedOnTheNextStart()
    {
        var run = new GameRun().Start();
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0");
        GameData.Instance.GetPlayerData().numHammers = 3;
        var run2 = run.Restart();
        Assert.Equal(3, GameData.Instance.GetPlayerData().numHammers);
    }
}
