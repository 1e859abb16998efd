// Test helper: a fresh player in its own data folder, booted through the example's builders.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    public static string DataPath;
    public static readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();

    /// <summary>Boots a new player and runs the splash to the title.</summary>
    public static void ToTitle(string dataPath = null)
    {
        DataPath = dataPath ?? Directory.CreateTempSubdirectory("game-test").FullName;
        Log.Clear();
        UnityEngine.Debug.Sink = Log.Add;
        Host.Boot(DataPath, Path.Combine(DataPath, "streaming"));
        Host.Start("Splash");
        Host.Run(3f);
        Assert.Equal("Main", Engine.SceneName);
    }

    public static string Screen() => Host.Screen();

    public static PlayManager Pm => UnityEngine.Object.FindObjectOfType<PlayManager>();
    public static Zentabex.Player Player => Pm.prm.player;

    /// <summary>From a new title, taps to play: the tutorial, or with it done the chosen stage.</summary>
    public static PlayManager ToPlay(bool tutorialDone, int startStage = 1, System.Action beforeTap = null)
    {
        ToTitle();
        if (tutorialDone) Zentabex.GameManager.Instance.SetTutorialStatus(1);
        beforeTap?.Invoke();
        PlayerPrefs.SetInt("startstage" + (int)Zentabex.GameManager.Instance.GetGameDifficulty(), startStage);
        Type("click TapToPlayButton", "wait 1");
        Assert.Equal("Play", Engine.SceneName);
        return Pm;
    }

    public static MapNode Tile => Player.mapNode;

    public static Zentabex.Enemy SpawnEnemy(string enemyId, int x, int y, Zentabex.Direction direction = Zentabex.Direction.Down)
    {
        Pm.em.SpawnEnemy(new MapNode(x, y), new SYNONEX.ObjectProperty { objectId = enemyId, direction = direction }, Zentabex.GameDifficulty.normal);
        return Pm.em.spawnedEnemyList[^1];
    }

    /// <summary>Keeps an enemy from thinking, once its Start has scheduled the first thought.</summary>
    public static Zentabex.Enemy Hold(Zentabex.Enemy enemy)
    {
        Host.Run(Host.FrameLength);
        enemy.CancelInvoke("StartThink");
        enemy.StopThink();
        return enemy;
    }

    public static void Give(string itemId, int quantity = 1)
    {
        Zentabex.ItemModel item = Zentabex.RepositoryManager.Instance.itemDictionary[itemId];
        item.stats = Zentabex.RepositoryManager.Instance.GetItemStats(itemId);
        Pm.prm.GiveItemToPlayer(item, item.stats != null ? item.stats.durability : 0, quantity);
    }

    /// <summary>Runs typed commands as a user would and fails on any that the host refuses.</summary>
    public static void Type(params string[] commands)
    {
        foreach (string command in commands) Assert.Equal("", Host.Execute(command));
    }

    public static void NoErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => e.ToString())));
}
