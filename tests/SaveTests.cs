/*
 * Changes progress, quits or restarts on the same saves, and checks what comes back. The second
 * test also edits the written save through UnitySaveManager before the next start.
 */
using Xunit;

/// <summary>Save and load: what a session leaves comes back on the next start.</summary>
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
        // The flags are copied now, because after the restart the data must be read again.
        bool[] purchased = data.GetGalsafenData().Purchased.ToArray();

        run.Restart();
        // After the restart, GameData.Instance is read again instead of reusing the old reference.
        data = GameData.Instance;
        Assert.Equal(3, data.GetPlayerData().numHammers);
        Assert.Equal(LevelInfo.LevelState.Attempted, data.GetLevelInfo().GetLevelState(1));
        Assert.Equal(new[] { 6, 2, 3, 4, 5 }, data.GetGalsafenData().Clothes);
        Assert.Equal(purchased, data.GetGalsafenData().Purchased);
    }

    [Fact]
    public void ASaveFromBeforeNewLevelsBoostersAndZonesKeepsItsProgress()
    {
        var run = new GameRun().Start();
        run.Do("sf PopUps ShowDeviceCompatibilityMessage 0");
        GameData data = GameData.Instance;
        data.GetLevelInfo().SetSelectLevel(0);
        data.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Attempted);
        data.GetLevelInfo().SetSelectLevel(1);
        data.GetLevelInfo().SetLevelState(LevelInfo.LevelState.Attempted);
        data.Boosters[0].boosterCount = 7;
        // Quitting writes the save edited below.
        run.Do("quit");
        // The save left is cut to one level, booster and zone, as a version with fewer of each wrote it.
        UnitySaveManager.StartUnityLoad();
        JSONObject save = UnitySaveManager.ReadJSONObject("gd");
        UnitySaveManager.FinishUnityLoad();
        // Only the first element is kept. On a one-element list RemoveRange removes nothing, and
        // on an empty list the count of -1 throws.
        void Cut(JSONObject array) => array.list.RemoveRange(1, array.list.Count - 1);
        save.GetField("li").list.ForEach(Cut);
        save.GetField("b").list.ForEach(Cut);
        Cut(save.GetField("mzu"));
        Cut(save.GetField("mzi"));
        UnitySaveManager.StartUnitySave();
        UnitySaveManager.WriteJSONObject("gd", save);
        UnitySaveManager.FinishUnitySave(true, true, true, false);

        // Start, not Restart, because the run has already quit.
        run.Start();
        data = GameData.Instance;
        Assert.Equal(LevelInfo.LevelState.Attempted, data.GetLevelInfo().GetLevelState(0));
        // Level 1 fell outside the cut array, so it comes back in its default Inactive state,
        // while level 0 and booster 0 keep their values.
        Assert.Equal(LevelInfo.LevelState.Inactive, data.GetLevelInfo().GetLevelState(1));
        Assert.Equal(7, data.Boosters[0].boosterCount);
        Assert.True(data.IAPWarningDisplayed);
    }
}
