// The host's side of the engine stand-in: paths, the bundled databases, scenes and prefabs, the
// frame loop and the typed commands. Tests boot the game through the same calls.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    public const float FrameLength = 1f / 60f;
    /// <summary>How long a key, a tap or a click is given to play out before the next command.</summary>
    public const float CommandSeconds = 0.5f;

    public static string Root { get; private set; }

    /// <summary>
    /// A fresh player: paths set, the databases built from their SQL into the streaming assets,
    /// the scenes registered and the prefabs served.
    /// </summary>
    public static void Boot(string gameData, string streamingAssets = null)
    {
        Engine.Reset();
        Root = FindRoot();
        Application.dataPath = Path.Combine(Root, "Assets");
        Application.persistentDataPath = gameData ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".dungeon-crawler");
        Application.streamingAssetsPath = streamingAssets ?? Path.Combine(Root, "Assets", "StreamingAssets");
        Directory.CreateDirectory(Application.persistentDataPath);
        Directory.CreateDirectory(Application.streamingAssetsPath);
        BuildDatabase("doonadb");
        BuildDatabase("playerdb");
        UnityEngine.Random.InitState(0);
        Prefabs.Register();
        Scenes.Register();
    }

    static string FindRoot()
    {
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Assets", "StreamingAssets", "doonadb.sql"))) return dir.FullName;
        throw new DirectoryNotFoundException("no Assets/StreamingAssets/doonadb.sql above " + AppContext.BaseDirectory);
    }

    /// <summary>Builds NAME.db from NAME.sql, as the engine's build bundles the database.</summary>
    static void BuildDatabase(string name)
    {
        string db = Path.Combine(Application.streamingAssetsPath, name + ".db");
        if (File.Exists(db)) File.Delete(db);
        using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = db, Pooling = false }.ToString());
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = File.ReadAllText(Path.Combine(Root, "Assets", "StreamingAssets", name + ".sql"));
        command.ExecuteNonQuery();
    }

    /// <summary>Loads the scene and runs its first frame, as the player shows it.</summary>
    public static void Start(string scene)
    {
        Engine.LoadScene(scene);
        Run(FrameLength);
    }

    public static void Run(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Round(seconds / FrameLength));
        for (int i = 0; i < frames; i++) Engine.RunFrame(FrameLength);
    }

    /// <summary>Runs one typed command and returns what it prints besides the log.</summary>
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "up": return Press(KeyCode.UpArrow);
            case "down": return Press(KeyCode.DownArrow);
            case "left": return Press(KeyCode.LeftArrow);
            case "right": return Press(KeyCode.RightArrow);
            case "space": return Press(KeyCode.Space);
            case "q": return Press(KeyCode.Q);
            case "w": return Press(KeyCode.W);
            case "swipe": return Swipe(argument);
            case "tap": return Swipe("");
            case "wait": Run(float.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)); return "";
            case "click": return Click(argument);
            case "screen": return Screen();
            default: return "unknown command: " + words[0];
        }
    }

    static string Press(KeyCode key)
    {
        Input.PressKey(key);
        Run(CommandSeconds);
        return "";
    }

    /// <summary>A finger on the screen: down, dragged 20 px a frame for three frames toward the
    /// way (none for a tap), and up; then 0.5 s run.</summary>
    static string Swipe(string way)
    {
        Vector3 step;
        switch (way)
        {
            case "up": step = new Vector3(0, 20, 0); break;
            case "down": step = new Vector3(0, -20, 0); break;
            case "left": step = new Vector3(-20, 0, 0); break;
            case "right": step = new Vector3(20, 0, 0); break;
            case "": step = Vector3.zero; break;
            default: return "unknown swipe: " + way;
        }
        Vector3 at = new Vector3(200, 200, 0);
        Input.SetMouseButton(0, true, at);
        for (int i = 0; i < 3; i++)
        {
            Run(FrameLength);
            at = at + step;
            Input.mousePosition = at;
        }
        Input.SetMouseButton(0, false, at);
        Run(CommandSeconds);
        return "";
    }

    /// <summary>Invokes the onClick of the active button of that name ("(Clone)" aside); "NAME N" takes the Nth.</summary>
    public static string Click(string argument)
    {
        string[] parts = argument.Split(' ');
        int index = 1;
        string name = argument;
        if (parts.Length > 1 && int.TryParse(parts[^1], out int n))
        {
            index = n;
            name = string.Join(" ", parts.Take(parts.Length - 1));
        }
        Button button = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name.Replace("(Clone)", "") == name).Skip(index - 1).FirstOrDefault();
        if (button == null) return "no button " + argument;
        if (!button.interactable) return "button " + argument + " is not interactable";
        try { button.onClick.Invoke(); }
        catch (Exception e) { Engine.Report(e); }
        Run(CommandSeconds);
        return "";
    }

    /// <summary>The scene name, every active text and the tile of each active player and enemy.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder("scene: " + Engine.SceneName);
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
            if (text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append("\n" + text.name + ": " + text.text.Replace("\n", " / "));
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>())
            if (image.enabled && image.sprite != null) sb.Append("\n" + image.name + ": [" + image.sprite.name + "]");
        string[] disabled = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => !b.interactable).Select(b => b.name.Replace("(Clone)", "")).ToArray();
        if (disabled.Length > 0) sb.Append("\nlocked buttons: " + string.Join(", ", disabled));
        foreach (string tag in new[] { "Player", "Enemy" })
            foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag))
            {
                Entity entity = go.GetComponent<Entity>();
                if (entity != null) sb.Append("\n" + tag.ToLower() + " " + go.name.Replace("(Clone)", "") + " (" + entity.mapNode.x + "," + entity.mapNode.y + ")");
            }
        return sb.ToString();
    }
}
