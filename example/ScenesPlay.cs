// The play scene: the object tagged PlayManager with the managers, the camera rig, the HUD with
// its slots, hearts, panels and buttons, the pause panel and the craft panel.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

public static partial class Scenes
{
    static void Play()
    {
        Build.Add<ScoreManager>("ScoreManager");
        // The third argument is the tag, and the play managers below all live on this one object.
        GameObject manager = Build.Obj("PlayManager", null, "PlayManager");
        PlayManager pm = manager.AddComponent<PlayManager>();
        MapManager mm = manager.AddComponent<MapManager>();
        mm.pm = pm;
        // The terrain, objects and enemies wrappers are root objects, and MapManager keeps
        // references to them.
        mm.terrainWrapper = Build.Obj("Terrain").transform;
        mm.objectsWrapper = Build.Obj("Objects").transform;
        mm.enemyWrapper = Build.Obj("Enemies").transform;
        // ObjectPool's Awake sets the static instance that Spawn and Recycle use. Play is the only
        // builder here that adds one.
        manager.AddComponent<ObjectManager>();
        manager.AddComponent<EnemyManager>();
        PlayerManager prm = manager.AddComponent<PlayerManager>();
        prm.attackGridWrapper = Build.Obj("AttackGrid").transform;
        prm.attackGridPrefab = Prefabs.AttackGrid;
        PlayUIManager pum = manager.AddComponent<PlayUIManager>();
        InputManager im = manager.AddComponent<InputManager>();
        manager.AddComponent<ObjectPool>();

        // The camera rig starts at size 6, with the main and FX cameras as its children.
        CameraController cc = Build.Add<CameraController>("CameraRig");
        cc.basicCameraSize = 6f;
        cc.mainCamera = Build.Add<Camera>("MainCamera", cc.transform);
        cc.fxCamera = Build.Add<Camera>("FxCamera", cc.transform);

        Transform canvas = Build.Obj("Canvas").transform;
        im.arrowButtonWrapper = Build.Obj("ArrowButtons", canvas);
        im.arrowUpButton = Build.Button("ArrowUpButton", im.arrowButtonWrapper.transform);
        im.arrowRightButton = Build.Button("ArrowRightButton", im.arrowButtonWrapper.transform);
        im.arrowDownButton = Build.Button("ArrowDownButton", im.arrowButtonWrapper.transform);
        im.arrowLeftButton = Build.Button("ArrowLeftButton", im.arrowButtonWrapper.transform);
        // The attack button wrapper is left empty here.
        im.attackButtonWrappe = Build.Obj("AttackButtons", canvas);

        Transform top = Build.Obj("TopPanel", canvas).transform;
        pum.stageNameText = Build.Text("StageName", top);
        pum.coinText = Build.Text("Coins", top);
        pum.scoreText = Build.Text("Score", top);
        pum.questDesc = Build.Text("Quest", top);
        pum.questValue = Build.Text("QuestValue", top);
        pum.heartContainer = Build.Add<RectTransform>("Hearts", top);
        // These prefab references come from Prefabs.HudPrefabs, so they are null if that has not
        // run.
        pum.heartPrefab = Prefabs.Heart;
        pum.healthHUD = Prefabs.HealthHUD;
        pum.messageHUD = Prefabs.MessageHUD;
        pum.canvasMessageHUD = Prefabs.CanvasMessageHUD;
        pum.hudContainer = Build.Obj("Hud", canvas).transform;
        pum.reviveHeartPrefab = Prefabs.ReviveHeart;

        Transform slots = Build.Obj("Slots", canvas).transform;
        // This makes 5 equipment, 8 material and 2 instant slots under one "Slots" parent. Each
        // kind numbers from 0, so a slotIndex is unique only within its slotType.
        pum.equipSlots = Slots("EquipmentSlot", 5, SlotType.EquipmentSlot, slots);
        pum.materialSlots = Slots("MaterialSlot", 8, SlotType.MaterialSlot, slots);
        pum.instantSlots = Slots("InstantSlot", 2, SlotType.InstantSlot, slots);

        pum.infoPanel = Build.Obj("InfoPanel", canvas);
        pum.infoTitle = Build.Text("InfoTitle", pum.infoPanel.transform);
        pum.infoDesc = Build.Text("InfoDesc", pum.infoPanel.transform);
        pum.junkItemButton = Build.Button("JunkButton", pum.infoPanel.transform);
        pum.slotLockButton = Build.Button("LockButton", pum.infoPanel.transform);
        pum.infoPanelCloseButton = Build.Button("InfoCloseButton", pum.infoPanel.transform);
        // The info panel starts hidden, after its children are built.
        pum.infoPanel.SetActive(false);

        GameObject deadPanel = Build.Obj("DeadPanel", canvas);
        // Each trigger's event fires at 0 s and calls a PanelClip method. "fall" calls Fall,
        // "gameover" and "cleargame" both call Result, and "continue" calls Continue.
        pum.deadPanelAnimator = Build.Animator(deadPanel, ("fall", 0f, "Fall"), ("gameover", 0f, "Result"), ("cleargame", 0f, "Result"), ("continue", 0f, "Continue"));
        PanelClip deadClip = deadPanel.AddComponent<PanelClip>();
        Transform revive = Build.Obj("RevivePanel", deadPanel.transform).transform;
        Transform result = Build.Obj("ResultPanel", deadPanel.transform).transform;
        deadClip.revive = revive.gameObject;
        deadClip.result = result.gameObject;
        // Both subpanels start hidden, so nothing shows until the first trigger.
        revive.gameObject.SetActive(false);
        result.gameObject.SetActive(false);
        pum.continueWithAdButton = Build.Button("ContinueWithAdButton", revive);
        pum.continueWithCoinButton = Build.Button("ContinueWithCoinButton", revive);
        pum.reviveCostText = Build.Text("ReviveCost", pum.continueWithCoinButton.transform);
        pum.gameOverButton = Build.Button("GameOverButton", revive);
        pum.reviveHeartContainer = Build.Obj("ReviveHearts", revive).transform;
        pum.mainButton = Build.Button("MainButton", result);
        pum.doubleCoinButton = Build.Button("DoubleCoinButton", result);
        pum.resultLabel = Build.Text("Result", result);
        pum.killScore = Build.Text("KillScore", result);
        pum.comboScore = Build.Text("ComboScore", result);
        pum.coinScore = Build.Text("CoinScore", result);
        pum.craftingScore = Build.Text("CraftScore", result);
        pum.shrineScore = Build.Text("ShrineScore", result);
        pum.questScore = Build.Text("QuestScore", result);
        pum.totalScore = Build.Text("TotalScore", result);
        pum.counterText = Build.Text("Counter", canvas);
        pum.subCounterText = Build.Text("SubCounter", canvas);
        pum.adAndCoinWrapper = Build.Obj("AdAndCoin", canvas);
        pum.adAndCoinButton = Build.Button("AdAndCoinButton", pum.adAndCoinWrapper.transform);
        pum.adAndCoinWrapper.SetActive(false);

        PausePanel pausePanel = Build.Add<PausePanel>("PausePanel", canvas);
        pum.pausePanel = pausePanel.transform;
        // "fadeout" is listed twice. At 0.3 s it calls both OnPausePanelFadeOut and Hide, and Hide
        // is supplied by the PanelClip added next.
        pum.pauseAnimator = Build.Animator(pausePanel.gameObject, ("fadeout", 0.3f, "OnPausePanelFadeOut"), ("fadeout", 0.3f, "Hide"));
        pausePanel.gameObject.AddComponent<PanelClip>();
        // The pause fade keeps running when Time.timeScale is zero.
        pum.pauseAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
        pum.pauseButton = Build.Button("PauseButton", canvas);
        pum.resumeButton = Build.Button("ResumeButton", pausePanel.transform);
        pum.giveUpOnPauseButton = Build.Button("GiveUpButton", pausePanel.transform);
        // The give-up label shows the text for the key "ui_giveup".
        LanguageComponent giveUp = pum.giveUpOnPauseButton.gameObject.AddComponent<LanguageComponent>();
        giveUp.target = Build.Text("GiveUpText", pum.giveUpOnPauseButton.transform);
        giveUp.key = "ui_giveup";
        // The pause and skip-tutorial panels start hidden.
        pausePanel.gameObject.SetActive(false);
        pum.skipTutorialPanel = Build.Obj("SkipTutorialPanel", canvas).transform;
        pum.skipTutorialButton = Build.Button("SkipTutorialButton", pum.skipTutorialPanel);
        pum.skipTutorialPanel.gameObject.SetActive(false);

        CraftPanelScript craft = Build.Add<CraftPanelScript>("CraftPanel", canvas);
        pum.craftPanel = craft;
        pum.craftPanelOpenButton = Build.Button("CraftButton", canvas);
        // The open button's own image is stored in its own field.
        pum.craftPanelOpenButtonImage = pum.craftPanelOpenButton.image;
        craft.itemListContainer = Build.Obj("CraftItems", craft.transform).transform;
        craft.itemButtonPrefab = Prefabs.CraftItemButton;
        craft.materialContainer = Build.Obj("CraftMaterials", craft.transform).transform;
        craft.materialRequirePrefab = Prefabs.MaterialRequire;
        craft.selectedItemName = Build.Text("CraftItemName", craft.transform);
        craft.craftButton = Build.Button("CraftMakeButton", craft.transform);
        craft.closeButton = Build.Button("CraftCloseButton", craft.transform);
    }

