/*
 * Drives whole play sessions through the Game harness and checks the quest, death, revive, result,
 * save and stage-change flows against screen text and manager state. Each test starts a fresh run
 * with Game.ToPlay. It then mixes direct calls on the PlayManager's parts (pm.om, pm.em, pm.prm,
 * pm.pum) with scripted input given to Game.Type, whose wait steps let timed UI advance before
 * Game.Screen is read. The helpers Quest, Box and Die set up what the map does not give by itself:
 * a forced active quest, boxes beside the start tile and a one-hit death. QuestManager.Instance
 * and ScoreManager.Instance keep their state across a test's steps, so assertions read them right
 * after the input that should change them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class FlowTests
{
    /// <summary>
    /// Forces the quest active with no progress and rebuilds the panel as the game shows it. The
    /// translated "quest_" text is formatted with the goal, so for "box" with a goal of 2 it reads
    /// "Break 2 boxes" and the bar runs from 0 to 2.
    /// </summary>
    static void Quest(PlayManager pm, string questId)
    {
        QuestManager.Instance.questId = questId;
        QuestManager.Instance.questValue = 0;
        int goal = QuestManager.Instance.questGoal[questId];
        pm.pum.InitQuestPanel(string.Format(LanguageManager.Instance.GetTranslate("quest_" + questId), goal), 0, goal);
    }

    /// <summary>
    /// Puts a non-standable box_type1 on the tile. The first test places boxes at (4,24) and
    /// (6,24), one on each side of the start tile (5,24), so one step each way reaches one.
    /// </summary>
    static void Box(PlayManager pm, int x, int y)
        => pm.om.SpawnObject(new MapNode(x, y), MapObjectType.nonstandable, new SYNONEX.ObjectProperty { objectId = "box_type1" }, -1, 1, false);

    /// <summary>Brings the player down with a slime's hits.</summary>
    static void Die(PlayManager pm)
    {
        // At 1 health a single hit is enough, whatever hearts the hero normally has.
        Game.Player.health = 1;
        // The attack targets only the player's current tile and names slime as its source, so the
        // death goes through the enemy attack path.
        pm.em.AttackOnGrids(new List<MapNode> { Game.Tile }, true, 1, Direction.Up, false, "slime");
    }

    [Fact]
    public void BreakingBoxesForTheBoxQuestFillsThePanelAndCompletesItFor500()
    {
        PlayManager pm = Game.ToPlay(false);
        Quest(pm, "box");
        Assert.Contains("Quest: Break 2 boxes", Game.Screen());
        Box(pm, 4, 24);
        Box(pm, 6, 24);
        // Moving left into the box at (4,24) breaks it, and the half-second wait lets the counter
        // update before the screen is read.
        Game.Type("left", "wait 0.5");
        Assert.Contains("QuestValue: 1/2", Game.Screen());
        Game.Type("right", "wait 0.5");
        Assert.Contains("QuestValue: 2/2", Game.Screen());
        // Reaching 2 of 2 completes the quest and pays 500 quest score. Nothing else scored in
        // this run, so the shown score is also 500.
        Assert.Contains("Quest: Quest complete!", Game.Screen());
        Assert.Equal(500, ScoreManager.Instance.scoreData.questScore);
        Assert.Contains("Score: 500", Game.Screen());
        // Three seconds later a different quest has replaced the finished one, and its progress
        // starts again at 0.
        Game.Type("wait 3");
        Assert.NotEqual("box", QuestManager.Instance.questId);
        Assert.Contains("QuestValue: 0/", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void DeathCountsDownASkippedAdLeavesThePlayerDeadAndACoinReviveTakesTheCostAndBringsThePlayerBack()
    {
        PlayManager pm = Game.ToPlay(false);
        Die(pm);
        // Two and a half seconds after the death, the revive panel shows the counter at 8 and a
        // revive price of 50 coins.
        Game.Type("wait 2.5");
        Assert.True(pm.prm.isPlayerDead);
        Assert.Contains("Counter: 8", Game.Screen());
        Assert.Contains("ReviveCost: 50", Game.Screen());
        // NextResult sets what the next ad reports. A skipped ad must not revive, so the player is
        // still dead afterwards.
        UnityEngine.Advertisements.Advertisement.NextResult = UnityEngine.Advertisements.ShowResult.Skipped;
        Game.Type("click ContinueWithAdButton", "wait 1");
        // Set back to Finished so any later ad completes.
        UnityEngine.Advertisements.Advertisement.NextResult = UnityEngine.Advertisements.ShowResult.Finished;
        Assert.True(pm.prm.isPlayerDead);
        Assert.Equal(100, ScoreManager.Instance.GetCoinBalance());
        Game.Type("click ContinueWithCoinButton", "wait 4");
        // The starting 100 coins pay the 50 revive cost and leave 50.
        Assert.Equal(50, ScoreManager.Instance.GetCoinBalance());
        Assert.False(pm.prm.isPlayerDead);
        Assert.Equal(Game.Player.buffedHp, Game.Player.health);
        Assert.True(pm.isGamePlaying);
        Game.Type("up");
        // One step up from the start tile (5,24) reaches (5,23), which shows that control works
        // again after the revive.
        Assert.Equal(new MapNode(5, 23), Game.Tile);
        Game.NoErrors();
    }

    [Fact]
    public void ASecondDeathShowsTheResultAndAHigherScoreBecomesTheBest()
    {
        PlayManager pm = Game.ToPlay(false);
        // The step up collects the coin at (5,23), worth 10, and this is the run's only score, so
        // the total is 10.
        Game.Type("up");
        Die(pm);
        // The first death is revived through a finished ad, and the five-second wait lets the
        // revive complete.
        Game.Type("wait 1", "click ContinueWithAdButton", "wait 5");
        Assert.False(pm.prm.isPlayerDead);
        Die(pm);
        Game.Type("wait 1");
        // A second death has ended the run one second later, without another revive.
        Assert.False(pm.isGamePlaying);
        // With no earlier best score, 10 becomes the best and is marked (Best).
        Assert.Contains("TotalScore: 10 <color=red>(Best)</color>", Game.Screen());
        Assert.Contains("CoinScore: 10", Game.Screen());
        Assert.Equal(10, ScoreManager.Instance.GetBestScore());
        Game.Type("click MainButton", "wait 1");
        Assert.Equal("Main", Engine.SceneName);
        Game.NoErrors();
    }

    [Fact]
    public void TheCountdownRunningOutEndsTheRun()
    {
        PlayManager pm = Game.ToPlay(false);
        Die(pm);
        // No button is pressed, so the countdown runs out within 12 seconds and ends the run. The
        // ended run leaves no save behind.
        Game.Type("wait 12");
        Assert.False(pm.isGamePlaying);
        Assert.Contains("Result: The Dungeon", Game.Screen());
        Assert.Null(SaveManager.Instance.Load());
    }

    [Fact]
    public void TheGameOverButtonEndsTheRunAndTheDoubleCoinAdPaysTheRunsCoinsAgain()
    {
        PlayManager pm = Game.ToPlay(false);
        Game.Type("up");
        Die(pm);
        // GameOverButton ends the run without waiting for the countdown.
        Game.Type("wait 1", "click GameOverButton", "wait 1");
        Assert.False(pm.isGamePlaying);
        Assert.Contains("Result: The Dungeon", Game.Screen());
        // The start's 100 coins plus the 10-coin pickup give 110. The double-coin ad pays the
        // run's 10 again for 120, and the button is then shown locked.
        Assert.Equal(110, ScoreManager.Instance.GetCoinBalance());
        Game.Type("click DoubleCoinButton");
        Assert.Equal(120, ScoreManager.Instance.GetCoinBalance());
        Assert.Contains("CoinScore: <color=red>10+10</color>", Game.Screen());
        Assert.Contains("locked buttons: DoubleCoinButton", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void TheSkipTutorialButtonMarksItDoneAndLoadsStage1()
    {
        Game.ToPlay(false);
        // Skipping sets the tutorial status to 1 and loads Stage 1 instead.
        Game.Type("click SkipTutorialButton", "wait 2");
        Assert.Equal(1, GameManager.Instance.GetTutorialStatus());
        Assert.Contains("StageName: Stage 1", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void PrayingAtAShrineScoresAndCountsForTheShrineQuest()
    {
        PlayManager pm = Game.ToPlay(true);
        Quest(pm, "shrine");
        // Walks up until row 30, for at most 20 steps. The next step up reaches the shrine at
        // (5,29), which pays 30 shrine score and counts 1 of 2 toward the quest.
        for (int i = 0; i < 20 && Game.Tile.y > 30; i++) Game.Type("up");
        Game.Type("up");
        Assert.Equal(30, ScoreManager.Instance.scoreData.shrineScore);
        Assert.Contains("QuestValue: 1/2", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void SteppingOnTheExitLoadsTheNextStageWithTheSameGear()
    {
        PlayManager pm = Game.ToPlay(false);
        Game.Hold(pm.em.spawnedEnemyList.Single());
        Game.Give("bow_wooden");
        Game.Type("left");
        // Walks up toward row 0, for at most 30 steps, to reach the exit. The wait lets the next
        // stage load.
        for (int i = 0; i < 30 && Game.Tile.y > 0; i++) Game.Type("up");
        Game.Type("wait 1");
        // Clearing the tutorial sets the stage number and the tutorial status to 1, and records
        // history 1 under key 99.
        Assert.Equal(1, GameManager.Instance.currentStageNumber);
        Assert.Equal(1, GameManager.Instance.GetTutorialStatus());
        Assert.Equal(1, RepositoryManager.Instance.GetStageHistory(99));
        PlayManager next = Game.Pm;
        // A new PlayManager runs the next stage, yet the bow and the stone axe carry over into its
        // slots.
        Assert.NotSame(pm, next);
        Assert.Equal("bow_wooden", next.prm.weaponSlot.itemId);
        Assert.Equal("axe_stone", next.prm.toolSlot.itemId);
        Assert.Contains("StageName: Stage 1", Game.Screen());
        // The bow shows 3/3 shots, and three heart slots are drawn.
        Assert.Contains("CapacityText: 3/3", Game.Screen());
        Assert.Equal(3, Game.Screen().Split('\n').Count(line => line.StartsWith("Slot_heart_")));
        Game.NoErrors();
    }

    [Fact]
    public void PauseStopsTheEnemiesAndResumeRestartsThem()
    {
        PlayManager pm = Game.ToPlay(false);
        Enemy slime = Game.SpawnEnemy("slime", 5, 20);
        // Pausing sets Time.timeScale to 0. Over three seconds the slime stays at (5,20), and the
        // give-up button's text gets a non-zero font size.
        Game.Type("click PauseButton", "wait 3");
        Assert.Equal(0f, Time.timeScale);
        Assert.NotEqual(0, pm.pum.giveUpOnPauseButton.GetComponent<LanguageComponent>().target.fontSize);
        Assert.Equal(new MapNode(5, 20), slime.mapNode);
        // Resuming sets the time scale back to 1, and within three seconds the slime has moved
        // away from (5,20).
        Game.Type("click ResumeButton", "wait 3");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(pm.isGamePlaying);
        Assert.NotEqual(new MapNode(5, 20), slime.mapNode);
        Game.NoErrors();
    }

    [Fact]
    public void GivingUpSavesAndPlayingAgainContinuesTheRunAsItWas()
    {
        PlayManager pm = Game.ToPlay(true);
        Game.Type("up", "left", "down");
        // The save must store exactly this tile, the one reached after up, left and down.
        MapNode tile = Game.Tile;
        // Prays at the shrine at (5,29) and opens the chest at (9,34) directly, so the save has a
        // quest step and an opened chest to restore.
        pm.om.GetObjectsFromDic(new MapNode(5, 29))[0].GetComponent<Shrine>().Interaction(true);
        pm.om.GetObjectsFromDic(new MapNode(9, 34))[0].GetComponent<Chest>().OpenChest();
        // Turns on the first objects sector and waits briefly before the door at (5,3) is opened.
        pm.mm.objectsSectorList[0].gameObject.SetActive(true);
        Game.Type("wait 0.1");
        pm.om.GetObjectsFromDic(new MapNode(5, 3))[0].GetComponent<Door>().Interaction();
        int score = ScoreManager.Instance.GetScore();
        // Giving up from the pause menu saves the run and returns to the Main scene.
        Game.Type("click PauseButton", "click GiveUpButton", "wait 1");
        Assert.Equal("Main", Engine.SceneName);
        SaveData save = SaveManager.Instance.Load();
        Assert.Equal(tile, save.playerMapNode);
        // Moves the saved position to (5,4), just below the opened door, so the continued run can
        // be checked by stepping through it.
        save.playerMapNode = new MapNode(5, 4);
        SaveManager.Instance.Save(save);
        Game.Type("click TapToPlayButton", "wait 1");
        PlayManager again = Game.Pm;
        Assert.Equal(new MapNode(5, 4), Game.Tile);
        Assert.True(again.mm.enemySectorList[0].gameObject.activeSelf);
        Assert.Equal("dagger_wooden", again.prm.weaponSlot.itemId);
        Assert.Equal("axe_stone", again.prm.toolSlot.itemId);
        Assert.Contains("EquipmentSlotItem_0: [item_dagger_wooden]", Game.Screen());
        // Score, quest progress ("shrine", 1), the opened chest and the gear must all come back as
        // they were before giving up.
        Assert.Equal(score, ScoreManager.Instance.GetScore());
        Assert.Equal(("shrine", 1), (QuestManager.Instance.questId, QuestManager.Instance.questValue));
        Assert.True(again.om.GetObjectsFromDic(new MapNode(9, 34))[0].GetComponent<Chest>().isOpened);
        // The loaded door is looked up at (4,3) and must be open. Stepping up from (5,4) then
        // reaches (5,3).
        Door gate = again.om.GetObjectsFromDic(new MapNode(4, 3)).Single().GetComponent<Door>();
        Assert.True(gate.isOpen);
        Game.Type("up");
        Assert.Equal(new MapNode(5, 3), Game.Tile);
        Game.NoErrors();
    }

    [Fact]
    public void OnlyAHigherScoreReplacesTheBest()
    {
        // The setup callback stores a best score of 100, so the run's total of 10 neither replaces
        // it nor gets the (Best) mark.
        PlayManager pm = Game.ToPlay(false, 1, () => ScoreManager.Instance.SetBestScore(100));
        Game.Type("up");
        pm.pum.GameOver();
        Game.Type("wait 0.1");
        Assert.Equal(100, ScoreManager.Instance.GetBestScore());
        Assert.Contains("TotalScore: 10", Game.Screen());
        Assert.DoesNotContain("(Best)", Game.Screen());
    }

    [Fact]
    public void OnlyTheActiveQuestAdvances()
    {
        PlayManager pm = Game.ToPlay(false);
        Quest(pm, "coin");
        // A box step does nothing while the coin quest is active. One coin step counts 1, but pays
        // no quest score while the goal is not yet met.
        QuestManager.Instance.AddQuestValue("box");
        Assert.Equal(0, QuestManager.Instance.questValue);
        QuestManager.Instance.AddQuestValue("coin");
        Assert.Equal(1, QuestManager.Instance.questValue);
        Assert.Equal(0, ScoreManager.Instance.scoreData.questScore);
    }

    [Fact]
    public void StageHistoryKeepsTheHighestDifficultyAndTheLastStageClearsTheGame()
    {
        // Stage 4 starts with difficulty 3 already recorded for it. Saving first lets the test
        // check that clearing removes the save.
        PlayManager pm = Game.ToPlay(true, 4, () => RepositoryManager.Instance.SetStageHistory(4, 3));
        pm.SaveGame();
        pm.ProcessStageEvent("clear");
        Game.Type("wait 1");
        // The clear leaves the recorded 3 in place, so the history keeps the highest value.
        Assert.Equal(3, RepositoryManager.Instance.GetStageHistory(4));
        Assert.Equal("Play", Engine.SceneName);
        // Stage 4 is the last one, so the result, still in the Play scene, reports that the game
        // is cleared.
        Assert.Contains("Result: The Dungeon / Act 1, Stage 4 / <color=red>Cleared the game!</color>", Game.Screen());
        Assert.Null(SaveManager.Instance.Load());
    }
}
