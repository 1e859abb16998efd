/*
 * Drives the in-run user interface: the inventory slots, the item info panel, the row of hearts,
 * experience, coins, score, quests, floating HUD popups, unlock banners, a shared countdown panel,
 * and the death, revive and result screens. Game state is read from the PlayManager found by tag
 * (mostly through its prm member) and from singleton managers for stages, scores, translations,
 * sprites, sounds, quests and ads. The methods here turn that state into widget text, sprites,
 * colors and animator triggers. Awake wires every button to a lambda, and Start fades the scene in
 * and shows the stage name through the countdown panel. On death, DeadPanelFall starts a
 * ten-second countdown whose callback is GameOver; a revive by ad or coin stops that coroutine
 * through lastCounterCoroutine before starting a three-second restart countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;

namespace Zentabex
{
    public class PlayUIManager : MonoBehaviour
    {
        private PlayManager _pm;

        /// <summary>
        /// Finds the PlayManager by tag on first use and caches it. The lookup runs again only
        /// while the cache is null, and Unity's overloaded null check also counts a destroyed
        /// component as null.
        /// </summary>
        private PlayManager pm
        {
            get
            {
                if (_pm == null)
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                return _pm;
            }
        }

        /// <summary>
        /// The UI slot lists match pm.prm's equipmentSlots, materialSlots and instantSlots index
        /// for index. UpdateSlotUI walks these lists by their own Count, so each model list must be
        /// at least as long as its UI list.
        /// </summary>
        public List<SlotScript> equipSlots;
        public List<SlotScript> materialSlots;
        public List<SlotScript> instantSlots;
        /// <summary>
        /// The junk and lock buttons act on whichever slot lastSelectSlotType and
        /// lastSelectSlotIndex point at when they are clicked.
        /// </summary>
        public Button junkItemButton;
        public Button slotLockButton;
        public Image slotLockButtonImage;
        public Sprite lockedSprite;
        public Sprite unlockedSprite;
        public Slider expSlider;
        public Text levelText;
        public Text expText;
        public Text stageNameText;

        [Header("Heart")]
        public RectTransform heartContainer;
        public HeartImageScript heartPrefab;
        public GridLayoutGroup heartGrid;
        /// <summary>
        /// Holds one heart per two points of buffed HP. UpdateHealthUI grows and trims this list
        /// only at its end.
        /// </summary>
        public List<HeartImageScript> hearts = new List<HeartImageScript>();

        [Header("Quest")] 
        public Animator questAnimator;
        public Text questDesc;
        public Text questValue;
        public Slider questSlider;
        
        [Header("Coin")]
        public Animator coinAnimator;
        public Text coinText;
        /// <summary>
        /// UpdateCoinUI writes this copy and the main coin counter together, so the dead panel
        /// always shows the same balance.
        /// </summary>
        public Animator coinAnimatorInDeadPanel;
        public Text coinTextInDeadPanel;

        [Header("Score")]
        public Text scoreText;

        [Header("HUD")]
        public Transform hudContainer;
        public HealthHUD healthHUD;
        public MessageHUD messageHUD;
        public CanvasMessageHudScript canvasMessageHUD;

        [Header("InfoPanel")]
        public GameObject infoPanel;
        public Image infoImage;
        public Text infoTitle;
        public Text infoType;
        public Text infoDesc;
        public Text infoQuantity;
        public Transform infoLevelPanel;
        public Text infoLevelText;
        /// <summary>
        /// Mirrors infoPanel's active state and is set only through SetInfoPanelActive.
        /// UpdateSlotDurability reads it to decide whether the open panel needs a refresh.
        /// </summary>
        public bool isInfoPanelActive;
        /// <summary>
        /// Seconds added to real time by ExpandPanelDeactiveTime.
        /// </summary>
        public float infoPanelLifeTime = 4f;
        private float infoPanelDeactiveTime;
        /// <summary>
        /// Starts at -1, meaning no slot is selected yet. Together with lastSelectSlotType it
        /// addresses the selected slot for the junk and lock buttons and for the parameterless
        /// UpdateInfoPanel.
        /// </summary>
        public int lastSelectSlotIndex = -1;
        public SlotType lastSelectSlotType;
        public Button infoPanelCloseButton;

        [Header("Fader")]
        public Animator faderAnimator;
        public Image faderImage;
        public Animator overlayFaderAnimator;
        public Image overlayFaderImage;

        [Header("Wrapper")]
        public Animator topPanelAnimator;
        public Animator bottomPanelAnimator;

        [Header("Dead")]
        public Animator deadPanelAnimator;
        public Button continueWithAdButton;
        public Button continueWithCoinButton;
        public Button gameOverButton;
        public Button mainButton;
        public Slider timerSlide;
        public Text reviveCostText;
        public Transform reviveHeartContainer;
        public Transform reviveHeartPrefab;
        /// <summary>
        /// Seconds left on the revive timer slider. DeadPanelFall sets it to 10, and Update
        /// decreases it only while isRemainCount is true.
        /// </summary>
        private float remainReviveTime;
        private bool isRemainCount;

        [Header("Result")]
        public Text resultLabel;
        public Text killScore;
        public Text comboScore;
        public Text coinScore;
        public Text craftingScore;
        public Text shrineScore;
        public Text questScore;
        public Text totalScore;
        public Button doubleCoinButton;

        [Header("Counter")]
        public Image counterGradation;
        public GameObject counterPanel; 
	    public Animator counterPanelAnimator;
        public Text counterText;
        public Text subCounterText;
        /// <summary>
        /// Holds the handle of the most recent counter coroutine. ActivateCounterPanel overwrites
        /// it without stopping an earlier one. The game-over button and PrepareContinueGame stop it
        /// so that a pending GameOver callback does not run.
        /// </summary>
        Coroutine lastCounterCoroutine;

        [Header("Kill")]
        public Animator killComboAnimator;
        public Text killComboText;

        [Header("Pause")]
        public Animator pauseAnimator;
        public Transform pausePanel;
        public Button pauseButton;
        public Button resumeButton;
        public Button giveUpOnPauseButton;

        public Transform skipTutorialPanel;
        public Button skipTutorialButton;

        [Header("Craft")]
        public CraftPanelScript craftPanel;
        public Button craftPanelOpenButton;
        /// <summary>
        /// Ensures SetCraftButtonBlink starts the blink coroutine at most once. The blink loop
        /// keeps running until craftPanelButtonClicked becomes true.
        /// </summary>
        public bool isCraftEventOccur = false;
        public Image craftPanelOpenButtonImage;
        public Color colorA;
        public Color colorB;
        public bool craftPanelButtonClicked = false;
        /// <summary>
        /// The craft button and SetInfoPanelActive read this flag to choose between opening and
        /// closing the craft panel.
        /// </summary>
        public bool isCraftPanelOpend = false;

        [Header("ItemUnlock")]
        public Animator unlockUnimator;
        public Image unlockItemImage;
        public Text unlockMessage;

        /// <summary>
        /// UnlockEnemy fills the first gameDifficulty entries and shows the rest as empty stars.
        /// </summary>
        public Image[] stars;
        public Sprite filledStar;
        public Sprite emptyStar;

        [Header("EnemyUnlock")]
        public Animator enemyUnlockUnimator;
        public Image enemyImage;
        public Text enemyName;

        [Header("Unlock")]
        public Button adAndCoinButton;
        public GameObject adAndCoinWrapper;

        [Header("Help")]
        public Animator helpAnimator;

        /// <summary>
        /// Listeners are registered here, before Start runs. The tutorial relabel also happens
        /// here, so the pause menu shows the right text from the first frame.
        /// </summary>
        void Awake()
        {
            // Skipping the tutorial records tutorial status 1 and then sends the same "clear"
            // stage event a finished stage would send.
            skipTutorialButton.onClick.AddListener(() => {
                GameManager.Instance.SetTutorialStatus(1);
                pm.ProcessStageEvent("clear");
            });

            junkItemButton.onClick.AddListener(() =>
            {
                // Drops the item in the currently selected slot, as recorded by the last slot
                // selection.
                pm.prm.PutDownItemFromSlot(lastSelectSlotType, lastSelectSlotIndex, false);
            });

            slotLockButton.onClick.AddListener(() => 
            {
                pm.prm.ToggleSlotLock(lastSelectSlotType, lastSelectSlotIndex);
            });

            infoPanelCloseButton.onClick.AddListener(() => 
            { 
                SetInfoPanelActive(false);
            });

            continueWithAdButton.onClick.AddListener(() =>
            {
                isRemainCount = false;
                ContinueGame();
            });

            continueWithCoinButton.onClick.AddListener(() =>
            {
                isRemainCount = false;
                ContinueGameWithCoin();
            });

            // The death countdown's callback is also GameOver. Stopping that coroutine first keeps
            // GameOver from running a second time when the countdown reaches zero.
            gameOverButton.onClick.AddListener(() =>
            {
                isRemainCount = false;
                StopCoroutine(lastCounterCoroutine);
                GameOver();
            });

            mainButton.onClick.AddListener(() => 
            {
                pm.EndRun();
            });

            pauseButton.onClick.AddListener(() => 
            {
                pm.PauseGame();
            });

            resumeButton.onClick.AddListener(() => 
            {
                pm.ResumeGame();
            });

            // In a tutorial, the give-up button's localization key is swapped and the text is
            // redrawn at once, so the button shows the new key's text and not the old one.
            StageModel sm = RepositoryManager.Instance.stageDictionary[GameManager.Instance.currentStageNumber];
            if (sm.stageType == StageType.tutorial)
            {
                giveUpOnPauseButton.GetComponent<LanguageComponent>().key = "ui_endrun";
                giveUpOnPauseButton.GetComponent<LanguageComponent>().UpdateText();
            }

            // The game is saved before giving up, so that state is written before GiveUpGame
            // proceeds.
            giveUpOnPauseButton.onClick.AddListener(() => 
            {
                pm.SaveGame();
                pm.GiveUpGame();
            });

            // Any click sets craftPanelButtonClicked, which ends the blink loop at its next check,
            // and fixes the button on colorA. The panel is opened or closed depending on
            // isCraftPanelOpend.
            craftPanelOpenButton.onClick.AddListener(() =>
            {
                craftPanelButtonClicked = true;
                craftPanelOpenButtonImage.color = colorA;

                if (!isCraftPanelOpend)
                {
                    craftPanel.OpenCraftPanel();
                }
                else
                {
                    craftPanel.CloseCraftPanel();
                }
            });

            doubleCoinButton.onClick.AddListener(() => {
                DoubleCoin();
            });

            adAndCoinButton.onClick.AddListener(() => {
                ShowAdAndGiveCoin();
            });
        }

        // Start is called before the first frame update
        void Start()
        {
            // Both faders are tinted with the current stage's theme color before their triggers
            // fire, so the fade-in and the hidden overlay use the theme color.
            StageModel sm = RepositoryManager.Instance.stageDictionary[GameManager.Instance.currentStageNumber];
            ThemeInfo ti = RepositoryManager.Instance.themeDictionary[sm.theme];
            SetTriggerFader("fadein", ti.themeColor);
            SetTriggerOverlayFader("hide", ti.themeColor);

            // The attack grid is enabled before it is updated, so the first update draws on a
            // visible grid.
            pm.prm.SetAttackGridActive(true);
            pm.prm.UpdateAttackGrid();

            // The counter gets duration 0, so no numbers are counted. StageName runs at once as
            // the callback, and the panel turns off 3 seconds later. The panel is switched on here
            // because isOverlap is false.
            ActivateCounterPanel(false, false, true, Color.white, 0, 3, StageName);

            if (sm.stageType == StageType.tutorial) 
            {
                skipTutorialPanel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Battle and boss stages show the translated "ui_stage" word plus the stage number, such
        /// as "Stage 4". Town and tutorial stages show the translated stage name. Any other stage
        /// type leaves the text that StartCounterCo cleared.
        /// </summary>
        public void StageName()
        {
            StageModel sm = RepositoryManager.Instance.stageDictionary[GameManager.Instance.currentStageNumber];
            if (sm.stageType == StageType.battle || sm.stageType == StageType.boss)
            {
                SetCounterPanelTextAs(LanguageManager.Instance.GetTranslate("ui_stage") + " " + sm.stageNumber, string.Empty);
            }
            else if(sm.stageType == StageType.town)
            {
                SetCounterPanelTextAs(LanguageManager.Instance.GetTranslate(sm.name), string.Empty);
            }
            else if (sm.stageType == StageType.tutorial)
            {
                SetCounterPanelTextAs(LanguageManager.Instance.GetTranslate(sm.name), string.Empty);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Drains the revive timer by scaled frame time and stops counting once the value drops
            // below zero. Ending the run is left to the counter coroutine and not to this timer.
            if (isRemainCount)
            {
                remainReviveTime -= Time.deltaTime;
                timerSlide.value = remainReviveTime;
                if (remainReviveTime < 0f)
                {
                    isRemainCount = false;
                }
            }
        }

        /// <summary>
        /// The color is set before the trigger, so the fade animation starts in the requested
        /// color.
        /// </summary>
        public void SetTriggerFader(string name, Color color)
        {
            faderImage.color = color;
            faderAnimator.SetTrigger(name);
        }

        public void SetTriggerOverlayFader(string name, Color color)
        {
            overlayFaderImage.color = color;
            overlayFaderAnimator.SetTrigger(name);
        }

        public void SetSlotEnable(List<SlotScript> slots, int index, bool value)
        {
            // The index addresses the given list directly and is not range-checked here.
            slots[index].SetButtonEnable(value);
        }

        /// <summary>
        /// Refreshes the durability bar of equipment slot slotIndex. The info panel is redrawn only
        /// if it is open and currently showing that same equipment slot.
        /// </summary>
        public void UpdateSlotDurability(int slotIndex)
        {
            equipSlots[slotIndex].UpdateDurabilitySlider();
            if (isInfoPanelActive)
            {
                if(slotIndex == lastSelectSlotIndex && lastSelectSlotType == SlotType.EquipmentSlot)
                {
                    UpdateInfoPanel(pm.prm.equipmentSlots[slotIndex].itemData, slotIndex);
                }
            }
        }

        public void UpdateMaterialSlotQuantity(Slot slot)
        {
            materialSlots[slot.slotIndex].UpdateQuantityText(slot);
        }

        public void UpdateInstantSlotQuantity(Slot slot)
        {
            instantSlots[slot.slotIndex].UpdateQuantityText(slot);
        }

        public void UpdateHealthUI()
        {
            int currentHeartCount = hearts.Count;
            // Each heart stands for two HP, and integer division drops an odd point. For example,
            // a buffedHp of 7 gives 3 hearts.
            int targetHeartCount = pm.prm.player.buffedHp / 2;

            if (currentHeartCount < targetHeartCount)
            {
                AddHeartToContainer(targetHeartCount - currentHeartCount);
            } 
            else if (currentHeartCount > targetHeartCount)
            {
                RemoveHeartFromContainer(currentHeartCount - targetHeartCount);
            }

            // Sets the grid to 2 to 5 columns: 1 heart gives 2 columns, 3 hearts give 3, and
            // anything above 5 stays at 5.
            if (hearts.Count <= 5)
            {
                int region = Mathf.Clamp(hearts.Count, 2, 5);
                heartGrid.constraintCount = region;
            }
            else
            {
                heartGrid.constraintCount = 5;
            }

            // For example, health 5 gives wholeHeart 2 and remain 1, so the hearts show Full,
            // Full, Half, and any further hearts show Blank. At most one heart is ever half,
            // tracked by isRemainFinish.
            int wholeHeart = pm.prm.player.health / 2;
            int remain = pm.prm.player.health % 2 == 1 ? 1 : 0;

            bool isRemainFinish = false;

            for (int i = 0; i < hearts.Count; i++)
            {
                if (i < wholeHeart)
                {
                    hearts[i].SetImageActive(HeartStatus.Full);
                }
                else if (!isRemainFinish && remain == 1)
                {
                    hearts[i].SetImageActive(HeartStatus.Half);
                    isRemainFinish = true;
                }
                else
                {
                    hearts[i].SetImageActive(HeartStatus.Blank);
                }
            }
        }

        public void AddHeartToContainer(int count)
        {
            // New hearts are named from the current count onward. With 3 existing hearts, two new
            // ones become Slot_heart_3 and Slot_heart_4.
            int lastIndex = hearts.Count;
            for (int i = 0; i < count; i++)
            {
                // Each heart is reparented, then its local position and scale are reset so it fits
                // the container's layout. Each new heart plays its "update" animation.
                HeartImageScript his = Instantiate(heartPrefab, Vector3.zero, Quaternion.identity);
                his.transform.SetParent(heartContainer);
                his.transform.localPosition = Vector2.zero;
                his.transform.localScale = Vector2.one;
                his.gameObject.name = "Slot_heart_" + (lastIndex + i);
                his.animator.SetTrigger("update");
                hearts.Add(his);
            }
        }

        /// <summary>
        /// Removes hearts from the end of the list, destroying each GameObject and dropping it from
        /// the list. The count must not exceed hearts.Count.
        /// </summary>
        public void RemoveHeartFromContainer(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Destroy(hearts[hearts.Count - 1].gameObject);
                hearts.RemoveAt(hearts.Count - 1);
            }
        }

        /// <summary>
        /// Shows experience within the current level as a remainder of 10. For example, playerExp
        /// 23 shows "3/10" and fills the slider to 3 of 10.
        /// </summary>
        public void UpdateExpUI(int playerExp, int playerLevel)
        {
            levelText.text = "LV" + playerLevel.ToString();
            expText.text = (playerExp % 10).ToString() + "/10";
            expSlider.maxValue = 10f;
            expSlider.value = playerExp % 10;
        }

        /// <summary>
        /// Triggers the update animation on both coin counters and writes the same balance to both.
        /// </summary>
        public void UpdateCoinUI(int coinCount)
        {
            coinAnimator.SetTrigger("update");
            coinText.text = coinCount.ToString();

            coinAnimatorInDeadPanel.SetTrigger("update");
            coinTextInDeadPanel.text = coinCount.ToString();
        }

        public void UpdateScoreUI(int score)
        {
            scoreText.text = score.ToString();
        }

        /// <summary>
        /// The HUD is parented to the target and placed at offset in the target's local space, so
        /// it follows the target. Init receives the target, the starting health and whether it is a
        /// boss.
        /// </summary>
        public HealthHUD MakeHealthHUD(Transform target, int startingHealth, Vector3 offset, bool isBoss)
        {
            HealthHUD hud = Instantiate(healthHUD);
            hud.transform.SetParent(target.transform);
            hud.transform.localScale = Vector3.one;
            hud.transform.localPosition = offset;

            hud.Init(target, startingHealth, isBoss);
            return hud;
        }

        /// <summary>
        /// Builds a message HUD the same way as MakeHealthHUD: it is parented to the target at a
        /// local offset, and the caller keeps the returned instance.
        /// </summary>
        public MessageHUD MakeMessageHUD(Transform target, string title, string message, Vector3 offset, bool isAlwaysOn)
        {
            MessageHUD hud = Instantiate(messageHUD);
            hud.transform.SetParent(target.transform);
            hud.transform.localScale = Vector3.one;
            hud.transform.localPosition = offset;
            hud.Init(target, title, message, isAlwaysOn);
            return hud;
        }

        /// <summary>
        /// Does nothing while the player is dead. The popup is parented to the shared hudContainer
        /// and not to the target; the target and offset are handed to Init.
        /// </summary>
        public void MakeCanvasMessageHud(Transform target, string message, Color color, Vector3 localOffset)
        {
            if (!pm.prm.isPlayerDead)
            {
                CanvasMessageHudScript cmHud = Instantiate(canvasMessageHUD);
                cmHud.transform.SetParent(hudContainer);
                cmHud.transform.localScale = Vector3.one;
                cmHud.Init(target, message, color, localOffset);
            }
        }

        /// <summary>
        /// Opening the info panel first closes the craft panel if it is open, so the two panels are
        /// not shown together. Closing the info panel leaves the craft panel untouched.
        /// </summary>
        public void SetInfoPanelActive(bool value)
        {
            if (value == true)
            {
                if (isCraftPanelOpend)
                {
                    craftPanel.CloseCraftPanel();
                }
            }

            isInfoPanelActive = value;
            infoPanel.SetActive(value);
        }

        /// <summary>
        /// Reloads the item for the selected slot from pm.prm and redraws the panel. Only equipment
        /// and material slots are looked up here.
        /// </summary>
        public void UpdateInfoPanel()
        {
            ItemModel data = null;

            if (lastSelectSlotType == SlotType.EquipmentSlot)
            {
                data = pm.prm.equipmentSlots[lastSelectSlotIndex].itemData;
            }
            else if (lastSelectSlotType == SlotType.MaterialSlot)
            {
                data = pm.prm.materialSlots[lastSelectSlotIndex].itemData;
            }
            UpdateInfoPanel(data, lastSelectSlotIndex);
        }

        /// <summary>
        /// The level panel is hidden first and shown again only for equipment types, so a material
        /// never keeps the previous item's level line. An item whose type is none changes nothing
        /// and does not open the panel.
        /// </summary>
        public void UpdateInfoPanel(ItemModel itemData, int slotIndex)
        {
            infoLevelPanel.gameObject.SetActive(false);

            if (itemData.itemType != ItemType.none)
            {
                infoTitle.text = LanguageManager.Instance.GetTranslate(itemData.itemId);

                // Sets the title color by quality: normal is white, rare is yellow, and unique
                // uses the repository's "unique" color. Any other quality keeps the color left by
                // the previous item.
                switch (itemData.itemQuality)
                {
                    case ItemQuality.normal:    infoTitle.color = Color.white;  break;
                    case ItemQuality.rare:      infoTitle.color = Color.yellow; break;
                    case ItemQuality.unique:    infoTitle.color = RepositoryManager.Instance.GetColor("unique");  break;
                }

                // The type label key is "ui_" plus the lowercased enum name, for example
                // "ui_weapon" for ItemType.weapon.
                infoType.text = LanguageManager.Instance.GetTranslate("ui_" + itemData.itemType.ToString().ToLower());
                infoImage.sprite = SpriteManager.Instance.GetSprite(itemData.itemImage);

                string message = string.Empty;
                // For non-material items, the description goes first. An empty or null description
                // adds no line.
                if (itemData.itemType != ItemType.material && itemData.itemDesc != null && !itemData.itemDesc.Equals(string.Empty))
                {
                    message += itemData.itemDesc + "\n";
                }

                if (itemData.itemType == ItemType.weapon)
                {
                    WeaponModel wm = (WeaponModel)itemData;
                    // Stat values are wrapped in rich-text color tags, so infoDesc needs rich text
                    // enabled for the tags to render.
                    message += LanguageManager.Instance.GetTranslate("ui_attack") + " <color=#CE3E3E>" + 
                                                                                    wm.stats.attack + "</color>";
                    message += ", " + LanguageManager.Instance.GetTranslate("ui_" + wm.stats.attackSpeed.ToString().ToLower()) + "\n";

                    if (wm.isKnockBack)
                    {
                        message += LanguageManager.Instance.GetTranslate("ui_knockback") + "\n";
                    }
                }
                else if (itemData.itemType == ItemType.tool)
                {
                    ToolModel tm = (ToolModel)itemData;
                    message += LanguageManager.Instance.GetTranslate("ui_efficiency") + " <color=#CE3E3E>" + 
                                                                                        tm.stats.efficiency + "</color>\n";
                }
                else if (itemData.itemType == ItemType.armor)
                {
                    ArmorModel am = (ArmorModel)itemData;
                    message += LanguageManager.Instance.GetTranslate("ui_defense") + " <color=#CE3E3E>" + 
                                                                                     am.stats.defense + "</color>\n";
                    // HP and attack lines appear only when the value is above zero, so items
                    // without those stats show no zero lines.
                    if (am.stats.hp > 0)
                    {
                        message += LanguageManager.Instance.GetTranslate("ui_hp") + " <color=#CE3E3E>" + am.stats.hp + "</color>\n";
                    }
                }
                else if (itemData.itemType == ItemType.shield)
                {
                    ShieldModel ssm = (ShieldModel)itemData;
                    message += LanguageManager.Instance.GetTranslate("ui_defense") + " <color=#CE3E3E>" + 
                                                                                     ssm.stats.defense + "</color>\n";
                    if (ssm.stats.hp > 0)
                    {
                        message += LanguageManager.Instance.GetTranslate("ui_hp") + " <color=#CE3E3E>" + ssm.stats.hp + "</color>\n";
                    }
                    if (ssm.stats.attack > 0)
                    {
                        message += LanguageManager.Instance.GetTranslate("ui_attack") + " <color=#fff>" + ssm.stats.attack + "</color>\n";
                    }
                }
                else if (itemData.itemType == ItemType.helmet)
                {
                    HelmetModel hm = (HelmetModel)itemData;
                    message += LanguageManager.Instance.GetTranslate("ui_defense") + " <color=#CE3E3E>" + 
                                                                                     hm.stats.defense + "</color>\n";
                    if (hm.stats.hp > 0)
                    {
                        message += LanguageManager.Instance.GetTranslate("ui_hp") + " <color=#CE3E3E>" + hm.stats.hp + "</color>\n";
                    }
                }

                // Weapons, tools, armor, shields and helmets count as equipment. For these,
                // durability and lock state are read from pm.prm.equipmentSlots at slotIndex, so
                // slotIndex must be an equipment slot index.
                if (itemData.itemType == ItemType.weapon || itemData.itemType == ItemType.tool ||
                    itemData.itemType == ItemType.armor || itemData.itemType == ItemType.shield ||
                    itemData.itemType == ItemType.helmet)
                {
                    // The format string is a literal. {0} is the player's level for this item from
                    // RepositoryManager, and {1} is the item's maxLevel.
                    infoLevelText.text = string.Format("等级 {0}/{1}", RepositoryManager.Instance.GetPlayerItemLevel(itemData.itemId), itemData.maxLevel);
                    infoLevelPanel.gameObject.SetActive(true);

                    // Shows the slot's current durability over the item's full durability, for
                    // example "12/40".
                    message += LanguageManager.Instance.GetTranslate("ui_durability") + " " + pm.prm.equipmentSlots[slotIndex].durability + "/" +
                                                                                               itemData.stats.durability + "\n";
                    slotLockButton.gameObject.SetActive(true);
                    // Shows the lock button only for equipment and sets its sprite to the slot's
                    // lock state. Any other type hides the button.
                    SetSlotLockState(pm.prm.equipmentSlots[slotIndex].isLocked);
                }
                else
                {
                    slotLockButton.gameObject.SetActive(false);
                }

                // A material's description is added here, after the shared lines, and not above.
                if (itemData.itemType == ItemType.material)
                {
                    MaterialModel mm = (MaterialModel)itemData;
                    message += mm.itemDesc;
                }

                infoDesc.text = message;
                // Opening the panel goes through SetInfoPanelActive, so an open craft panel is
                // closed as well.
                SetInfoPanelActive(true);
            }
        }

        /// <summary>
        /// Copies each non-empty model slot into its UI slot. Equipment slots get a refreshed
        /// durability bar, while material and instant slots get a refreshed quantity text. Slots
        /// whose type is none are skipped and keep whatever they showed before.
        /// </summary>
        public void UpdateSlotUI()
        {
            for (int i = 0; i < equipSlots.Count; i++)
            {
                Slot pmSlot = pm.prm.equipmentSlots[i];
                if (pmSlot.itemType != ItemType.none)
                {
                    equipSlots[i].SetItemImage(pmSlot.itemId);
                    equipSlots[i].SetSlotComponent(pmSlot.itemType, pmSlot.durability, pmSlot.quantity);
                    equipSlots[i].UpdateDurabilitySlider();
                }
            }

            for (int i = 0; i < materialSlots.Count; i++)
            {
                Slot pmSlot = pm.prm.materialSlots[i];
                if (pmSlot.itemType != ItemType.none)
                {
                    materialSlots[i].SetItemImage(pmSlot.itemId);
                    materialSlots[i].SetSlotComponent(pmSlot.itemType, pmSlot.durability, pmSlot.quantity);
                    materialSlots[i].UpdateQuantityText(pmSlot);
                }
            }

            for (int i = 0; i < instantSlots.Count; i++)
            {
                Slot pmSlot = pm.prm.instantSlots[i];
                if (pmSlot.itemType != ItemType.none)
                {
                    instantSlots[i].SetItemImage(pmSlot.itemId);
                    instantSlots[i].SetSlotComponent(pmSlot.itemType, pmSlot.durability, pmSlot.quantity);
                    instantSlots[i].UpdateQuantityText(pmSlot);
                }
            }
        }

        /// <summary>
        /// Opens the death screen and starts the 10-second countdown. Its callback is GameOver, and
        /// with lastMessageDuration -1 the panel stays up afterward. The countdown shows 10 down to
        /// 0, a one-second wait per number.
        /// </summary>
        public void DeadPanelFall()
        {
            deadPanelAnimator.SetTrigger("fall");
            ActivateCounterPanel(false, false, false, Color.red, 10, -1, GameOver);

            // The revive timer slider drains over the same 10 seconds as the counter.
            remainReviveTime = 10f;
            isRemainCount = true;

            SetReviveHeartContainer();

            // Coin revive is allowed only when the balance covers the cost. For example, a balance
            // of 120 against a cost of 150 disables the button.
            if (ScoreManager.Instance.GetCoinBalance() >= pm.GetReviveCost())
            {
                continueWithCoinButton.interactable = true;
            }
            else
            {
                continueWithCoinButton.interactable = false;
            }

            int cost = pm.GetReviveCost();
            reviveCostText.text = cost.ToString();
        }

        /// <summary>
        /// Clears the old revive hearts and builds three new ones. Each is initialized with its
        /// index times 0.1, which gives 0, 0.1 and 0.2.
        /// </summary>
        public void SetReviveHeartContainer()
        {
            // Unity's Destroy takes effect at the end of the frame, so the old hearts are still
            // children while the new ones are added.
            DestroyChildGameObject(reviveHeartContainer);

            int heartCount = 3;
            for (int i = 0; i < heartCount; i++)
            {
                Transform heart = Instantiate(reviveHeartPrefab, Vector3.zero, Quaternion.identity);
                heart.SetParent(reviveHeartContainer);
                heart.localPosition = Vector2.zero;
                heart.localScale = Vector2.one;
                ReviveHeart rh = heart.gameObject.GetComponent<ReviveHeart>();
                rh.Init(i * 0.1f);
            }
        }

        /// <summary>
        /// Shows the game-over result screen straight away without a revive offer. It builds the
        /// same result text as GameOver but does not call pm.GameOver.
        /// </summary>
        public void GameOverWithoutRevive()
        {
            Debug.Log("DirectDeadPanelFall()");
            deadPanelAnimator.SetTrigger("gameover");
            DeactivateCounterPanel();
            // Whether this is a best score is computed before SetScorePanel, because that method
            // stores the new best when the flag is true.
            bool isBestScore = ScoreManager.Instance.GetScore() > ScoreManager.Instance.GetBestScore();
            Debug.Log(ScoreManager.Instance.GetScore());
            Debug.Log(ScoreManager.Instance.GetBestScore());
            // The result text is the translated title, then the act number, then either the town
            // label or the stage number, then pm.lastHitFrom in red.
            string story = LanguageManager.Instance.GetTranslate("ui_zentabex") + "\n" + 
                           LanguageManager.Instance.GetTranslate("ui_act") + " " + pm.currentStageData.actNumber + ", ";
            if (pm.currentStageData.stageType == StageType.town)
            {
                story += LanguageManager.Instance.GetTranslate("sc_stage_town") + "\n";
            }
            else
            {
                story += LanguageManager.Instance.GetTranslate("ui_stage") + " " + pm.currentStageData.stageNumber + "\n";
            }
            story += "<color=red>死于 : " + pm.lastHitFrom + "</color>";
            resultLabel.text = story;
            SetScorePanel(isBestScore);
        }

        /// <summary>
        /// Writes each score category from ScoreManager.scoreData. When isBestScore is true, it
        /// marks the total with the translated best label and stores the score as the new best.
        /// </summary>
        public void SetScorePanel(bool isBestScore)
        {
            Debug.Log("PUM.SetScorePanel(" + isBestScore + ")");
            killScore.text = ScoreManager.Instance.scoreData.killScore.ToString();
            comboScore.text = ScoreManager.Instance.scoreData.comboScore.ToString();
            coinScore.text = ScoreManager.Instance.scoreData.coinScore.ToString();
            craftingScore.text = ScoreManager.Instance.scoreData.craftScore.ToString();
            shrineScore.text = ScoreManager.Instance.scoreData.shrineScore.ToString();
            questScore.text = ScoreManager.Instance.scoreData.questScore.ToString();

            totalScore.text = ScoreManager.Instance.scoreData.score.ToString();
            if ( isBestScore == true )
            {
                totalScore.text = ScoreManager.Instance.scoreData.score.ToString() + " <color=red>(" + LanguageManager.Instance.GetTranslate("ui_best") + ")</color>";
                ScoreManager.Instance.SetBestScore(ScoreManager.Instance.GetScore());
            }
            else
            {
                totalScore.text = ScoreManager.Instance.scoreData.score.ToString();
            }

            // Doubling is offered only when the run earned coins, because doubling zero adds
            // nothing.
            if (ScoreManager.Instance.scoreData.coinScore > 0)
            {
                doubleCoinButton.interactable = true;
            }
            else
            {
                doubleCoinButton.interactable = false;
            }
        }

        /// <summary>
        /// Marks an ad as running and asks AdsManager to show one. The reward is handled later in
        /// DoubleCoinCallBack.
        /// </summary>
        public void DoubleCoin()
        {
            ShowOptions opts = new ShowOptions();
            opts.resultCallback = DoubleCoinCallBack;

            pm.isAdRunning = true;
            AdsManager.Instance.ShowAd(opts, "doubleCoinWithAd");
        }

        /// <summary>
        /// A finished ad clears isAdRunning and grants the doubled coins. A failed ad also grants
        /// them. A skipped ad grants nothing.
        /// </summary>
        public void DoubleCoinCallBack(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    {
                        Debug.Log("ad finished");
                        pm.isAdRunning = false;
                        GivePlayerDoubleCoin();
                        break;
                    }
                case ShowResult.Skipped:
                    {
                        // Donothing
                        Debug.Log("skipped");
                        break;
                    }
                case ShowResult.Failed:
                    {
                        Debug.Log("failed");
                        GivePlayerDoubleCoin();
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds coinScore to the balance a second time and disables the button, so the bonus is
        /// paid once per result screen. For example, a score of 500 with coinScore 40 shows "40+40"
        /// and a total of 540, and 540 becomes the best if it beats the stored best.
        /// </summary>
        public void GivePlayerDoubleCoin()
        {
            coinScore.text = "<color=red>" + ScoreManager.Instance.scoreData.coinScore + "+" + ScoreManager.Instance.scoreData.coinScore + "</color>";
            doubleCoinButton.interactable = false;

            ScoreManager.Instance.AddCoinToBalance(ScoreManager.Instance.scoreData.coinScore);
            UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());

            SoundManager.Instance.Play("coin_use");

            bool isBestScore = (ScoreManager.Instance.GetScore() + ScoreManager.Instance.scoreData.coinScore) > ScoreManager.Instance.GetBestScore();

            if ( isBestScore == true )
            {
                totalScore.text = (ScoreManager.Instance.GetScore() + ScoreManager.Instance.scoreData.coinScore).ToString() + " <color=red>(" + LanguageManager.Instance.GetTranslate("ui_best") + ")</color>";
                ScoreManager.Instance.SetBestScore(ScoreManager.Instance.GetScore()+ScoreManager.Instance.scoreData.coinScore);
            }
            else
            {
                totalScore.text = (ScoreManager.Instance.GetScore()+ScoreManager.Instance.scoreData.coinScore).ToString();
            }
        }

        /// <summary>
        /// Works like DoubleCoin but with a different ad placement and callback.
        /// </summary>
        public void ShowAdAndGiveCoin()
        {
            ShowOptions opts = new ShowOptions();
            opts.resultCallback = ShowAdAndGiveCoinCallBack;

            pm.isAdRunning = true;
            AdsManager.Instance.ShowAd(opts, "coinWithAd");
        }

        /// <summary>
        /// A finished ad clears isAdRunning and grants 100 coins. A failed ad also grants them. A
        /// skipped ad grants nothing.
        /// </summary>
        public void ShowAdAndGiveCoinCallBack(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    {
                        Debug.Log("ad finished");
                        pm.isAdRunning = false;
                        GivePlayer100Coin();
                        break;
                    }
                case ShowResult.Skipped:
                    {
                        // Donothing
                        Debug.Log("skipped");
                        break;
                    }
                case ShowResult.Failed:
                    {
                        Debug.Log("failed");
                        GivePlayer100Coin();
                        break;
                    }
            }
        }

        /// <summary>
        /// Adds a fixed 100 coins, refreshes both coin counters and hides the button so the reward
        /// can't be claimed again from it.
        /// </summary>
        public void GivePlayer100Coin()
        {
            ScoreManager.Instance.AddCoinToBalance(100);
            UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());

            SoundManager.Instance.Play("coin_use");

            adAndCoinButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the ad-and-coin wrapper after value seconds. Invoke looks the method up by its
        /// name string, so renaming DisableAdAndCoinButtonHelper breaks this call without a compile
        /// error.
        /// </summary>
        public void DisableAdAndCoinButton(int value)
        {
            Invoke("DisableAdAndCoinButtonHelper", value);
        }

        public void DisableAdAndCoinButtonHelper()
        {
            adAndCoinWrapper.SetActive(false);
        }

        /// <summary>
        /// Starts an ad for a revive. Whether the game continues is decided in ContinuGameCallBack.
        /// </summary>
        public void ContinueGame()
        {
            Debug.Log("PUM.ContinueGame()");

            ShowOptions opts = new ShowOptions();
            opts.resultCallback = ContinuGameCallBack;

            pm.isAdRunning = true;
            AdsManager.Instance.ShowAd(opts, "reviveWithAd");
        }

        /// <summary>
        /// Reports the achievement, takes the revive cost from the balance, refreshes the coin
        /// display and then runs the same continue sequence as an ad revive.
        /// </summary>
        public void ContinueGameWithCoin()
        {
            Debug.Log("PUM.ContinueGameWithCoin()");

            GPGSManager.Instance.Achievement("YOUR_ACHIEVEMENT_ID", 100f);

            ScoreManager.Instance.RemoveCoinFromBalance(pm.GetReviveCost());
            UpdateCoinUI(ScoreManager.Instance.GetCoinBalance());
            PrepareContinueGame();
        }

        /// <summary>
        /// A finished ad clears isAdRunning, reports the achievement and continues the run. A
        /// failed ad continues without reporting. A skipped ad leaves the player on the death
        /// screen, where the countdown is still running.
        /// </summary>
        void ContinuGameCallBack(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    {
                        Debug.Log("ad finished");
                        pm.isAdRunning = false;
                        GPGSManager.Instance.Achievement("YOUR_ACHIEVEMENT_ID", 100f);
                        PrepareContinueGame();
                        break;
                    }
                case ShowResult.Skipped:
                    {
                        // Donothing
                        Debug.Log("skipped");
                        break;
                    }
                case ShowResult.Failed:
                    {
                        Debug.Log("failed");
                        PrepareContinueGame();
                        break;
                    }
            }
        }

        /// <summary>
        /// The death countdown is stopped first; otherwise its GameOver callback would still fire.
        /// The new countdown uses isOverlap true, which skips the "on" trigger because the counter
        /// panel is already shown. It counts 3 down to 0, then calls ContinueGameGo, and fades out
        /// 1 second later.
        /// </summary>
        private void PrepareContinueGame()
        {
            StopCoroutine(lastCounterCoroutine);
            ActivateCounterPanel(true, true, true, Color.white, 3, 1, ContinueGameGo);   
            deadPanelAnimator.SetTrigger("continue");
            pm.ContinueGame();
            pm.cc.Zoom(pm.cc.basicCameraSize, 1f);
        }

        /// <summary>
        /// Runs at the end of the continue countdown. It resumes the em side, shows the translated
        /// start text and only then sets isGamePlaying true.
        /// </summary>
        public void ContinueGameGo()
        {
            Debug.Log("ContinueGameGo");
            pm.em.ContinueGame();
            SetCounterPanelTextAs(LanguageManager.Instance.GetTranslate("ui_start"), string.Empty);
            pm.isGamePlaying = true;
        }

        /// <summary>
        /// pm.GameOver is called before the result screen is built. The rest matches
        /// GameOverWithoutRevive.
        /// </summary>
        public void GameOver()
        {
           Debug.Log("PUM.GameOver()");

            pm.GameOver();

            deadPanelAnimator.SetTrigger("gameover");
            DeactivateCounterPanel();
            
            bool isBestScore = ScoreManager.Instance.GetScore() > ScoreManager.Instance.GetBestScore();
            string story = LanguageManager.Instance.GetTranslate("ui_zentabex") + "\n" + 
                           LanguageManager.Instance.GetTranslate("ui_act") + " " + pm.currentStageData.actNumber + ", ";

            if (pm.currentStageData.stageType == StageType.town)
            {
                story += LanguageManager.Instance.GetTranslate("sc_stage_town") + "\n";
            }
            else
            {
                story += LanguageManager.Instance.GetTranslate("ui_stage") + " " + pm.currentStageData.stageNumber + "\n";
            }

            story += "<color=red>死于 : " + pm.lastHitFrom + "</color>";

            resultLabel.text = story;
            SetScorePanel(isBestScore);
        }

        /// <summary>
        /// Shows the clear screen. Its text always uses the stage number, even for town stages, and
        /// ends with the translated clear message in red.
        /// </summary>
        public void ClearGame()
        {
            Debug.Log("PUM.ClearGame()");
            deadPanelAnimator.SetTrigger("cleargame");
            DeactivateCounterPanel();
            bool isBestScore = ScoreManager.Instance.GetScore() > ScoreManager.Instance.GetBestScore();

            string story = LanguageManager.Instance.GetTranslate("ui_zentabex") + "\n" + 
                           LanguageManager.Instance.GetTranslate("ui_act") + " " + pm.currentStageData.actNumber + ", " + 
                           LanguageManager.Instance.GetTranslate("ui_stage") + " " + pm.currentStageData.stageNumber + "\n" + 
                           "<color=red>" + LanguageManager.Instance.GetTranslate("ui_cleargame") + "</color>";

            // SetScorePanel stores a new best already when isBestScore is true. The check below
            // then compares against that updated best.
            SetScorePanel(isBestScore);

            // update score
            if (ScoreManager.Instance.GetScore() > ScoreManager.Instance.GetBestScore())
            {
                ScoreManager.Instance.SetBestScore(ScoreManager.Instance.GetScore());
            }

            resultLabel.text = story;
        }

        /// <summary>
        /// withGradation toggles the gradient image, and isOverlap false fires the panel's "on"
        /// trigger. The isFadeout parameter is not passed on; the coroutine always receives true,
        /// so any run with a lastMessageDuration other than -1 ends by turning the panel off.
        /// </summary>
        public void ActivateCounterPanel(bool isOverlap, bool isFadeout, bool withGradation, Color color, int duration, int lastMessageDuration, Action callback)
        {
            if (withGradation)
            {
                counterGradation.enabled = true;
            }
            else
            {
                counterGradation.enabled = false;
            }
            counterText.text = duration.ToString();
            counterText.color = color;

            if (!isOverlap)
            {
                counterPanelAnimator.SetTrigger("on");
            }

            // Only this newest handle is kept, so any earlier counter started here can no longer
            // be stopped through lastCounterCoroutine.
            lastCounterCoroutine = StartCoroutine(StartCounterCo(duration, lastMessageDuration, callback, true));
        }

        public void DeactivateCounterPanel()
        {
            counterPanelAnimator.SetTrigger("off");
        }

        /// <summary>
        /// This runs synchronously up to its first yield, so the cleared text is replaced by the
        /// first number in the same frame. It counts from duration down to 0, so duration 3 shows
        /// 3, 2, 1, 0 over four seconds with a "pop" sound for each number. A duration of 0 skips
        /// the count and calls the callback at once.
        /// </summary>
        IEnumerator StartCounterCo(int duration, int lastMessageDuration, Action callback, bool isFadeout)
        {
            SetCounterPanelTextAs(string.Empty, string.Empty);

            int countDuration = duration;
            int remainCount = countDuration;
            if (duration > 0)
            {
                while (remainCount > -1)
                {
                    counterText.text = remainCount.ToString();
                    SoundManager.Instance.Play("pop");
                    yield return new WaitForSeconds(1f);
                    remainCount--;
                }
            }
            
            if (callback != null)
            {
                callback();
            }

            // A lastMessageDuration of -1 leaves the panel up after the callback. Any other value
            // waits that many seconds and then turns the panel off.
            if (lastMessageDuration != -1)
            {
                yield return new WaitForSeconds(lastMessageDuration);
                if (isFadeout)
                {
                    counterPanelAnimator.SetTrigger("off");
                }
            }
        }

        private void SetCounterPanelTextAs(string message1, string message2)
        {
            counterText.text = message1;
            subCounterText.text = message2;
        }

        /// <summary>
        /// Sets the combo text before triggering the animation, so the animation shows the new
        /// message.
        /// </summary>
        public void UpdateKillComboUI(string message)
        {
            killComboText.text = message;
            killComboAnimator.SetTrigger("update");
        }

        /// <summary>
        /// Uses realtimeSinceStartup, which is not affected by Time.timeScale, so the deadline
        /// keeps moving while the game is paused. With the default lifetime of 4, a call at 100
        /// seconds sets the deadline to 104.
        /// </summary>
        public void ExpandPanelDeactiveTime()
        {
            infoPanelDeactiveTime = Time.realtimeSinceStartup + infoPanelLifeTime;
        }

        /// <summary>
        /// Starts the blink only the first time a craft event occurs. isCraftEventOccur is not
        /// reset in this class, so later calls do nothing.
        /// </summary>
        public void SetCraftButtonBlink()
        {
            if (!isCraftEventOccur)
            {
                StartCoroutine(CraftButtonBlinkCo());
                isCraftEventOccur = true;
            }
        }

        /// <summary>
        /// Alternates between colorA and colorB every 0.5 seconds until the craft button is
        /// clicked. The clicked flag is checked only between waits, so the loop can take up to half
        /// a second to stop.
        /// </summary>
        IEnumerator CraftButtonBlinkCo()
        {
            bool isColorA = true;
            while (!craftPanelButtonClicked)
            {
                if (isColorA)
                {
                    craftPanelOpenButtonImage.color = colorA;
                }
                else
                {
                    craftPanelOpenButtonImage.color = colorB;
                }
                isColorA = !isColorA;
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// The item must exist in itemDictionary, or the lookup throws. The unlock message is the
        /// translated "ui_unlockmessage" format, with the translated item name as {0}.
        /// </summary>
        public void UnlockItem(string itemId)
        {
            SoundManager.Instance.Play("success");
            ItemModel im = RepositoryManager.Instance.itemDictionary[itemId];
            unlockItemImage.sprite = SpriteManager.Instance.GetSprite(im.itemImage);
            unlockMessage.text = string.Format(LanguageManager.Instance.GetTranslate("ui_unlockmessage"), LanguageManager.Instance.GetTranslate(itemId));
            unlockUnimator.SetTrigger("update");
        }

        /// <summary>
        /// The enemy sprite is looked up as "enemy_" plus the enemy id. For example, with three
        /// stars and gameDifficulty 2, the first two stars are filled and yellow and the third is
        /// empty and white.
        /// </summary>
        public void UnlockEnemy(string enemyId, int gameDifficulty)
        {
            SoundManager.Instance.Play("success");
            EnemyModel em = RepositoryManager.Instance.enemyDictionary[enemyId];
            enemyImage.sprite = SpriteManager.Instance.GetSprite("enemy_" + em.enemyId);
            enemyName.text = em.enemyName;
            enemyUnlockUnimator.SetTrigger("update");

            for (int i = 0; i < stars.Length; i++)
            {
                if (i < gameDifficulty)
                {
                    stars[i].sprite = filledStar;
                    stars[i].color = Color.yellow;
                }
                else
                {
                    stars[i].sprite = emptyStar;
                    stars[i].color = Color.white;
                }
            }
        }

        public void SetSlotLockState(bool value)
        {
            if (value)
            {
                slotLockButtonImage.sprite = lockedSprite;
            }
            else
            {
                slotLockButtonImage.sprite = unlockedSprite;
            }
        }

        /// <summary>
        /// Sets the description and progress first and then plays the "show" animation, so the
        /// panel appears with current values.
        /// </summary>
        public void InitQuestPanel(string questDesc, int questValue, int questGoal)
        {
            UpdateQuestDesc(questDesc);
            UpdateQuestPanel(questValue, questGoal);

            questAnimator.SetTrigger("show");
        }

        public void UpdateQuestDesc(string questDesc)
        {
            this.questDesc.text = questDesc;
        }

        /// <summary>
        /// The slider's maximum is the goal. For example, questValue 3 and questGoal 5 fill it
        /// three fifths and show "3/5".
        /// </summary>
        public void UpdateQuestPanel(int questValue, int questGoal)
        {
            questSlider.maxValue = questGoal;
            questSlider.value = questValue;
            this.questValue.text = questValue.ToString() + "/" + questGoal.ToString();
        }

        /// <summary>
        /// Assigns the next quest at once but shows it only after 3 seconds. The helper is invoked
        /// by its name string, so renaming it breaks the call silently.
        /// </summary>
        public void QuestComplete()
        {
            QuestManager.Instance.AssignNewQuest();
            Invoke("QuestCompleteHelper" , 3f);
        }

        /// <summary>
        /// Reads the new quest from QuestManager. The questGoal lookup requires an entry for the
        /// current questId. The translated "quest_" text is a format string that takes the goal as
        /// {0}.
        /// </summary>
        private void QuestCompleteHelper()
        {
            string questId = QuestManager.Instance.questId;
            int questValue = QuestManager.Instance.questValue;
            int questGoal = QuestManager.Instance.questGoal[QuestManager.Instance.questId];
            string questDesc = string.Format(LanguageManager.Instance.GetTranslate("quest_" + questId), questGoal);
            InitQuestPanel(questDesc, questValue, questGoal);
        }

        /// <summary>
        /// Children are gathered into a list before any Destroy call, so the loop over the
        /// transform's children runs over a finished list. The objects disappear at the end of the
        /// frame.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }
            children.ForEach(child => Destroy(child));
        }
    }
}
