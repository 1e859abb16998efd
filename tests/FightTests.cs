/*
 * Checks combat by driving a running game through the Game helper. Each test first calls
 * Game.ToPlay, which returns the PlayManager whose managers the test then uses. The test then
 * places enemies, map objects or terrain and advances play with typed commands such as moves and
 * "wait N". Last, it asserts on health, scores, map data, the camera or the log. With
 * ToPlay(false) the player starts at (5, 24), as the moves in the wall test show, and the tile
 * numbers below are chosen around that start.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class FightTests
{
    [Fact]
    public void SwingsTakeTheEnemysHeartsThenKillItForScoreAndLoot()
    {
        // The lambda sets the slime's rewardRatio to 100 before play begins, and the last
        // assertion expects a FieldItem on the slime's tile (4, 24).
        PlayManager pm = Game.ToPlay(false, 1, () => RepositoryManager.Instance.enemyDictionary["slime"].rewardRatio = 100);
        Enemy slime = Game.SpawnEnemy("slime", 4, 24);
        Game.Type("left");
        Assert.True(slime.health < slime.startingHealth);
        Assert.True(slime.healthHUD.hearts.Count(h => h.heartImage.enabled) < 2);
        // Up to four more swings, stopping once the slime dies, so the test holds for any damage
        // that kills within five swings in all.
        for (int i = 0; i < 4 && !slime.dead; i++) Game.Type("left");
        Assert.True(slime.dead);
        Game.Type("wait 0.5");
        Assert.Equal(1, ScoreManager.Instance.scoreData.killScore);
        // The null filter matters because a destroyed object compares equal to null under
        // UnityEngine.Object's operator.
        Assert.Contains(pm.om.GetObjectsFromDic(new MapNode(4, 24)), o => o != null && o.GetComponent<FieldItem>() != null);
        Game.NoErrors();
    }

    [Fact]
    public void TwoKillsWithinThreeSecondsAddAComboScore()
    {
        PlayManager pm = Game.ToPlay(false);
        pm.em.EnemyKilled("Player");
        Game.Type("wait 1");
        pm.em.EnemyKilled("Bomb");
        Game.Type("wait 4");
        // The kills at 0 s and 1 s are one second apart, inside the three-second window, and give
        // a comboScore of 4.
        Assert.Equal(4, ScoreManager.Instance.scoreData.comboScore);
        // A single kill with no partner inside the window must leave comboScore at 4.
        pm.em.EnemyKilled("Player");
        Game.Type("wait 4");
        Assert.Equal(4, ScoreManager.Instance.scoreData.comboScore);

        // A combo's shake starting while a hit's shake runs leaves the camera where it was.
        Vector3 rest = pm.cc.mainCamera.transform.localPosition;
        Game.Player.TakeDamage(1, Direction.Down, false, "slime");
        pm.em.EnemyKilled("Player");
        pm.em.EnemyKilled("Player");
        Game.Type("wait 1");
        Assert.Equal(rest, pm.cc.mainCamera.transform.localPosition);
    }

    [Fact]
    public void AnAwakeEnemyWalksToThePlayerAndItsHitsTakeHearts()
    {
        // No extra setup, so the player stands at (5, 24).
        Game.ToPlay(false);
        Enemy slime = Game.SpawnEnemy("slime", 2, 24);
        int health = Game.Player.health;
        Game.Type("wait 6");
        // The slime walks from (2, 24) to (4, 24), the tile next to the player at (5, 24).
        Assert.Equal(new MapNode(4, 24), slime.mapNode);
        // At least two hearts must go within six seconds, so the slime's second hit has to land.
        Assert.True(Game.Player.health <= health - 2, "the hit flash ends the player's invincibility");
        Game.NoErrors();
    }

    [Fact]
    public void AnArchersShotHurtsThePlayer()
    {
        Game.ToPlay(false);
        // The archer stands at (5, 21), three tiles straight up from the player at (5, 24).
        Game.SpawnEnemy("skeleton_archer", 5, 21);
        int health = Game.Player.health;
        Game.Type("wait 4");
        Assert.True(Game.Player.health < health);
        Game.NoErrors();
    }

    [Fact]
    public void AFleeingEnemyStepsAwayFromThePlayer()
    {
        Game.ToPlay(false);
        Enemy archer = Game.SpawnEnemy("skeleton_archer", 7, 26);
        Game.Type("wait 3");
        // The archer starts at (7, 26), two tiles right and two down from the player, so a larger
        // x + y means it moved right or down, away from the player.
        Assert.True(archer.mapNode.x + archer.mapNode.y > 7 + 26, "(" + archer.mapNode.x + "," + archer.mapNode.y + ")");
        Game.NoErrors();
    }

    [Fact]
    public void ABowShotFromTwoTilesAwayHits()
    {
        Game.ToPlay(false);
        Game.Give("bow_wooden");
        // After "up" the player is at (5, 23), two tiles below the slime at (5, 21).
        Enemy slime = Game.Hold(Game.SpawnEnemy("slime", 5, 21));
        Game.Type("up", "space", "wait 1");
        Assert.True(slime.health < slime.startingHealth);
        Game.NoErrors();
    }

    [Fact]
    public void ABombBlastRemovesABoxFellsATreeAndARockAndHurtsAnEnemyButStopsAtBlockingTerrain()
    {
        PlayManager pm = Game.ToPlay(false);
        Game.Give("bomb", 2);
        pm.om.SpawnObject(new MapNode(5, 22), MapObjectType.nonstandable, new SYNONEX.ObjectProperty { objectId = "box_type1" }, -1, 1, false);
        pm.om.SpawnObject(new MapNode(5, 23), MapObjectType.nonstandable, new SYNONEX.ObjectProperty { objectId = "tree_1" }, 1, 1, false);
        pm.om.SpawnObject(new MapNode(4, 24), MapObjectType.nonstandable, new SYNONEX.ObjectProperty { objectId = "rock_1" }, 1, 1, false);
        Enemy slime = Game.SpawnEnemy("slime", 3, 24);
        Enemy behindWall = Game.SpawnEnemy("slime", 7, 24);
        // Around the player at (5, 24), the box and the tree sit two and one tiles up, and the
        // rock and the first slime one and two tiles left. The outter terrain at (6, 24) stands
        // between the player and the slime at (7, 24), whose health must stay full.
        pm.mm.map.terrain[6, 24] = (int)TerrainType.outter;
        Game.Hold(slime);
        Game.Hold(behindWall);
        Game.Type("w", "down", "wait 2");
        Assert.Null(pm.om.GetObjectsFromDic(new MapNode(5, 22)).FirstOrDefault(o => o != null && o.GetComponent<Box>() != null));
        Assert.True(slime.health < slime.startingHealth);
        Assert.Equal(behindWall.startingHealth, behindWall.health);
        // The tree at (5, 23) and the rock at (4, 24) must no longer hold a GatherableThing.
        Assert.DoesNotContain(pm.om.GetObjectsFromDic(new MapNode(5, 23)).Concat(pm.om.GetObjectsFromDic(new MapNode(4, 24))), o => o.GetComponent<GatherableThing>() != null);
        // No Bomb may remain once the blast is over.
        Assert.Empty(Object.FindObjectsOfType<Bomb>());
        Assert.Contains("[sound] bomb_fire", Game.Log);
        Game.NoErrors();
    }

    [Fact]
    public void ASpikeTrapHurtsThePlayerStandingOnItALauncherShootsDownItsLineAndAChopMachineBlocksItsTileAndSwingsAtItsSide()
    {
        PlayManager pm = Game.ToPlay(false);
        // Walk up at most 20 steps until row 13; the next assertion checks that the walk ended
        // exactly on (5, 13).
        for (int i = 0; i < 20 && Game.Tile.y > 13; i++) Game.Type("up");
        Assert.Equal(new MapNode(5, 13), Game.Tile);
        int health = Game.Player.health;
        Game.Type("wait 2");
        Assert.True(Game.Player.health < health);

        Game.Type("down", "wait 1.5");
        Assert.Equal(new MapNode(5, 14), Game.Tile);
        health = Game.Player.health;
        // The launcher at (2, 14) faces right along row 14, three tiles left of the player at (5,
        // 14).
        pm.om.SpawnObject(new MapNode(2, 14), MapObjectType.standable, new SYNONEX.ObjectProperty { objectId = "trap_arrow", direction = Direction.Right }, -1, 1, false);
        Game.Type("wait 2");
        Assert.True(Game.Player.health < health);
        Game.NoErrors();

        // Re-entering play with true gives the other map, where the three moves must end at (7,
        // 46) beside the chop machine.
        Game.ToPlay(true);
        Game.Type("down", "down", "right", "right", "right");
        Assert.Equal(new MapNode(7, 46), Game.Tile);
        health = Game.Player.health;
        Game.Type("wait 2");
        Assert.True(Game.Player.health < health);
        Game.NoErrors();
    }

    [Fact]
    public void TheBossesDeathOpensTheGateAndAFirstWinUnlocksTheEnemy()
    {
        // This map holds exactly one gate and one boss, so Single throws if either count differs.
        PlayManager pm = Game.ToPlay(true, 4);
        Door gate = pm.om.gateList.Single();
        Enemy boss = pm.em.spawnedEnemyList.Single(e => e.isBoss);
        Assert.False(gate.isOpen);
        // Damage equal to the boss's remaining health kills it in one hit.
        boss.TakeDamage(boss.health, Direction.Up, false, "Player");
        Game.Type("wait 1");
        Assert.True(gate.isOpen);
        // After the gate opens, the tile to its right (x + 1) must read as standable in the map's
        // object grid.
        Assert.Equal((int)MapObjectType.standable, pm.mm.map.objects[gate.mapNode.x + 1, gate.mapNode.y]);
        Assert.Equal(1, RepositoryManager.Instance.GetEnemyHistory("golem"));
        Assert.Contains("PlayManager.enemyName: Golem", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void AWeaponsRangeTurnsWithTheFacing()
    {
        Game.ToPlay(false);
        Game.Give("spear_iron");
        // Both slimes are two tiles from the player at (5, 24), one on each side, so only the
        // facing decides which one the spear reaches.
        Enemy right = Game.Hold(Game.SpawnEnemy("slime", 7, 24));
        Enemy left = Game.Hold(Game.SpawnEnemy("slime", 3, 24));
        Game.Type("right");
        Assert.True(right.health < right.startingHealth);
        Assert.Equal(left.startingHealth, left.health);
        Game.Type("left");
        Assert.True(left.health < left.startingHealth);
    }

    [Fact]
    public void AnEnemyWalksRoundAWallToThePlayer()
    {
        PlayManager pm = Game.ToPlay(false);
        Game.Type("up", "up", "up", "up");
        Assert.Equal(new MapNode(5, 20), Game.Tile);
        // Walls on (4, 19), (5, 19) and (6, 19) shut off the tile above the player at (5, 20),
        // with the slime behind them at (5, 18). UpdateGridValues follows each SetObjectData.
        foreach (int x in new[] { 4, 5, 6 })
        {
            pm.mm.map.SetObjectData(new MapNode(x, 19), MapObjectType.wall);
            pm.mm.map.UpdateGridValues(new MapNode(x, 19));
        }
        Enemy slime = Game.SpawnEnemy("slime", 5, 18);
        Game.Type("wait 10");
        // A Manhattan distance of 1 with (5, 19) walled means the slime ended on (4, 20), (6, 20)
        // or (5, 21), which it can only reach by going round an end of the wall.
        Assert.Equal(1, Mathf.Abs(slime.mapNode.x - 5) + Mathf.Abs(slime.mapNode.y - 20));
        Game.NoErrors();
    }

    [Fact]
    public void EnoughDefenseBlocksEveryHitAndNoneBlocksNothing()
    {
        PlayManager pm = Game.ToPlay(false);
        int health = Game.Player.health;
        pm.em.AttackOnGrids(new List<MapNode> { Game.Tile }, true, 1, Direction.Up, false, "slime");
        Assert.Equal(health - 1, Game.Player.health);

        Game.Give("armor_leather");
        // The defense is set on the equipped armor's item data after Give puts it in the armor
        // slot.
        pm.prm.armorSlot.itemData.stats.defense = 80;
        Game.Type("wait 1.5");
        // Ten more 1-damage hits, each followed by a 1.5-second wait; health must stay one below
        // the start, so defense 80 stops every one of them.
        for (int i = 0; i < 10; i++)
        {
            pm.em.AttackOnGrids(new List<MapNode> { Game.Tile }, true, 1, Direction.Up, false, "slime");
            Game.Type("wait 1.5");
        }
        Assert.Equal(health - 1, Game.Player.health);
    }

    [Fact]
    public void ThePlayersHitsAreSometimesCriticalForHalfAgain()
    {
        PlayManager pm = Game.ToPlay(false);
        Enemy golem = Game.Hold(Game.SpawnEnemy("golem", 5, 20));
        var damages = new List<int>();
        for (int i = 0; i < 200; i++)
        {
            // Health is reset to 1000 before each hit, so the golem never dies and 1000 minus its
            // health is exactly the damage of that hit.
            golem.health = 1000;
            pm.em.AttackOnGrids(new List<MapNode> { golem.mapNode }, false, 4, Direction.Up, false, "Player");
            damages.Add(1000 - golem.health);
        }
        // A base hit does 4 and a critical does 6, half again; 0 is also allowed.
        Assert.All(damages, d => Assert.True(d == 4 || d == 6 || d == 0));
        // Criticals must number 5 to 40 out of 200 hits, between 2.5% and 20%.
        Assert.InRange(damages.Count(d => d == 6), 5, 40);
    }
}