    /// <summary>
    /// Each slot is a Button named "&lt;name&gt;_&lt;i&gt;", holding quantity text
    /// "&lt;name&gt;Quantity_&lt;i&gt;" and an item image "&lt;name&gt;Item_&lt;i&gt;". For
    /// example, "MaterialSlot", 8 gives slots "MaterialSlot_0" to "MaterialSlot_7".
    /// </summary>
    static List<SlotScript> Slots(string name, int count, SlotType slotType, Transform parent)
    {
        var list = new List<SlotScript>();
        for (int i = 0; i < count; i++)
        {
            Button button = Build.Button(name + "_" + i, parent);
            SlotScript slot = button.gameObject.AddComponent<SlotScript>();
            slot._button = button;
            slot.slotIndex = i;
            slot.slotType = slotType;
            slot.quantityText = Build.Text(name + "Quantity_" + i, button.transform);
            slot.itemImage = Build.Add<Image>(name + "Item_" + i, button.transform);
            list.Add(slot);
        }
        return list;
    }
}

/// <summary>The panels' clips: the dead panel shows its revive buttons when it falls and its
/// result on a game over or a cleared game, and drops the revive buttons when the run continues;
/// the pause panel's fade-out ends hidden.</summary>
public class PanelClip : MonoBehaviour
{
    /// <summary>
    /// The dead panel sets both fields. The pause panel's copy leaves them null, and its clip calls
    /// none of the methods that use them.
    /// </summary>
    public GameObject revive;
    public GameObject result;

    void Fall() => revive.SetActive(true);

    void Result()
    {
        // Hiding revive first means the result replaces the revive buttons rather than showing
        // beside them.
        revive.SetActive(false);
        result.SetActive(true);
    }

    void Continue() => revive.SetActive(false);

    /// <summary>
    /// Hide deactivates the panel's own object, so it ends the fade hidden.
    /// </summary>
    void Hide() => gameObject.SetActive(false);
}
