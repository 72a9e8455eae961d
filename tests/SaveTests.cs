using Xunit;

/// <summary>Save and load (J12): what a session leaves comes back on the next start.</summary>
public class SaveTests
{
    [Fact]
    public void ProgressAndOutfitComeBackOnTheNextStart()
    {
        var run = new GameRun().Start();
        // Leaving the app saves only once the purchase notice was read.
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0");
        GameData data = GameData.Instance;
        data.GetPlayerData().numHammers = 3;
        data.GetLevelInfo().SetSelectLevel(1);
        data.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Attempted);
        data.GetGalsafenData().Clothes = new[] { 6, 2, 3, 4, 5 };
        data.GetGalsafenData().Purchased.AddRange(new[] { false, true });
        bool[] purchased = data.GetGalsafenData().Purchased.ToArray();

        run.Restart();
        data = GameData.Instance;
        Assert.Equal(3, data.GetPlayerData().numHammers);
        Assert.Equal(LevelInfo.LevelState.Attempted, data.GetLevelInfo().GetLevelState(1));
        Assert.Equal(new[] { 6, 2, 3, 4, 5 }, data.GetGalsafenData().Clothes);
        Assert.Equal(purchased, data.GetGalsafenData().Purchased);
    }
}
