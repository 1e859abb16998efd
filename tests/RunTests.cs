/*
 * Checks how a run starts, how movement by keys, swipes and d-pad buttons is stopped by walls and
 * enemies, and how sectors ahead come alive as the player walks up. Game.ToPlay can be called
 * again within a test to start a new run, and its callback changes settings or data before that
 * run starts.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class RunTests
{
    [Fact]
    public void TapToPlayBuildsTheTutorialWithItsHudAndPlayer()
    {
        Game.ToPlay(false);
        string screen = Game.Screen();
        Assert.Contains("StageName: Tutorial", screen);
        Assert.Contains("Coins: 100", screen);
        Assert.Contains("Score: 0", screen);
        Assert.Contains("Quest: ", screen);
        // The hero starts at (5,24) in the tutorial.
        Assert.Contains("player hero (5,24)", screen);
        Game.NoErrors();
    }

    [Fact]
    public void KeysMoveTheFreeWayAndWallsOrEnemiesStopIt()
    {
        Game.ToPlay(false);
        Game.Type("up");
        Assert.Equal(new MapNode(5, 23), Game.Tile);
        // Five lefts from (5,23) only reach (1,23), so the last step is blocked.
        Game.Type("left", "left", "left", "left", "left");
        Assert.Equal(new MapNode(1, 23), Game.Tile);
        Game.Type("down");
        Assert.Equal(new MapNode(1, 24), Game.Tile);
        // A slime at (2,24) stands in the way, so the step right leaves the player at (1,24).
        Game.Pm.em.SpawnEnemy(new MapNode(2, 24), new SYNONEX.ObjectProperty { objectId = "slime" }, GameDifficulty.normal);
        Game.Type("right");
        Assert.Equal(new MapNode(1, 24), Game.Tile);
        Game.NoErrors();
    }

    [Fact]
    public void SwipesAndTheDpadButtonsMoveThePlayerToo()
    {
        Game.ToPlay(false);
        Game.Type("swipe up");
        Assert.Equal(new MapNode(5, 23), Game.Tile);
        // A hold let go while the craft panel is open still ends.
        Input.SetMouseButton(0, true, Vector3.zero);
        Game.Type("wait 0.5", "click CraftButton");
        Assert.True(Game.Pm.im.isHolding);
        Input.SetMouseButton(0, false, Vector3.zero);
        Game.Type("wait 0.1", "click CraftCloseButton");
        Assert.False(Game.Pm.im.isHolding);

        // The setup callback switches the control setting to the d-pad, so the arrow buttons move
        // the player.
        Game.ToPlay(false, 1, () => PlayerPrefs.SetString("control", "dpad"));
        Game.Type("click ArrowRightButton");
        Assert.Equal(new MapNode(6, 24), Game.Tile);
        Game.NoErrors();
    }

    [Fact]
    public void WalkingUpRendersTheSectorsAheadAndWakesTheirEnemies()
    {
        PlayManager pm = Game.ToPlay(true);
        // The first enemy sector starts inactive, and so does the boss in it.
        Assert.False(pm.mm.enemySectorList[0].gameObject.activeSelf);
        Enemy boss = pm.em.spawnedEnemyList.Single(e => e.isBoss);
        // Walks toward row 29 for at most 40 steps. When a step up is blocked, the player
        // sidesteps left or right, depending on which side of x 4 it is on.
        for (int i = 0; i < 40 && Game.Tile.y > 29; i++)
        {
            MapNode before = Game.Tile;
            Game.Type("up");
            if (Game.Tile.Equals(before)) Game.Type(Game.Tile.x > 4 ? "left" : "right");
        }
        Assert.True(pm.mm.enemySectorList[0].gameObject.activeSelf);
        Assert.True(boss.isActiveAndEnabled);
        Assert.NotEmpty(pm.mm.terrainSpawnedDictionary[0]);
        Game.NoErrors();

        // More enemies than a 10 by 10 sector holds: each free ground tile gets one.
        pm = Game.ToPlay(true, 1, () => RepositoryManager.Instance.stageDictionary[1].enemyCount = 101);
        // Some enemies must land in rows 10 to 19, outside the first sector.
        Assert.Contains(pm.em.spawnedEnemyList, e => e.mapNode.y >= 10 && e.mapNode.y < 20);
        Game.NoErrors();
    }
}
