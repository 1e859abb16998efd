// The scenes as the engine would load them: each builder makes the scene's objects with the
// project's components, tags them and wires the references between the project's own types.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

public static partial class Scenes
{
    /// <summary>
    /// Each name is paired with the builder the Engine runs when that scene loads; the names "Main"
    /// and "SaveTest" map to MainScene and SaveTestScene.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Splash", Splash);
        Engine.RegisterScene("Main", MainScene);
        Engine.RegisterScene("Play", Play);
        Engine.RegisterScene("Test", Test);
        Engine.RegisterScene("SaveTest", SaveTestScene);
        Engine.RegisterScene("Developer", Developer);
    }

    /// <summary>The kept managers, each on its own object. ScoreManager reads the player
    /// database when it wakes, so it lives in the scenes that come after the copy.</summary>
    static void Managers()
    {
        // Each Build.Add call makes a new object with the given name and returns the component it
        // added.
        Build.Add<GameManager>("GameManager");
        Build.Add<PatchManager>("PatchManager");
        Build.Add<LanguageManager>("LanguageManager");
        Build.Add<QuestManager>("QuestManager");
        Build.Add<SaveManager>("SaveManager");
        Build.Add<CraftManager>("CraftManager");
        Build.Add<GPGSManager>("GPGSManager");
        Build.Add<RepositoryManager>("RepositoryManager");
        SoundManager sound = Build.Add<SoundManager>("SoundManager");
        // The SoundManager plays through an AudioSource on its own object.
        sound.audioSource = sound.gameObject.AddComponent<AudioSource>();
        Build.Add<SpriteManager>("SpriteManager");
        Build.Add<AdsManager>("AdsManager");
    }

    /// <summary>
    /// Of the builders here, only Splash creates the kept managers.
    /// </summary>
    static void Splash()
    {
        Managers();
        Build.Add<SplashManager>("SplashManager");
    }

    static void MainScene()
    {
        // ScoreManager is built first, per the note on Managers.
        Build.Add<ScoreManager>("ScoreManager");
        GameObject canvas = Build.Obj("Canvas");
        // MainManager and MainUIManager share one object, tagged "MainManager", and the next two
        // lines link each to the other.
        MainManager mam = Build.Add<MainManager>("MainManager", null, "MainManager");
        MainUIManager mum = mam.gameObject.AddComponent<MainUIManager>();
        mam.mum = mum;
        mum.mam = mam;
        mum.logoImage = Build.Add<Image>("Logo", canvas.transform);
        mum.tapToPlayButton = Build.Button("TapToPlayButton", canvas.transform);
        mum.tapToPlayAnimator = mum.tapToPlayButton.gameObject.AddComponent<Animator>();
        Build.Text("TapToPlayText", mum.tapToPlayButton.transform, "ui_taptoplay");
        mum.stageButton = Build.Button("StageSelectButton", canvas.transform);
        Build.Text("StageSelectText", mum.stageButton.transform, "ui_stageselect");
        mum.settingButton = Build.Button("SettingButton", canvas.transform);
        Build.Text("SettingText", mum.settingButton.transform, "ui_setting");

        mum.settingPanel = Build.Obj("SettingPanel", canvas.transform);
        mum.settingBackButton = Build.Button("SettingBackButton", mum.settingPanel.transform);
        var languageButtons = new List<LanguageButton>();
        foreach (LanguageType languageType in new[] { LanguageType.english, LanguageType.korean, LanguageType.japanese })
        {
            // The button name comes from the enum value with its first letter raised, so english
            // gives "EnglishButton" and korean gives "KoreanButton".
            Button button = Build.Button(char.ToUpper(languageType.ToString()[0]) + languageType.ToString().Substring(1) + "Button", mum.settingPanel.transform);
            LanguageButton languageButton = button.gameObject.AddComponent<LanguageButton>();
            languageButton.button = button;
            languageButton.languageType = languageType;
            languageButtons.Add(languageButton);
        }
        mum.languageButtons = languageButtons.ToArray();
        // The panel is filled while active and then hidden.
        mum.settingPanel.SetActive(false);

        // MainManager and MainUIManager both refer to this one stage panel.
        StagePanel stagePanel = Build.Add<StagePanel>("StagePanel", canvas.transform);
        mam.stagePanel = stagePanel;
        mum.stagePanel = stagePanel;
        stagePanel.animator = stagePanel.gameObject.AddComponent<Animator>();
        stagePanel.stageButtonWrapper = Build.Obj("StageButtonWrapper", stagePanel.transform).transform;
        stagePanel.stageButtonPrefab = Prefabs.StageButton;
        stagePanel.closeStagePanelButton = Build.Button("CloseStagePanelButton", stagePanel.transform);
        stagePanel.difficultyMessage = Build.Text("DifficultyMessage", stagePanel.transform);
        stagePanel.normalButton = DifficultyButton("NormalButton", stagePanel.transform, GameDifficulty.normal);
        stagePanel.nightmareButton = DifficultyButton("NightmareButton", stagePanel.transform, GameDifficulty.nightmare);
        stagePanel.hellButton = DifficultyButton("HellButton", stagePanel.transform, GameDifficulty.hell);
        stagePanel.nightmareLockImage = Build.Add<Image>("NightmareLock", stagePanel.nightmareButton.transform);
        stagePanel.hellLockImage = Build.Add<Image>("HellLock", stagePanel.hellButton.transform);
    }

    /// <summary>
    /// The label's name swaps "Button" for "Text", so "NightmareButton" gives "NightmareText". Its
    /// text is the enum name, such as "nightmare".
    /// </summary>
    static Button DifficultyButton(string name, Transform parent, GameDifficulty difficulty)
    {
        Button button = Build.Button(name, parent);
        GameDifficultyButton difficultyButton = button.gameObject.AddComponent<GameDifficultyButton>();
        difficultyButton.button = button;
        difficultyButton.gameDifficulty = difficulty;
        Build.Text(name.Replace("Button", "Text"), button.transform).text = difficulty.ToString();
        return button;
    }

    static void Test()
    {
        // The Test scene only creates a GPGSManager and the TestManager's five buttons.
        Build.Add<GPGSManager>("GPGSManager");
        TestManager test = Build.Add<TestManager>("TestManager");
        test.test0 = Build.Button("Test0Button", test.transform);
        test.testA = Build.Button("TestAButton", test.transform);
        test.testB = Build.Button("TestBButton", test.transform);
        test.testC = Build.Button("TestCButton", test.transform);
        test.testD = Build.Button("TestDButton", test.transform);
    }

    static void SaveTestScene()
    {
        Build.Add<SaveManager>("SaveManager");
        SaveTest saveTest = Build.Add<SaveTest>("SaveTest");
        saveTest.saveButton = Build.Button("SaveButton", saveTest.transform);
        saveTest.loadButton = Build.Button("LoadButton", saveTest.transform);
        saveTest.addNumberButton = Build.Button("AddNumberButton", saveTest.transform);
        saveTest.removeNumberButton = Build.Button("RemoveNumberButton", saveTest.transform);
        saveTest.loadSaveDataButton = Build.Button("LoadSaveDataButton", saveTest.transform);
        // The panel's own file, beside the run save the last button reads.
        saveTest.fileName = "numbers.json";
        // The view reads saveTest.integerList, so it shows whatever the test buttons change.
        NumberListView view = saveTest.gameObject.AddComponent<NumberListView>();
        view.source = saveTest;
        view.text = Build.Text("Numbers", saveTest.transform);
    }

    /// <summary>The developer tool reads the content and player databases in place, as an
    /// earlier start would have left them; a first start gets the bundled copies.</summary>
    static void Developer()
    {
        // A database is copied from streaming assets only when the persistent file is missing, so
        // a copy already there is read as it stands and never overwritten. File.Copy throws if the
        // bundled source is missing.
        foreach (string db in new[] { "doonadb.db", "playerdb.db" })
        {
            string target = System.IO.Path.Combine(Application.persistentDataPath, db);
            if (!System.IO.File.Exists(target)) System.IO.File.Copy(System.IO.Path.Combine(Application.streamingAssetsPath, db), target);
        }
        Build.Add<PatchManager>("PatchManager");
        Build.Add<RepositoryManager>("RepositoryManager");
        // The global:: prefix reaches the Developer type, because inside Scenes the name Developer
        // refers to the builder method above.
        Build.Add<global::Developer>("Developer");
    }
}

/// <summary>Shows the save test panel's number list, as the editor's inspector shows the field.</summary>
public class NumberListView : MonoBehaviour
{
    public SaveTest source;
    public Text text;

    void Update()
    {
        // The text is rebuilt every frame, so a list of 1, 2 and 3 shows "[1, 2, 3]" and an empty
        // list shows "[]".
        text.text = "[" + string.Join(", ", source.integerList) + "]";
    }
}
