/*
 * Starts standalone scenes directly through Host and checks their log lines and screen text. Boot
 * points Game.DataPath at a fresh temporary folder unless one is passed. It then clears the
 * captured log and routes Debug output into it before booting, so passing an earlier path restarts
 * the scene over the same saved data.
 */
using System.IO;
using Xunit;
using Zentabex;

public class PanelTests
{
    static void Boot(string scene, string dataPath = null)
    {
        Game.DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Game.Log.Clear();
        UnityEngine.Debug.Sink = Game.Log.Add;
        Host.Boot(Game.DataPath, Path.Combine(Game.DataPath, "streaming"));
        Host.Start(scene);
    }

    [Fact]
    public void TheDeveloperToolLogsAndRaisesTheDaggersLevel()
    {
        Boot("Developer");
        // The Developer scene logs exactly "1", "2" and "6", in that order, and raises the wooden
        // dagger to level 2.
        Assert.Equal(new[] { "1", "2", "6" }, Game.Log);
        Assert.Equal(2, RepositoryManager.Instance.GetPlayerItemLevel("dagger_wooden"));
        Game.NoErrors();
    }

    [Fact]
    public void TheTestPanelRunsEachPlayGamesCall()
    {
        Boot("Test");
        // Each button triggers one call, and each call must leave its own log line.
        Game.Type("click Test0Button", "click TestAButton", "click TestBButton", "click TestCButton", "click TestDButton");
        Assert.Contains("[play games] activated", Game.Log);
        Assert.Contains("[play games] authenticate: success", Game.Log);
        Assert.Contains("[play games] show leaderboard YOUR_LEADERBOARD_ID", Game.Log);
        Assert.Contains("[play games] report progress 5 of ACHIEVEMENT_AMATEUR_TREASURE_HUNTER_ID", Game.Log);
        Assert.Contains("[play games] sign out", Game.Log);
        Game.NoErrors();
    }

    [Fact]
    public void TheSaveTestPanelSavesAndLoadsItsNumbersAcrossARestart()
    {
        Boot("SaveTest");
        Game.Type("click AddNumberButton", "click AddNumberButton", "click AddNumberButton", "click RemoveNumberButton", "click SaveButton");
        // The second screen line holds the list. Three adds and one remove leave two numbers,
        // which are then saved.
        string numbers = Game.Screen().Split('\n')[1];
        Assert.Matches(@"^Numbers: \[\d+, \d+\]$", numbers);

        // Restarts over the same folder. Loading restores the saved numbers even though the log
        // reports no save.data.
        Boot("SaveTest", Game.DataPath);
        Game.Type("click LoadSaveDataButton", "click LoadButton");
        Assert.Contains("there is no save.data", Game.Log);
        Assert.Equal(numbers, Game.Screen().Split('\n')[1]);
        Game.NoErrors();
    }
}
