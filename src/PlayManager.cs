using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zentabex;
using Tree = Zentabex.Tree;

/// <summary>
/// The play scene's manager: builds the current stage, spawns the player and the map's objects,
/// and runs the run's flow (score, stage events, death and revive, pause, save).
/// </summary>
public class PlayManager : MonoBehaviour
{
    public MapManager mm;
    public ObjectManager om;
    public EnemyManager em;
    public PlayerManager prm;
    public PlayUIManager pum;
    public InputManager im;
    public CameraController cc;
    public ObjectPool op;

    public StageModel currentStageData;
    public CharacterModel characterData;
    public bool isGamePlaying;
    public bool isPaused;
    public bool isStageCleared;
    public bool isAdRunning;
    public string lastHitFrom;

    void Awake()
    {
        mm = GetComponent<MapManager>();
        om = GetComponent<ObjectManager>();
        em = GetComponent<EnemyManager>();
        prm = GetComponent<PlayerManager>();
        pum = GetComponent<PlayUIManager>();
        im = GetComponent<InputManager>();
        op = GetComponent<ObjectPool>();
        cc = FindObjectOfType<CameraController>();
    }

    void Start()
    {
        StartStage();
    }

    /// <summary>
    /// Builds the stage of GameManager.currentStageNumber. A continued run takes its objects,
    /// enemies, player tile and slots from the save; a run going on to its next stage keeps the
    /// player's slots and health.
    /// </summary>
    void StartStage()
    {
        GameManager gm = GameManager.Instance;
        SaveData carried = gm.carriedData;
        bool isContinued = carried != null && carried.objects != null;
        currentStageData = RepositoryManager.Instance.GetStageData(gm.currentStageNumber);
        if (currentStageData.stageType == StageType.town)
        {
            gm.nextBattleStageNumber = currentStageData.nextStageNumber;
        }

        mm.MakeMap(currentStageData.stageNumber, gm.seed);
        if (isContinued)
        {
            mm.map.SetObjectDatas(carried.objects);
        }

        MapNode startNode = isContinued ? carried.playerMapNode : new MapNode(currentStageData.mapStartIndex % 10, mm.map.height - Map.sectorHeight + currentStageData.mapStartIndex / 10);
        mm.map.SetObjectData(startNode, MapObjectType.none);
        mm.InitPathFinding(currentStageData);

        characterData = carried != null ? RepositoryManager.Instance.characterDictionary[carried.characterId] : RepositoryManager.Instance.characterList[0];
        prm.SpawnPlayer(startNode, characterData);
        prm.player.InitRendererArray();
        if (carried != null)
        {
            prm.equipmentSlots = carried.equipmentSlots;
            prm.materialSlots = carried.materialSlots;
            prm.instantSlots = carried.instantSlots;
            prm.player.startingHealth = carried.startingHealth;
            prm.player.health = carried.health;
            WearEquipment();
            pum.UpdateSlotUI();
        }
        else
        {
            GiveStartItem(RepositoryManager.Instance.toolDictionary[characterData.startToolId]);
            GiveStartItem(RepositoryManager.Instance.weaponDictionary[characterData.startWeaponId]);
        }

        if (isContinued)
        {
            // A prayed shrine is rebuilt through Shrine.Interaction, which counts for the quest:
            // no quest is active while the objects are rebuilt, and the saved one comes back after.
            QuestManager.Instance.questId = null;
            mm.SpawnObjects(carried);
            QuestManager.Instance.questId = carried.questId;
            // The map was first drawn round the stage's start; the sectors round the saved tile
            // are drawn and their enemies woken.
            mm.RenderTerrains(startNode.y, currentStageData);
        }
        else
        {
            mm.SpawnObjects(currentStageData);
        }
        gm.carriedData = null;

        cc.SetCameraBounds(mm.map);
        pum.UpdateHealthUI();
        pum.UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());
        pum.UpdateScoreUI(ScoreManager.Instance.GetScore());
        pum.stageNameText.text = currentStageData.stageType == StageType.battle || currentStageData.stageType == StageType.boss
            ? LanguageManager.Instance.GetTranslate("ui_stage") + " " + currentStageData.stageNumber
            : LanguageManager.Instance.GetTranslate(currentStageData.name);
        QuestManager qm = QuestManager.Instance;
        int questGoal = qm.questGoal[qm.questId];
        pum.InitQuestPanel(string.Format(LanguageManager.Instance.GetTranslate("quest_" + qm.questId), questGoal), qm.questValue, questGoal);
        isGamePlaying = true;
    }

    void GiveStartItem(ItemModel item)
    {
        if (item.itemType == ItemType.weapon && ((WeaponModel)item).weaponType == WeaponType.fist
            || item.itemType == ItemType.tool && ((ToolModel)item).toolType == ToolType.hand)
        {
            return;
        }
        item.stats = RepositoryManager.Instance.GetItemStats(item.itemId);
        prm.GiveItemToPlayer(item, item.stats.durability, 1);
    }

    /// <summary>
    /// Puts the carried equipment on the player's model. The weapon is taken again through
    /// AddItemToSlot, so a reloading weapon gets its shots and capacity HUD.
    /// </summary>
    void WearEquipment()
    {
        if (prm.armorSlot.itemType == ItemType.armor)
        {
            prm.SetArmorToPlayer(prm.armorSlot.itemData);
        }
        if (prm.shieldSlot.itemType == ItemType.shield)
        {
            prm.SetShieldToPlayer(prm.shieldSlot.itemData);
        }
        if (prm.helmetSlot.itemType == ItemType.helmet)
        {
            prm.SetHelmetToPlayer(prm.helmetSlot.itemData);
        }
        if (prm.weaponSlot.itemType == ItemType.weapon)
        {
            Slot weapon = prm.weaponSlot;
            prm.AddItemToSlot(prm.weaponSlotIndex, weapon.itemType, weapon.itemId, weapon.durability, weapon.quantity);
            prm.SetWeaponOrToolToPlayer(prm.weaponSlot.itemData);
        }
        else if (prm.toolSlot.itemType == ItemType.tool)
        {
            prm.SetWeaponOrToolToPlayer(prm.toolSlot.itemData);
        }
    }

    public void AddScore(int value, ScoreType scoreType)
    {
        ScoreManager.Instance.AddScore(value, scoreType);
        pum.UpdateScoreUI(ScoreManager.Instance.GetScore());
    }

    /// <summary>
    /// Coins for a revive: 50 a stage difficulty level, times the game difficulty.
    /// </summary>
    public int GetReviveCost()
    {
        return 50 * Mathf.Max(currentStageData.difficulty, 1) * (int)GameManager.Instance.GetGameDifficulty();
    }

    /// <summary>
    /// A message of a stage event. "clear" ends the stage: its history is recorded at the current
    /// difficulty, then the run goes on to the next stage, or shows the cleared game after the last
    /// and unlocks the next difficulty.
    /// </summary>
    public void ProcessStageEvent(string message)
    {
        Debug.Log("PlayManager.ProcessStageEvent(" + message + ")");
        if (message != "clear" || isStageCleared)
        {
            return;
        }
        isStageCleared = true;
        int difficulty = (int)GameManager.Instance.GetGameDifficulty();
        if (RepositoryManager.Instance.GetStageHistory(currentStageData.stageNumber) < difficulty)
        {
            RepositoryManager.Instance.SetStageHistory(currentStageData.stageNumber, difficulty);
        }
        if (currentStageData.stageType == StageType.tutorial)
        {
            GameManager.Instance.SetTutorialStatus(1);
        }

        if (currentStageData.nextStageNumber == 0)
        {
            // Clearing the game opens the next difficulty: StagePanel unlocks it by stage 1's history.
            int unlocked = Mathf.Min(difficulty + 1, (int)GameDifficulty.hell);
            if (RepositoryManager.Instance.GetStageHistory(1) < unlocked)
            {
                RepositoryManager.Instance.SetStageHistory(1, unlocked);
            }
            isGamePlaying = false;
            SaveManager.Instance.RemoveSave();
            pum.ClearGame();
        }
        else
        {
            GameManager.Instance.LoadNextStage(currentStageData.nextStageNumber, MakeSaveData(false));
        }
    }

    public void ContinueGame()
    {
        prm.ContinueGame();
        cc.ContinueGame();
    }

    public void GameOver()
    {
        Debug.Log("PlayManager.GameOver()");
        isGamePlaying = false;
        cc.GameOver();
        SaveManager.Instance.RemoveSave();
    }

    public void PauseGame()
    {
        isPaused = true;
        isGamePlaying = false;
        Time.timeScale = 0;
        pum.pausePanel.gameObject.SetActive(true);
        pum.pauseAnimator.SetTrigger("fadein");
    }

    /// <summary>
    /// The panel fades out; its animation event (PausePanel.OnPausePanelFadeOut) restarts time.
    /// </summary>
    public void ResumeGame()
    {
        pum.pauseAnimator.SetTrigger("fadeout");
    }

    public void GiveUpGame()
    {
        Time.timeScale = 1;
        SceneManager.LoadScene("Main");
    }

    public void EndRun()
    {
        GiveUpGame();
    }

    public void SaveGame()
    {
        SaveManager.Instance.Save(MakeSaveData(true));
    }

    /// <summary>
    /// The run as it stands: the player's slots and health, score and quest, and with the map the
    /// player's tile, the living enemies and the objects on the field.
    /// </summary>
    public SaveData MakeSaveData(bool withMap)
    {
        GameManager gm = GameManager.Instance;
        SaveData data = new SaveData();
        data.seed = gm.seed;
        data.gameDifficulty = gm.GetGameDifficulty();
        data.stageNumber = currentStageData.stageNumber;
        data.nextStageNumber = currentStageData.nextStageNumber;
        data.characterId = characterData.characterId;
        data.startingHealth = prm.player.startingHealth;
        data.health = prm.player.health;
        data.isRevived = gm.isPlayerRevived;
        data.equipmentSlots = prm.equipmentSlots;
        data.materialSlots = prm.materialSlots;
        data.instantSlots = prm.instantSlots;
        data.scoreData = ScoreManager.Instance.scoreData;
        data.questId = QuestManager.Instance.questId;
        data.questValue = QuestManager.Instance.questValue;
        if (!withMap)
        {
            return data;
        }

        data.playerMapNode = prm.player.mapNode;
        data.objects = (int[,])mm.map.objects.Clone();
        data.enemyData = new List<SaveEnemyData>();
        foreach (Enemy enemy in em.spawnedEnemyList)
        {
            if (enemy != null && !enemy.dead)
            {
                data.enemyData.Add(new SaveEnemyData(enemy.mapNode, enemy.direction, enemy.data.enemyId, enemy.health, enemy.isBoss));
            }
        }
        data.objectData = new List<SaveObjectData>();
        HashSet<GameObject> saved = new HashSet<GameObject>();
        foreach (Dictionary<int, List<GameObject>> column in om.spawnedObjectDic.Values)
        {
            foreach (List<GameObject> cell in column.Values)
            {
                foreach (GameObject go in cell)
                {
                    // A door is listed under both of its cells; it is saved once.
                    if (go != null && saved.Add(go))
                    {
                        data.objectData.Add(MakeSaveObjectData(go));
                    }
                }
            }
        }
        return data;
    }

    /// <summary>
    /// One field object in the fields ObjectManager.SpawnObject(SaveObjectData) reads back.
    /// </summary>
    SaveObjectData MakeSaveObjectData(GameObject go)
    {
        SaveObjectData sod = new SaveObjectData();
        Entity entity = go.GetComponent<Entity>();
        sod.mapNode = entity.mapNode;
        sod.direction = entity.direction;
        sod.integerValue1 = -1;
        sod.integerValue2 = 1;
        FieldItem fieldItem = go.GetComponent<FieldItem>();
        if (fieldItem != null)
        {
            sod.objectType = fieldItem.isCraftItem ? MapObjectType.craft : MapObjectType.item;
            sod.objectId = fieldItem.itemId;
            sod.integerValue1 = fieldItem.durability;
            sod.integerValue2 = fieldItem.quantity;
            return sod;
        }
        FieldThing thing = go.GetComponent<FieldThing>();
        sod.objectId = thing.thingId;
        sod.objectType = thing is Trap || thing is StageEvent ? MapObjectType.standable : MapObjectType.nonstandable;
        if (thing is Chest)
        {
            sod.stringValue1 = ((Chest)thing).contents;
            sod.boolValue = ((Chest)thing).isOpened;
        }
        else if (thing is Box)
        {
            sod.stringValue1 = ((Box)thing).contents;
        }
        else if (thing is GatherableThing)
        {
            sod.integerValue1 = ((GatherableThing)thing).durability;
            if (thing is Tree)
            {
                sod.stringValue1 = ((Tree)thing).contents;
            }
        }
        else if (thing is Sign)
        {
            sod.stringValue1 = ((Sign)thing).title;
            sod.stringValue2 = ((Sign)thing).message;
        }
        else if (thing is Trap)
        {
            sod.floatValue1 = ((Trap)thing).delay;
        }
        else if (thing is StageEvent)
        {
            sod.stringValue1 = ((StageEvent)thing).message;
        }
        else if (thing is NPC)
        {
            sod.boolValue = ((NPC)thing).isInteracted;
        }
        else if (thing is Shrine)
        {
            sod.boolValue = ((Shrine)thing).isInteracted;
        }
        else if (thing is Door)
        {
            sod.boolValue = ((Door)thing).isOpen;
        }
        return sod;
    }
}
