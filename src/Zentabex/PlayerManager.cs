/*
 * Keeps the player's state for a run: it spawns the character on the map, holds the equipment,
 * material and instant slot lists, and keeps health, experience, coins and the attack-range
 * preview in step with them. Pickups enter through GiveItemToPlayer, which picks a slot with
 * GetFirstAvalableSlotIndex, writes it with AddItemToSlot and then attaches the matching prefab to
 * the character's bone transforms. Dropping, using, breaking and crafting from slots go through
 * their own methods, and each one mirrors its change into pm.pum so the slot UI matches the lists
 * held here. SpawnPlayer has to run before any method that reads player, and InitSlots has to run
 * before the slot accessors are read.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using SYNONEX;

namespace Zentabex
{
    /// <summary>
    /// Unity component that works beside a PlayManager on the same GameObject and reaches the rest
    /// of the game through it and through the singleton managers.
    /// </summary>
    public class PlayerManager : MonoBehaviour
    {
        // ======================================================================
        //                         Player variables
        // ======================================================================

        #region PLAYER_VARIABLES
        PlayManager          _pm;
        /// <summary>
        /// Lazily looks up the PlayManager on this GameObject on first access and caches it in _pm,
        /// so later accesses skip the GetComponent call.
        /// </summary>
        PlayManager          pm
        {
            get 
            {
                if (_pm == null)
                    _pm = GetComponent<PlayManager>();
                return _pm;
            }
        }

        /// <summary>
        /// Character component found on the prefab instantiated by SpawnPlayer; it stays unset
        /// until a spawn succeeds.
        /// </summary>
        public Player           player;
        /// <summary>
        /// Level derived from playerExp by AddExpToPlayer; it starts at 1, which matches zero
        /// experience under that formula.
        /// </summary>
        public int playerLevel = 1;
        public int              playerExp;
        public bool isPlayerDead = false;
        public Transform reviveEffect;
        /// <summary>
        /// Equipment index of the weapon slot; unlike the other equipment indices it has no
        /// initializer, so it is zero unless set in the Inspector, which matches slot 0 in the
        /// summary above.
        /// </summary>
        public int              weaponSlotIndex;
        /// <summary>
        /// Index of the potion entry in instantSlots; it has no initializer, so it is zero unless
        /// set in the Inspector, and InitSlots puts the potion slot at position 0.
        /// </summary>
        public int              potionSlotIndex;

        [Header("Range UI")]
        public Transform attackGridWrapper;
        public GameObject attackGridPrefab;
        #endregion

        #region EQUIPMENT_SLOTS
        /// <summary>
        /// 0. weapon
        /// 1. tool
        /// 2. armor
        /// 3. shield
        /// 4. helmet
        /// </summary>
        [Header("Equipment Slot")]
        public List<Slot> equipmentSlots = new List<Slot>();

        /// <summary>
        /// Each of these accessors indexes equipmentSlots directly, so reading one before InitSlots
        /// has filled the list with five entries throws an out-of-range exception.
        /// </summary>
        public Slot weaponSlot { get{ return equipmentSlots[weaponSlotIndex]; } }
        public int toolSlotIndex = 1;
        public Slot toolSlot { get { return equipmentSlots[toolSlotIndex]; } }
        public int armorSlotIndex = 2;
        public Slot armorSlot { get { return equipmentSlots[armorSlotIndex]; } }
        public int shieldSlotIndex = 3;
        public Slot shieldSlot { get { return equipmentSlots[shieldSlotIndex]; } }
        public int helmetSlotIndex = 4;
        public Slot helmetSlot { get { return equipmentSlots[helmetSlotIndex]; } }
        #endregion

        #region MATERIAL_SLOTS
        /// <summary>
        /// 0. none
        /// 1. material
        /// </summary>
        [Header("Material Slot")]
        public List<Slot> materialSlots = new List<Slot>();
        #endregion

        #region INSTANT_SLOTS
        /// <summary>
        /// 0. potion
        /// 1. bomb
        /// </summary>
        [Header("Instant Slot")]
        public List<Slot> instantSlots = new List<Slot>();

        /// <summary>
        /// Potion and bomb accessors index instantSlots, which InitSlots fills with the potion at 0
        /// and the bomb at 1, matching the default index values.
        /// </summary>
        public Slot potionSlot { get { return instantSlots[potionSlotIndex]; } }
        public int bombSlotIndex    = 1;
        public Slot bombSlot        { get { return instantSlots[bombSlotIndex]; } }
        #endregion

        /// <summary>
        /// Keyboard shortcuts for the instant slots, polled every frame: Q uses the potion slot and
        /// W uses the bomb slot.
        /// </summary>
        void Update()
        {
            // The else-if means that when both keys go down in the same frame, only the potion is
            // used.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                UseItemInSlot(SlotType.InstantSlot, potionSlotIndex, false);
            }
            else if (Input.GetKeyDown(KeyCode.W))
            {
                UseItemInSlot(SlotType.InstantSlot, bombSlotIndex, false);
            }
        }

        // ======================================================================
        //                        Player related method
        // ======================================================================

        #region GENERAL_METHODS
        public void SpawnPlayer(MapNode grid, CharacterModel characterData)
        {
            Debug.Log("PM.SpawnPlayer(" + characterData.characterId + ")");

            // Terrain codes below the block value count as standable, so any terrain at or past
            // block rejects the spawn.
            var isValidMapTerrain = pm.mm.map.terrain[grid.x, grid.y] < (int)MapTerrainType.block;
            // Besides an empty cell, two other object codes are accepted as spawn cells.
            var isValidMapObject = (pm.mm.map.objects[grid.x, grid.y] == (int)MapObjectType.none || pm.mm.map.objects[grid.x, grid.y] == 28 || pm.mm.map.objects[grid.x, grid.y] == 25); // null || altar_1 || portal_1

            if (isValidMapTerrain && isValidMapObject)
            {   
                Vector3 position                    = pm.mm.GetPositionFromMapNode(grid);
                GameObject player_Prefab            = RepositoryManager.Instance.fieldCharacterDictionary[characterData.characterId];

                // The prefab is picked by character id from the repository dictionary, so an id
                // missing from fieldCharacterDictionary throws a KeyNotFoundException here.
                GameObject player_Object            = Instantiate(player_Prefab, position, Quaternion.identity);
                this.player                         = player_Object.GetComponent<Player>();
                // The character always starts facing Up on the requested grid node.
                this.player.Init(grid, Direction.Up, characterData);

                // Marks the cell as occupied by the player on the map data so that other map logic
                // sees the player there.
                pm.mm.map.SetObjectData(grid, MapObjectType.player); // map없이 pm.SpawnPlayer가 될수 있는 여지를 제거

                // Hands the new character's transform to pm.cc as its target.
                pm.cc.SetTarget(player.transform);
            }
            else
            {
                Debug.Log("it is not possible to spawn player here(" + grid.x + "," + grid.y + ")");
            }

            // Runs whether or not the spawn succeeded, so the slot lists are reset even when no
            // character was created.
            this.InitSlots();
        }

        #region HAND_SLOTS_METHOD(Weapon or Tool)

        /// <summary>
        /// Shows a weapon or tool model in the character's hand transforms; only one of the two is
        /// shown at a time, and showing one clears whatever was held before.
        /// </summary>
        public void SetWeaponOrToolToPlayer(ItemModel _equipment)
        {
            // wear only weapon or tool at a time
            if (weaponSlot.itemType != ItemType.none || toolSlot.itemType != ItemType.none)
            {
                // The flag is read from the slot lists as they are on entry, so when
                // GiveItemToPlayer calls this after AddItemToSlot, the slot just filled already
                // counts as equipped.
                player.animator.SetBool("isEquipped", true);
            }

            GameObject equipment = null;
            if (_equipment.itemType == ItemType.weapon)
            {
                WeaponModel weapon = (WeaponModel)_equipment;
                // A fist weapon or a hand tool returns before anything is cleared, so the model
                // already in hand and the visual flags are left as they were.
                if (weapon.weaponType == WeaponType.fist)
                    return ;

                equipment = RepositoryManager.Instance.equipWeaponDictionary[_equipment.itemId];
            }
            else if (_equipment.itemType == ItemType.tool)
            {
                ToolModel tool = (ToolModel)_equipment;
                if (tool.toolType == ToolType.hand)
                    return ;

                equipment = RepositoryManager.Instance.equipToolDictionary[_equipment.itemId];
            }

            // 이미 무언가 입고 있으면 제거한다.
            ClearWeaponOrToolFromPlayer();

            // Places one copy of the prefab at each hand transform and parents it there, so the
            // model follows the animated bone.
            if (equipment != null)
            {
                for (int i = 0; i < player.hand.Length; i++)
                {
                    var _position = player.hand[i].position;
                    var _rotation = player.hand[i].rotation;
                    GameObject item = Instantiate(equipment, _position, _rotation);

                    item.transform.SetParent(player.hand[i]);
                }   
            }

            // Any item type other than weapon or tool leaves equipment null, so the hands are
            // emptied and the equipped idle animation is turned off.
            if (equipment == null)
            {
                // if player receive empty(nothing, fist), disable weapon/tool idle animation
                player.animator.SetBool("isEquipped", false);
            }

            // Both flags are reset first, so after the call exactly one of them is true for a
            // weapon or a tool and neither is true for other types; PutDownItemFromSlot reads
            // these flags to decide what to swap in.
            player.isEquipToolVisual = player.isEquipWeaponVisual = false;
            if (_equipment.itemType == ItemType.weapon)
            {
                player.isEquipWeaponVisual = true;
            }
            else if (_equipment.itemType == ItemType.tool)
            {
                player.isEquipToolVisual = true;
            }
        }
        #endregion

        #region BODIES_SLOTS_METHOD(Armor)

        /// <summary>
        /// Puts the armor model on every body transform, after removing any armor already there.
        /// </summary>
        public void SetArmorToPlayer(ItemModel _armor)
        {
            GameObject equipment = null;

            // A direct dictionary index, so an unknown armor id throws here before anything
            // already worn is removed.
            equipment = RepositoryManager.Instance.equipArmorDictionary[_armor.itemId];

            // 이미 무언가 입고 있으면 제거한다.
            ClearArmorFromPlayer();

            // Clearing happens before instantiating; Unity's Destroy only takes effect at the end
            // of the frame, but the new models are not yet children when the clear loop runs, so
            // they survive.
            if (equipment != null)
            {
                for (int i = 0; i < player.bodies.Length; i++)
                {
                    var _position = player.bodies[i].position;
                    var _rotation = player.bodies[i].rotation;

                    GameObject item = Instantiate(equipment, _position, _rotation);
                    item.transform.SetParent(player.bodies[i]);
                    // Scale is reset to one after parenting, so the model gets its prefab
                    // proportions relative to the bone rather than keeping its world scale.
                    item.transform.localScale = Vector3.one;
                }   
            }
        }
        #endregion

        #region LEFTHAND_SLOTS_METHOD(Shield)

        /// <summary>
        /// Mirror of SetArmorToPlayer for the left-hand transforms; a shield id missing from the
        /// dictionary throws before the old shield is removed.
        /// </summary>
        public void SetShieldToPlayer(ItemModel _shield)
        {
            GameObject equipment = null;

            equipment = RepositoryManager.Instance.equipShieldDictionary[_shield.itemId];

            // 이미 무언가 입고 있으면 제거한다.
            ClearShieldFromPlayer();

            if (equipment != null)
            {
                for (int i = 0; i < player.lefthand.Length; i++)
                {
                    var _position = player.lefthand[i].position;
                    var _rotation = player.lefthand[i].rotation;

                    GameObject item = Instantiate(equipment, _position, _rotation);
                    item.transform.SetParent(player.lefthand[i]);
                    item.transform.localScale = Vector3.one;
                }   
            }
        }
        #endregion

        #region HEADS_SLOTS_METHOD(Helmet)

        /// <summary>
        /// Swaps the head model for the given helmet prefab on every head transform.
        /// </summary>
        public void SetHelmetToPlayer(ItemModel _helmet)
        {
            GameObject equipment = null;

            // Clearing with false keeps the default helmet from being spawned and then immediately
            // buried under the new one.
            equipment = RepositoryManager.Instance.equipHelmetDictionary[_helmet.itemId];

            // 이미 무언가 입고 있으면 제거한다.
            ClearHelmetFromPlayer(false);

            if (equipment != null)
            {
                for (int i = 0; i < player.heads.Length; i++)
                {
                    var _position = player.heads[i].position;
                    var _rotation = player.heads[i].rotation;

                    GameObject item = Instantiate(equipment, _position, _rotation);
                    item.transform.SetParent(player.heads[i]);
                    item.transform.localScale = Vector3.one;
                }   
            }
        }

        /// <summary>
        /// Instantiates the character's own default helmet transform on each head transform; when
        /// the character has none, nothing is added.
        /// </summary>
        public void SetDefaultHelmetToPlayer()
        {
            Transform equipment = player.defaultHelmet;

            if (equipment != null)
            {
                for (int i = 0; i < player.heads.Length; i++)
                {
                    var _position = player.heads[i].position;
                    var _rotation = player.heads[i].rotation;

                    Transform item = Instantiate(equipment, _position, _rotation);
                    item.SetParent(player.heads[i]);
                    item.localScale = Vector3.one;
                }   
            }
        }

        #endregion

        #region CLEAR_EQUIPPED_ITEM

        /// <summary>
        /// put down weapon and tool item from hand
        /// </summary>
        public void ClearWeaponOrToolFromPlayer()
        {
            // Destroys every child of each hand transform, which removes any weapon or tool model
            // placed there by SetWeaponOrToolToPlayer.
            for (int i = 0; i < player.hand.Length; i++)
            {
                foreach (Transform item in player.hand[i])
                {
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// put down armor from body
        /// </summary>
        public void ClearArmorFromPlayer()
        {
            for (int i = 0; i < player.bodies.Length; i++)
            {
                foreach (Transform item in player.bodies[i])
                {
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// put down shield from lefthand
        /// </summary>
        public void ClearShieldFromPlayer()
        {
            for (int i = 0; i < player.lefthand.Length; i++)
            {
                foreach (Transform item in player.lefthand[i])
                {
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// put down helmet from head
        /// </summary>
        /// <param name="wearDefaultHelmet"></param>
        public void ClearHelmetFromPlayer(bool wearDefaultHelmet)
        {
            // Destroys every child of each head transform; with true, the default helmet is put
            // back afterwards, which is how PutDownItemFromSlot restores the bare head.
            for (int i = 0; i < player.heads.Length; i++)
            {
                foreach (Transform item in player.heads[i])
                {
                    Destroy(item.gameObject);
                }
            }

            if (wearDefaultHelmet)
            {
                this.SetDefaultHelmetToPlayer();    
            }
        }

        #endregion

        #endregion


        // ======================================================================
        //                     Inventory & slots related method
        // ======================================================================

        #region INVENTORY_METHODS
        public void InitSlots()
        {
            // add equipment slots
            equipmentSlots.Clear();
            // Five equipment slots in the order weapon, tool, armor, shield, helmet, all enabled
            // and empty.
            for (int i = 0; i < 5; i++)
            {
                var slotData                    = new Slot(
                                                    i,
                                                    true, 
                                                    ItemType.none,
                                                    string.Empty,
                                                    string.Empty, 
                                                    string.Empty, 
                                                    0,
                                                    0);
                equipmentSlots.Add(slotData);
            }


            // add material slots
            materialSlots.Clear();
            // Eight material slots, all starting empty; GetFirstAvalableSlotIndex searches this
            // list in index order.
            for (int i = 0; i < 8; i++)
            {
                var slotData                    = new Slot(
                                                    i,
                                                    true, 
                                                    ItemType.none,
                                                    string.Empty,
                                                    string.Empty, 
                                                    string.Empty, 
                                                    0,
                                                    0);
                materialSlots.Add(slotData);
            }

            // add instant slots
            instantSlots.Clear();
            // Unlike the other lists, the instant slots start typed as potion and bomb with
            // quantity 0 and their item data already loaded, so pickups only raise the quantity.
            var potionSlotData                  = new Slot(0, true, ItemType.potion, "potion_hp", "HP Potion", string.Empty, 0, 0);
            potionSlotData.itemData = RepositoryManager.Instance.potionDictionary["potion_hp"];
            instantSlots.Add(potionSlotData);

            var bombSlotData                    = new Slot(1, true, ItemType.bomb, "bomb", "Bomb", string.Empty, 0, 0);
            bombSlotData.itemData = RepositoryManager.Instance.bombDictionary["bomb"];
            instantSlots.Add(bombSlotData);

            // Enables the equipment and material slots in both the data and the UI; the instant
            // slots are not touched by OpenSlots.
            this.OpenSlots();
        }

        /// <summary>
        /// Marks every equipment and material slot enabled and sends the same index to
        /// pm.pum.SetSlotEnable, so the data lists and the UI slot lists have to be the same
        /// length.
        /// </summary>
        public void OpenSlots()
        {
            for (int i = 0; i < equipmentSlots.Count; i++)
            {
                equipmentSlots[i].isEnabled     = true;
                pm.pum.SetSlotEnable(pm.pum.equipSlots , i, true);
            }

            for (int i = 0; i < materialSlots.Count; i++)
            {
                materialSlots[i].isEnabled      = true;
                pm.pum.SetSlotEnable(pm.pum.materialSlots , i, true);
            }
        }

        /// <summary>
        /// Returns the slot an item of this type should go into, or -1 when there is none.
        /// Equipment, potion and bomb each map to one fixed index, so those types never get -1 and
        /// a new piece of equipment always overwrites its slot. Scrolls and any other unlisted
        /// types fall through to -1.
        /// </summary>
        public int GetFirstAvalableSlotIndex(ItemType itemType, string itemId)
        {
            if (itemType == ItemType.weapon) // slot type : weapon
            {
                return weaponSlotIndex;
            }
            if (itemType == ItemType.tool) // slot type : tool
            {
                return toolSlotIndex;
            }
            if (itemType == ItemType.armor) // slot type : armor
            {
                return armorSlotIndex;
            }
            if (itemType == ItemType.shield) // slot type : shield
            {
                return shieldSlotIndex;
            }
            if (itemType == ItemType.helmet) // slot type : helmet
            {
                return helmetSlotIndex;
            }
            if (itemType == ItemType.potion) // slot type : potion
            {
                return potionSlotIndex;
            }
            if (itemType == ItemType.bomb) // slot type : bomb
            {
                return bombSlotIndex;
            }
            // Materials stack first: with slots [wood, empty, stone, empty, ...], a stone goes to
            // index 2, and a new iron goes to index 1, the first empty slot. When all eight slots
            // hold other ids, the result is -1.
            if (itemType == ItemType.material) // slot type : material
            {
                // find slot which already holds the same itemId
                for (int i = 0; i < materialSlots.Count; i++)
                {
                    if (materialSlots[i].itemId == itemId)
                    {
                        return i;
                    }
                }
               

                // find first none item slot index
                for (int i = 0; i < materialSlots.Count; i++)
                {
                    if (materialSlots[i].itemType == ItemType.none)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Writes an item into the slot chosen by GetFirstAvalableSlotIndex and updates that slot's
        /// UI. Equipment replaces whatever was in the slot. Potions and bombs add to the stored
        /// count. Materials add to a matching stack, or fill an empty slot.
        /// </summary>
        public void AddItemToSlot(int slotIndex, ItemType itemType, string itemId, int durability, int quantity)
        {
            // Equipment overwrites type, id, durability and quantity outright; nothing from the
            // previous occupant is kept or dropped here.
            if (itemType == ItemType.weapon || itemType == ItemType.tool || itemType == ItemType.armor || itemType == ItemType.shield || itemType == ItemType.helmet) // slot type : weapon tool armor shield helmet
            {
                equipmentSlots[slotIndex].itemType  = itemType;
                equipmentSlots[slotIndex].itemId    = itemId;
                equipmentSlots[slotIndex].durability    = durability;
                equipmentSlots[slotIndex].quantity  = quantity;

                if (itemType == ItemType.weapon)
                {
                    // Weapon data is loaded from the repository and its range is computed by
                    // InitRange before UpdateAttackGrid below draws it.
                    equipmentSlots[slotIndex].itemData      = RepositoryManager.Instance.weaponDictionary[itemId];
                    var _weapon = ((WeaponModel)equipmentSlots[slotIndex].itemData);
                    _weapon.InitRange();
                    // For reloading weapons the magazine is refilled to capacity and the HUD is
                    // sized to it; any reload in progress for the previous weapon is stopped in
                    // both branches, so its coroutine cannot finish against the new weapon.
                    if (_weapon.isReloadingType)
                    {
                        player.remainProjectile = _weapon.capacity;
                        player.capacityHUD.SetCapacityHUDActive(true);
                        player.capacityHUD.Init(_weapon.capacity);
                        if (player.reloadingCoroutine != null)
                        {
                            StopCoroutine(player.reloadingCoroutine); 
                            player.isProjectileReloading = false;
                        }
                    }
                    else
                    {
                        player.capacityHUD.SetCapacityHUDActive(false);
                        if (player.reloadingCoroutine != null)
                        {
                            StopCoroutine(player.reloadingCoroutine); 
                            player.isProjectileReloading = false;
                        }
                    }
                    // Redraws the range tiles now that the weapon slot has changed.
                    this.UpdateAttackGrid();
                }
                else if (itemType == ItemType.tool)
                {
                    equipmentSlots[slotIndex].itemData      = RepositoryManager.Instance.toolDictionary[itemId];
                }
                else if (itemType == ItemType.armor)
                {
                    equipmentSlots[slotIndex].itemData      = RepositoryManager.Instance.armorDictionary[itemId];
                }
                else if (itemType == ItemType.shield)
                {
                    equipmentSlots[slotIndex].itemData      = RepositoryManager.Instance.shieldDictionary[itemId];
                }
                else if (itemType == ItemType.helmet)
                {
                    equipmentSlots[slotIndex].itemData      = RepositoryManager.Instance.helmetDictionary[itemId];
                }
                // Runs after the type branches, so itemData is already the object looked up for
                // this type when its stats are assigned.
                equipmentSlots[slotIndex].itemData.stats    = RepositoryManager.Instance.GetItemStats(itemId);

                // update player ui
                pm.pum.equipSlots[slotIndex].SetItemImage(itemId);
                pm.pum.equipSlots[slotIndex].SetSlotComponent(itemType, durability, quantity);
            }
            else if (itemType == ItemType.potion) // slot type : potion
            {
                // Only the count changes here; type, id and item data were set once by InitSlots.
                // With 2 potions stored and 1 picked up, the slot shows 3.
                instantSlots[slotIndex].quantity += quantity;
                
                // update player ui
                pm.pum.instantSlots[slotIndex].UpdateQuantityText(instantSlots[slotIndex]);
                pm.pum.instantSlots[slotIndex].animator.SetTrigger("update");
            }
            else if (itemType == ItemType.bomb) // slot type : bomb
            {
                instantSlots[slotIndex].quantity += quantity;
                
                // update player ui
                pm.pum.instantSlots[slotIndex].UpdateQuantityText(instantSlots[slotIndex]);
                pm.pum.instantSlots[slotIndex].animator.SetTrigger("update");
            }
            else if (itemType == ItemType.material || itemType == ItemType.scroll) // slot type : material
            {
                // A non-empty slot here is one GetFirstAvalableSlotIndex found holding the same
                // id, so the quantity just stacks; an empty slot gets the full item record
                // instead.
                if (materialSlots[slotIndex].itemType != ItemType.none)
                {
                    materialSlots[slotIndex].quantity += quantity;
                
                    // update player ui
                    pm.pum.materialSlots[slotIndex].UpdateQuantityText(materialSlots[slotIndex]);
                    pm.pum.materialSlots[slotIndex].animator.SetTrigger("update");
                }
                else // new item can be added only in none slot
                {
                    materialSlots[slotIndex].itemType   = itemType;
                    materialSlots[slotIndex].itemId     = itemId;
                    materialSlots[slotIndex].durability     = durability;
                    materialSlots[slotIndex].quantity   = quantity;

                    if (itemType == ItemType.material)
                    {
                        materialSlots[slotIndex].itemData       = RepositoryManager.Instance.materialDictionary[itemId];
                    }
                    else if (itemType == ItemType.tool)
                    {
                        materialSlots[slotIndex].itemData       = RepositoryManager.Instance.toolDictionary[itemId];
                    }
                    else if (itemType == ItemType.scroll)
                    {

                    }
                    
                    // update player ui
                    pm.pum.materialSlots[slotIndex].SetItemImage(itemId);
                    pm.pum.materialSlots[slotIndex].SetSlotComponent(itemType, durability, quantity);
                }
            }
        }

        /// <summary>
        /// Reacts to a click on a slot. For an occupied equipment or material slot it remembers the
        /// selection on pm.pum and shows the item in the info panel; clicking an empty slot does
        /// nothing. An instant slot is used at once instead.
        /// </summary>
        public void SelectSlotUI(SlotType slotType, int slotIndex, bool force)
        {
            if (slotType == SlotType.EquipmentSlot) // slot type : equipment
            {
                // if not none, update info panel
                if (equipmentSlots[slotIndex].itemType != ItemType.none)
                {
                    pm.pum.lastSelectSlotType   = slotType;
                    pm.pum.lastSelectSlotIndex  = slotIndex;
                    pm.pum.UpdateInfoPanel(equipmentSlots[slotIndex].itemData, slotIndex);
                }
            }
            else if (slotType == SlotType.MaterialSlot) // slot type : material
            {
                // if not none, update info panel
                if (materialSlots[slotIndex].itemType != ItemType.none)
                {
                    pm.pum.lastSelectSlotType   = slotType;
                    pm.pum.lastSelectSlotIndex  = slotIndex;
                    pm.pum.UpdateInfoPanel(materialSlots[slotIndex].itemData, slotIndex);
                }
            }
            else if (slotType == SlotType.InstantSlot) // slot type : instant
            {
                UseItemInSlot(slotType, slotIndex, false);
            }
        }

        /// <summary>
        /// Drops the item in a slot onto the player's map node as a map item carrying its
        /// durability and quantity, then empties the slot. Any slot type other than EquipmentSlot
        /// selects the material lists. Emptying an equipment slot also updates the character's
        /// models, the reload state, health and the range preview.
        /// </summary>
        public void PutDownItemFromSlot(SlotType slotType, int slotIndex, bool force)
        {
            List<Slot>          targetSlots     = null;
            List<SlotScript>    targetSlotScripts = null;
            if (slotType == SlotType.EquipmentSlot)
            {
                targetSlots                     = equipmentSlots;
                targetSlotScripts               = pm.pum.equipSlots;
            }
            else
            {
                targetSlots                     = materialSlots;
                targetSlotScripts               = pm.pum.materialSlots;
            }

            // Empty slots are ignored apart from a log line, so dropping twice never spawns a
            // second object.
            if (targetSlots[slotIndex].itemType != ItemType.none)
            {
                SoundManager.Instance.Play("throwaway");

                // The spawned map object takes the slot's item id as its object id, so picking it
                // up again yields the same item.
                ObjectProperty objectProperty = new ObjectProperty();
                objectProperty.objectId = targetSlots[slotIndex].itemId;
                objectProperty.objectType = MapObjectType.item;
                // spawn new item object
                pm.om.SpawnObject(player.mapNode, MapObjectType.item, objectProperty, targetSlots[slotIndex].durability, targetSlots[slotIndex].quantity, false);

                // initialize slot data
                targetSlots[slotIndex].itemType = ItemType.none;
                targetSlots[slotIndex].itemId   = string.Empty;
                targetSlots[slotIndex].durability   = 0;
                targetSlots[slotIndex].quantity = 0;
                // The slot is reset to the same empty state InitSlots creates, and its lock is
                // released as well.
                targetSlots[slotIndex].itemData = new ItemModel(ItemType.none, string.Empty, string.Empty, string.Empty, 0, 0);
                targetSlots[slotIndex].isLocked = false;

                // update player ui
                targetSlotScripts[slotIndex].DisableItemComponets();
                pm.pum.SetInfoPanelActive(false);

                if (slotType == SlotType.EquipmentSlot)
                {
                    // Emptying the weapon slot hides the magazine HUD and stops any reload,
                    // whether or not the weapon model is currently shown.
                    if (slotIndex == weaponSlotIndex)
                    {
                        player.capacityHUD.SetCapacityHUDActive(false);
                        if (player.reloadingCoroutine != null)
                        {
                            StopCoroutine(player.reloadingCoroutine); 
                            player.isProjectileReloading = false;
                        }
                    }
                    // The slot data is already cleared at this point, so SetWeaponOrToolToPlayer
                    // sees an empty weapon slot and a filled tool slot and shows the tool with the
                    // equipped animation on.
                    if (slotIndex == weaponSlotIndex && player.isEquipWeaponVisual) // 무기를 장착한 상태에서 무기 슬롯 버림
                    {
                        if (equipmentSlots[toolSlotIndex].itemType != ItemType.none) // 도구가 있는 경우
                        {
                            this.SetWeaponOrToolToPlayer(equipmentSlots[toolSlotIndex].itemData);
                        }
                        else // 도구조차 없는 경우
                        {
                            ClearWeaponOrToolFromPlayer();
                            player.animator.SetBool("isEquipped", false);
                        }
                    }
                    else if (slotIndex == toolSlotIndex && player.isEquipToolVisual) // 도구를 장착한 상태에서 도구 슬롯 버림
                    {
                        if (equipmentSlots[weaponSlotIndex].itemType != ItemType.none) // 무기가 있는 경우
                        {
                            this.SetWeaponOrToolToPlayer(equipmentSlots[weaponSlotIndex].itemData);
                        }
                        else // 무기조차 없는 경우
                        {
                            ClearWeaponOrToolFromPlayer();
                            player.animator.SetBool("isEquipped", false);
                        }
                    }
                    else if (slotIndex == armorSlotIndex)
                    {
                        // Armor, shield and helmet models are removed whenever their slot is
                        // emptied; the helmet path also puts the default helmet back.
                        this.ClearArmorFromPlayer();
                    }
                    else if (slotIndex == shieldSlotIndex)
                    {
                        this.ClearShieldFromPlayer();
                    }
                    else if (slotIndex == helmetSlotIndex)
                    {
                        Debug.Log("here");
                        this.ClearHelmetFromPlayer(true);
                    }

                    // update player hp (hp down)
                    player.health           = Mathf.Clamp(player.health, 0, player.buffedHp);
                    pm.pum.UpdateHealthUI();
                }

                // The range preview is rebuilt after emptying the weapon slot, so the tiles match
                // the weapon data that remains.
                if (slotType == SlotType.EquipmentSlot && slotIndex == weaponSlotIndex)
                {
                    this.UpdateAttackGrid();
                }
            }
            else
            {
                Debug.Log("no item to empty");
            }
        }

        /// <summary>
        /// Flips the lock flag of an equipment slot and sends the new state to pm.pum; requests for
        /// any other slot type return without a change.
        /// </summary>
        public void ToggleSlotLock(SlotType slotType, int slotIndex)
        {
            List<Slot>          targetSlots     = null;
            if (slotType == SlotType.EquipmentSlot)
            {
                targetSlots                     = equipmentSlots;
            }
            else 
            {
                return ; // invalid slot type
            }

            targetSlots[slotIndex].isLocked = !targetSlots[slotIndex].isLocked;

            pm.pum.SetSlotLockState(targetSlots[slotIndex].isLocked);
        }

        /// <summary>
        /// Consumes one unit from an instant slot; requests for material or equipment slots do
        /// nothing. A slot whose count is 0 is skipped, and its type stays potion or bomb so later
        /// pickups still stack into it.
        /// </summary>
        public void UseItemInSlot(SlotType slotType, int slotIndex, bool force)
        {
            if (slotType == SlotType.MaterialSlot)
            {
            }
            else if (slotType == SlotType.EquipmentSlot)
            {
            }
            else if (slotType == SlotType.InstantSlot)
            {
                if (instantSlots[slotIndex].quantity > 0)
                {
                    if (instantSlots[slotIndex].itemType == ItemType.potion)
                    {
                        SoundManager.Instance.Play("eat_potion");
                        PotionModel potion  = (PotionModel)instantSlots[slotIndex].itemData;
                        
                        // calculate player hp
                        player.health       += potion.value;
                        // Healing is capped at buffedHp: health 7, a potion value of 5 and
                        // buffedHp 10 give 10, not 12.
                        player.health = Mathf.Clamp(player.health, 0, player.buffedHp);

                        pm.pum.UpdateHealthUI();

                        // update slot item
                        instantSlots[slotIndex].quantity -= 1;
                        // The count is lowered only after the effect has been applied, and the UI
                        // is refreshed from the slot's new value.
                        pm.pum.UpdateInstantSlotQuantity(instantSlots[slotIndex]);
                    }
                    else if (instantSlots[slotIndex].itemType == ItemType.bomb)
                    {
                        SoundManager.Instance.Play("bomb_down");
                        SoundManager.Instance.Play("wick");

                        // Bomb placement is left to the character component; this method only
                        // plays the sounds and takes one from the count.
                        player.InstallBomb();

                        // update slot item
                        instantSlots[slotIndex].quantity -= 1;
                        pm.pum.UpdateInstantSlotQuantity(instantSlots[slotIndex]);
                    }
                }
            }
        }

        /// <summary>
        /// Empties an equipment slot in place, without spawning anything on the map and without
        /// touching its lock flag. Only the slot data, the slot UI and health are updated here.
        /// </summary>
        public void BreakItemInSlot(int slotIndex) // Can Use Only Equipment Slot
        {
            equipmentSlots[slotIndex].itemType      = ItemType.none;
            equipmentSlots[slotIndex].itemId        = string.Empty;
            equipmentSlots[slotIndex].durability    = 0;
            equipmentSlots[slotIndex].quantity      = 0;
            equipmentSlots[slotIndex].itemData      = new ItemModel(ItemType.none, string.Empty, string.Empty, string.Empty, 0, 0);

            pm.pum.equipSlots[slotIndex].DisableItemComponets();

            // update player hp (hp down)
            player.health = Mathf.Clamp(player.health, 0, player.buffedHp);
            pm.pum.UpdateHealthUI();
        }
        #endregion

        #region LEVEL_SYSTEM

        /// <summary>
        /// Adds experience and derives the level from the total.
        /// </summary>
        public void AddExpToPlayer(int value)
        {
            playerExp += value;
            // Integer division gives ten experience per level, starting at 1: 0-9 gives level 1,
            // and 25 gives level 3. A single large gain can skip several levels at once.
            int calculatedLevel = ((playerExp / 10) + 1);
            if (calculatedLevel != playerLevel)
            {
                playerLevel = calculatedLevel;
                if (playerLevel % 4 == 0)
                {
                }
            }
            // The UI is refreshed on every call, whether or not the level changed.
            pm.pum.UpdateExpUI(playerExp, playerLevel);
        }

        #endregion

        #region COIN_SYSTEM

        /// <summary>
        /// The balance lives in ScoreManager; the value it returns after adding is what the coin UI
        /// displays.
        /// </summary>
        public void AddCoin(int value)
        {
            int currentMoney                = ScoreManager.Instance.AddCoinToBalance(value);
            pm.pum.UpdateCoinUI(currentMoney);
        }
        #endregion

        #region WEAPN_RANGE_GRID
        /// <summary>
        /// Shows or hides the whole range preview by toggling the wrapper object, which keeps its
        /// tiles.
        /// </summary>
        public void SetAttackGridActive(bool value)
        {
            attackGridWrapper.gameObject.SetActive(value);
        }

        // set position and rotaion of weapon attack range
        /// <summary>
        /// Set the position where it is displayed based on the player, but the rotation is also applied.
        /// </summary>
        /// <param name="direction"></param>
        public void SetAttackGridPosition(MapNode mapNode, Direction direction)
        {
            // The wrapper is centred on the node's world position and turned about the vertical
            // axis in clockwise 90-degree steps: Up 0, Right 90, Down 180, Left 270. Any other
            // direction value keeps the Up rotation.
            attackGridWrapper.position      = pm.mm.GetPositionFromMapNode(mapNode);
            Quaternion _rotation              = Quaternion.Euler(Vector3.zero); // same with Up
            if (direction == Direction.Up)
            {
                _rotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else if (direction == Direction.Right)
            {
                _rotation = Quaternion.Euler(0f, 90f, 0f);
            }
            else if (direction == Direction.Down)
            {
                _rotation = Quaternion.Euler(0f, 180f, 0f);
            }
            else if (direction == Direction.Left)
            {
                _rotation = Quaternion.Euler(0f, 270f, 0f);
            }

            attackGridWrapper.rotation      = _rotation;
        }

        /// <summary>
        /// Rebuilds the range tiles from player.weapon.range. Tiles are laid out while the wrapper
        /// faces Up, and the wrapper is then turned to the player's real direction, so every tile
        /// rotates around the player together.
        /// </summary>
        public void UpdateAttackGrid()
        {
            // calculate grid position which direction is Up
            this.SetAttackGridPosition(player.mapNode, Direction.Up);

            // destroy preview grid
            int gridCount                   = attackGridWrapper.childCount;
            // Children are destroyed from the last index down; Destroy is deferred until the end
            // of the frame, so every index stays valid while the loop runs.
            for (int i = gridCount-1; i >= 0; i--)
            {
                Destroy(attackGridWrapper.GetChild(i).gameObject);
            }

            // spawn grid based on player data
            List<MapNode>                   range     = player.weapon.range;
            for (int i = 0; i < range.Count; i++)
            {
                // A range node (x, y) is placed x units along world x and y units along negative
                // world z from the player's tile; for example (0, 1) lands at offset (0, 0, -1).
                Vector3                     position  = attackGridWrapper.position + new Vector3(range[i].x, 0f, -range[i].y);
                GameObject                  grid      = Instantiate(attackGridPrefab, position, Quaternion.identity);
                // SetParent keeps the world position by default, so the tile stays where it was
                // placed and only turns when the wrapper is rotated afterwards.
                grid.transform.SetParent(attackGridWrapper);
            }

            // change grid position to original player direction
            this.SetAttackGridPosition(player.mapNode, player.direction);
        }

        #endregion

        #region CONTINUE_AND_REPAIR
        /// <summary>
        /// Revives the player where they fell. Health is set back to buffedHp, the dead, moving,
        /// attacking and rotating flags are cleared, the revive effect, animation and sound play,
        /// an empty weapon or tool slot is filled, and all equipment is repaired.
        /// </summary>
        public void ContinueGame()
        {
            SetAttackGridActive(true);
            // The effect is spawned half a unit above the character and parented to it, so it
            // follows any movement.
            Transform revive = Instantiate(reviveEffect, player.transform.position + new Vector3(0, 0.5f, 0), Quaternion.identity);
            revive.SetParent(player.transform);
            player.health           = player.buffedHp;
            player.dead             = false;
            GameManager.Instance.isPlayerRevived = true;
            player.deathRing.gameObject.SetActive(true);
            player.isCharacterMoving    = false;
            player.isPlayerAttacking    = false;
            player.isCharacterRotating  = false;
            isPlayerDead = false;
            pm.pum.UpdateHealthUI();
            player.animator.SetTrigger("revive");
            SoundManager.Instance.Play("revive");
            // Refills the empty hand slots before the repair pass, so RepairEquipment sees every
            // slot that is filled at the end.
            this.GiveEquipmentToPlayerWithContinue();
            this.RepairEquipment();
        }

        /// <summary>
        /// Fills an empty tool slot and an empty weapon slot with craftable items chosen by
        /// CraftManager for the current stage difficulty, each at full durability and quantity 1.
        /// The tool is given first, so when both are given the weapon is the model left in the
        /// hand, because each give replaces the hand model.
        /// </summary>
        public void GiveEquipmentToPlayerWithContinue()
        {
            // give them a complimentary tool and weapon, if the player is barehanded
            if (equipmentSlots[toolSlotIndex].itemType == ItemType.none)
            {
                // The id comes from CraftManager, and the item is then looked up directly in the
                // tool dictionary, so the id must exist there.
                string           itemId          = CraftManager.Instance.GetCraftItemId(ItemType.tool, pm.currentStageData.difficulty);
                ItemModel        itemData        = RepositoryManager.Instance.toolDictionary[itemId];
                itemData.stats = RepositoryManager.Instance.GetItemStats(itemData.itemId);
                GiveItemToPlayer(itemData, itemData.stats.durability, 1);
            }
            if (equipmentSlots[weaponSlotIndex].itemType == ItemType.none)
            {
                string           itemId          = CraftManager.Instance.GetCraftItemId(ItemType.weapon, pm.currentStageData.difficulty);
                ItemModel        itemData        = RepositoryManager.Instance.weaponDictionary[itemId];
                itemData.stats = RepositoryManager.Instance.GetItemStats(itemData.itemId);
                GiveItemToPlayer(itemData, itemData.stats.durability, 1);
            }
        }

        /// <summary>
        /// Sets every filled equipment slot back to the maximum durability from its item stats and
        /// refreshes that slot's durability UI; empty slots are skipped.
        /// </summary>
        public void RepairEquipment()
        {
            for (int i = 0; i < equipmentSlots.Count; i++)
            {
                if (equipmentSlots[i].itemType != ItemType.none)
                {
                    equipmentSlots[i].durability = equipmentSlots[i].itemData.stats.durability;
                    pm.pum.UpdateSlotDurability(i);
                }
            }
        }

        #endregion

        #region MATERIAL_RECIPE

        /// <summary>
        /// Returns the quantity in the first occupied material slot with this id, or 0 when no slot
        /// holds it. Quantities in other slots with the same id are not added.
        /// </summary>
        public int GetMaterialQuantity(string materialId)
        { // 플레이어가 갖고있는 특정 재료의 갯수에서 user가 필요로 하는 재료량을 추출한다.
            for (int i = 0; i < materialSlots.Count; i++)
            {
                if (materialSlots[i].itemType == ItemType.none)
                    continue;

                if (materialSlots[i].itemId == materialId)
                { // 일치할 경우 갯수를 반환한다.
                    return materialSlots[i].quantity;
                }
            }

            return 0;
        }

        /// <summary>
        /// Checks a recipe: every requirement has to be covered by a single material slot that
        /// holds at least the required quantity. Stock of one id split over two slots is not
        /// summed, and an empty requirement list returns true.
        /// </summary>
        public bool HasEnoughMaterial(List<MaterialSet> requireMaterial)
        { // 재료 소비가 가능한지 체크
            for (int i = 0; i < requireMaterial.Count; i++)
            { // 착용한 셋에서 요구하는 재료 체크
                MaterialSet combinationMaterial = requireMaterial[i];

                bool    itemSearchFailed        = true;
                for (int j = 0; j < materialSlots.Count; j++)
                { // 재료 슬롯 반복
                    if (materialSlots[j].itemType == ItemType.none)
                        continue;

                    if (materialSlots[j].itemId == combinationMaterial.materialId && materialSlots[j].quantity >= combinationMaterial.quantity)
                    { // 일치하며 필요갯수 이상을 소유중으로 판단
                        itemSearchFailed            = false; // 검색 성공
                        break;
                    }
                }

                if (itemSearchFailed)
                { // 소비(제작) 불가능
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Subtracts each requirement from the first slot that can cover it on its own. A
        /// requirement that no single slot covers is skipped without an error, so HasEnoughMaterial
        /// should be checked first.
        /// </summary>
        public void UseMaterial(List<MaterialSet> requireMaterial)
        {
            for (int i = 0; i < requireMaterial.Count; i++)
            { // 착용한 셋에서 요구하는 재료 체크
                MaterialSet combinationMaterial = requireMaterial[i];

                for (int j = 0; j < materialSlots.Count; j++)
                { // 재료 슬롯 반복
                    if (materialSlots[j].itemType == ItemType.none)
                        continue;

                    if (materialSlots[j].itemId == combinationMaterial.materialId && materialSlots[j].quantity >= combinationMaterial.quantity)
                    { // 일치하며 필요갯수 이상을 소유중으로 판단
                        materialSlots[j].quantity   -= combinationMaterial.quantity;

                        // A slot that reaches exactly 0 is reset to the empty state InitSlots
                        // creates and its item visuals are disabled, which frees it for
                        // GetFirstAvalableSlotIndex.
                        if (materialSlots[j].quantity == 0)
                        {
                            materialSlots[j].itemType = ItemType.none;
                            materialSlots[j].itemId   = string.Empty;
                            materialSlots[j].durability   = 0;
                            materialSlots[j].quantity = 0;
                            materialSlots[j].itemData = new ItemModel(ItemType.none, string.Empty, string.Empty, string.Empty, 0, 0);
                            
                            // update player ui
                            pm.pum.materialSlots[j].DisableItemComponets();
                        }
                        
                        // update player ui
                        pm.pum.materialSlots[j].UpdateQuantityText(materialSlots[j]);
                        // Only one slot is charged per requirement; the break stops a second
                        // matching slot from also being reduced.
                        break;
                    }
                }
            }
        }

        #endregion

        // ======================================================================
        //                        Give item related method
        // ======================================================================

        public bool GiveItemToPlayer(ItemModel itemData, int durability, int quantity)
        {
            // Applies a picked-up item and reports whether it was taken. Equipment always gets its
            // fixed slot, is recorded as found on first pickup and is shown on the character.
            // Potions, bombs, materials and scrolls are taken only when a slot is returned, while
            // hearts and coins apply at once. Every other type returns false.
            bool canTakeItem = false;
            if (itemData.itemType == ItemType.weapon || itemData.itemType == ItemType.tool || itemData.itemType == ItemType.armor || itemData.itemType == ItemType.shield || itemData.itemType == ItemType.helmet) // equipment
            {
                // For equipment this index is never -1, so this branch always replaces the current
                // occupant of the slot.
                int firstAavailableSlot             = this.GetFirstAvalableSlotIndex(itemData.itemType, itemData.itemId);
                if (firstAavailableSlot >= 0) // 슬롯의 여유가 있으면
                {
                    // The first pickup of an id records it in the repository and unlocks it in the
                    // UI; later pickups skip both steps.
                    if (RepositoryManager.Instance.GetPlayerItemFound(itemData.itemId) == false)
                    {
                        RepositoryManager.Instance.SetPlayerItemFound(itemData.itemId, true);

                        pm.pum.UnlockItem(itemData.itemId);
                    }

                    this.AddItemToSlot(firstAavailableSlot, itemData.itemType, itemData.itemId, durability, quantity);

                    // Health UI is refreshed after the slot write, since the new equipment can
                    // change the values that UI shows.
                    pm.pum.UpdateHealthUI();

                    // The character's model is always replaced with the newly received item. For a
                    // weapon or tool this also swaps which of the two is shown in hand.
                    if (itemData.itemType == ItemType.weapon)
                    {
                        this.SetWeaponOrToolToPlayer(RepositoryManager.Instance.weaponDictionary[itemData.itemId]);
                    }
                    else if (itemData.itemType == ItemType.tool)
                    {
                        this.SetWeaponOrToolToPlayer(RepositoryManager.Instance.toolDictionary[itemData.itemId]);
                    }
                    else if (itemData.itemType == ItemType.armor)
                    {
                        this.SetArmorToPlayer(RepositoryManager.Instance.armorDictionary[itemData.itemId]);
                    }
                    else if (itemData.itemType == ItemType.shield)
                    {
                        this.SetShieldToPlayer(RepositoryManager.Instance.shieldDictionary[itemData.itemId]);
                    }
                    else if (itemData.itemType == ItemType.helmet)
                    {
                        this.SetHelmetToPlayer(RepositoryManager.Instance.helmetDictionary[itemData.itemId]);
                    }

                    canTakeItem = true;
                }
                else // 슬롯의 여유가 없음.
                {

                }
            } 
            else // item / product / instant
            {
                if (itemData.itemType == ItemType.heart)
                {
                    // A heart raises the starting health and the current health by 2 each.
                    player.startingHealth += 2;
                    player.health += 2;
                    pm.pum.UpdateHealthUI();
                    SoundManager.Instance.Play("heart");
                }
                else if (itemData.itemType == ItemType.coin)
                {
                    // A coin counts toward the coin quest, adds its value to the balance and to
                    // the score, and plays its sound, in that order.
                    QuestManager.Instance.AddQuestValue("coin");
                    this.AddCoin(itemData.value);
                    pm.AddScore(itemData.value, ScoreType.coin);
                    SoundManager.Instance.Play("coin");
                }
                else if (itemData.itemType == ItemType.potion) // instant
                {
                    int firstAavailableSlot             = this.GetFirstAvalableSlotIndex(itemData.itemType, itemData.itemId);
                    if (firstAavailableSlot >= 0) // 슬롯의 여유가 있으면
                    {
                        this.AddItemToSlot(firstAavailableSlot, itemData.itemType, itemData.itemId, durability, quantity);
                        canTakeItem = true;
                        SoundManager.Instance.Play("pickup");
                    }
                }
                else if (itemData.itemType == ItemType.bomb) // instant
                {
                    int firstAavailableSlot             = this.GetFirstAvalableSlotIndex(itemData.itemType, itemData.itemId);
                    if (firstAavailableSlot >= 0) // 슬롯의 여유가 있으면
                    {
                        this.AddItemToSlot(firstAavailableSlot, itemData.itemType, itemData.itemId, durability, quantity);
                        canTakeItem = true;
                        SoundManager.Instance.Play("pickup");
                    }
                }
                else if (itemData.itemType == ItemType.material || itemData.itemType == ItemType.scroll)
                {
                    // Scrolls reach this call too, but GetFirstAvalableSlotIndex returns -1 for
                    // them, so this branch adds only materials.
                    int firstAavailableSlot             = this.GetFirstAvalableSlotIndex(itemData.itemType, itemData.itemId);
                    if (firstAavailableSlot >= 0) // 슬롯의 여유가 있으면
                    {
                        this.AddItemToSlot(firstAavailableSlot, itemData.itemType, itemData.itemId, durability, quantity);
                        canTakeItem = true;
                        SoundManager.Instance.Play("pickup");
                    }
                    else // 슬롯의 여유가 없음.
                    {

                    }
                }

                // Hearts and coins need no slot, so they are always taken. The slot types above
                // are taken only when a slot received them.
                if (itemData.itemType == ItemType.heart || itemData.itemType == ItemType.coin)
                {
                    canTakeItem = true;
                }
            }

            // False tells the caller the item was not taken, for example when all eight material
            // slots hold other ids.
            return canTakeItem;
        }   
    }
}
