/*
 * Checks the way from the splash screen to the title, and which choices survive a restart.
 * Game.ToTitle boots fresh data, while Game.ToTitle(Game.DataPath) restarts over the previous
 * run's folder. Language, difficulty unlocks, chosen stages and applied database patches are all
 * read back after such a restart.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class StartTests
{
    [Fact]
    public void SplashLoadsTheDatabasesAndReachesTheTranslatedTitle()
    {
        Game.ToTitle();
        string screen = Game.Screen();
        Assert.Contains("TapToPlayText: Tap to play", screen);
        // English is used by default, for both the texts and the logo.
        Assert.Contains("Logo: [logo_english]", screen);
        Game.NoErrors();
    }

    [Fact]
    public void ChosenLanguageChangesTextsAndLogoAndIsKeptAfterRestart()
    {
        Game.ToTitle();
        Game.Type("click SettingButton", "click JapaneseButton");
        Assert.Contains("TapToPlayText: タップしてスタート", Game.Screen());
        Game.Type("click SettingButton", "click KoreanButton");
        Assert.Contains("TapToPlayText: 탭하여 시작", Game.Screen());
        Assert.Contains("Logo: [logo_korean]", Game.Screen());

        // After the restart the Korean choice is kept, and even the settings label is in Korean.
        Game.ToTitle(Game.DataPath);
        Assert.Contains("SettingText: 설정", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void ClearingTheGameUnlocksTheNextDifficultyAndEachDifficultyStartsAtItsChosenStage()
    {
        PlayManager pm = Game.ToPlay(true, 4);
        // Clearing stage 4 unlocks the next difficulty, so only HellButton and one stage button
        // remain locked.
        pm.ProcessStageEvent("clear");
        Game.ToTitle(Game.DataPath);
        Game.Type("click StageSelectButton");
        Assert.Contains("locked buttons: HellButton, StageButton", Game.Screen());
        // A stage is chosen, then the difficulty is switched to Nightmare, where two stage buttons
        // are locked, and stage 1 is chosen there.
        Game.Type("click StageButton 3", "click NightmareButton");
        Assert.Contains("locked buttons: HellButton, StageButton, StageButton", Game.Screen());
        Game.Type("click StageButton 1");

        Game.ToTitle(Game.DataPath);
        // Back on Normal, the run starts at Stage 4, not at the stage chosen under Nightmare.
        Game.Type("click StageSelectButton", "click NormalButton", "click CloseStagePanelButton", "click TapToPlayButton", "wait 1");
        Assert.Contains("StageName: Stage 4", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void DatabasePatchesAreCopiedAndRunOnce()
    {
        Game.ToTitle();
        // On the first boot a patch raises the coin value by 100. The restart runs no player
        // update again, and the balance stays 100.
        Assert.Contains(Game.Log, line => line.StartsWith("update player set intValue = intValue + 100"));
        Assert.Equal(100, ScoreManager.Instance.GetCoinBalance());

        Game.ToTitle(Game.DataPath);
        Assert.DoesNotContain(Game.Log, line => line.StartsWith("update player"));
        Assert.Equal(100, ScoreManager.Instance.GetCoinBalance());
        Game.NoErrors();
    }
}
