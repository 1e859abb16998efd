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

    /// <summary>Runs typed commands as a user would and fails on any that the host refuses.</summary>
    public static void Type(params string[] commands)
    {
        foreach (string command in commands) Assert.Equal("", Host.Execute(command));
    }

    public static void NoErrors() => Assert.Empty(Engine.Errors.Select(e => e.ToString()));
}
