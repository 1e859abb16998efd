/*
 * Creates map objects on grid cells, either from save records or from direct parameters, and keeps
 * a per-cell index of what it created. SpawnObject instantiates the prefab and sets it up by
 * object type: field items, shop craft items, nonstandable things and standable things. Chest and
 * box loot is rolled from the shared game random generator. The new object is then parented under
 * a row sector and recorded in spawnedObjectDic. The attack methods read that index to damage
 * boxes, trees and rocks on a set of cells. Doors that act as gates are collected during spawning,
 * and OpenGate later opens them together.
 */
using SYNONEX;
using UnityEngine;
using System;
using System.Collections.Generic;
using Zentabex;
using Tree = Zentabex.Tree;

public class ObjectManager : MonoBehaviour
{
    /// <summary>
    /// Cached PlayManager from the same GameObject; it is set in Awake, and the pm property fills
    /// it lazily if it is still null.
    /// </summary>
    private PlayManager _pm;

    // contains the objects that occupy the cell.
    public Dictionary<int, Dictionary<int, List<GameObject>>> spawnedObjectDic = new Dictionary<int, Dictionary<int, List<GameObject>>>();
    /// <summary>
    /// Doors flagged as gates on normal and boss stages, gathered while spawning. OpenGate opens
    /// them all and never clears the list.
    /// </summary>
    public List<Door> gateList = new List<Door>();

    /// <summary>
    /// Falls back to GetComponent when a call arrives before Awake has run.
    /// </summary>
    private PlayManager pm
    {
        get
        {
            if (_pm == null)
            {
                _pm = GetComponent<PlayManager>();
            }
            return _pm;
        }
    }

    /// <summary>
    /// A single game-wide generator, so every loot roll here draws from the same sequence as other
    /// systems, and results depend on the order of calls.
    /// </summary>
    private System.Random prng
    {
        get
        {
            return GameManager.Instance.prng;
        }
    }

    private void Awake()
    {
        _pm = GetComponent<PlayManager>();
    }

    //============ METHODS
    public  void SpawnObject(SaveObjectData sod)
    {
        // Unpacks a save record. stringValue1 feeds contents, title and generalParam1 together;
        // stringValue2 feeds the sign message and floatValue1 the trap delay. integerValue1 is the
        // durability, integerValue2 the quantity and boolValue the active flag.
        ObjectProperty op = new ObjectProperty();
        op.objectId = sod.objectId;
        op.direction = sod.direction;
        op.contents = sod.stringValue1;
        op.title = sod.stringValue1;
        op.message = sod.stringValue2;
        op.generalParam1 = sod.stringValue1;
        op.delay = sod.floatValue1;
        SpawnObject(sod.mapNode, sod.objectType, op,  sod.integerValue1, sod.integerValue2, sod.boolValue);
    }

    /// <summary>
    /// Spawns one object on grid. Nothing happens when the id is null or empty, or when the cell's
    /// terrain value is not below MapTerrainType.block. A durability of -1 means take the default,
    /// and active restores saved state such as an opened chest or door.
    /// </summary>
    public void SpawnObject(MapNode grid, MapObjectType objectType, ObjectProperty op, int durability, int quantity, bool active)
    {
        if (op.objectId == null || op.objectId.Equals(String.Empty))
        {
            return;
        }

        bool isSpawnable = (pm.mm.map.terrain[grid.x, grid.y] < (int)MapTerrainType.block);

        if (isSpawnable)
        {
            Vector3 position = pm.mm.GetPositionFromMapNode(grid);
            // The Dictionary indexer throws KeyNotFoundException when the id has no prefab
            // registered.
            GameObject go = RepositoryManager.Instance.fieldObjectDictionary[op.objectId];
            GameObject gameObject = Instantiate(go, position, Quaternion.identity);
            // The direction ends up equal to op.direction on both paths; Direction.Random passes
            // through to Init unchanged.
            Direction direction = Direction.Random;

            if (op.direction != Direction.Random)
            {
                direction = op.direction;
            }

            Entity entity = gameObject.GetComponent<Entity>();
            entity.Init(grid, direction);

            // For a field item, the model is looked up in the dictionary for its item type.
            // Equipment types also get stats, so a default durability can be read below.
            if (objectType == MapObjectType.item)
            {
                FieldItem fieldItem = gameObject.GetComponent<FieldItem>();
                ItemModel itemModel = null;
                UnityEngine.Debug.Log(fieldItem.itemId);
                if (fieldItem.itemType == ItemType.weapon)
                {
                    itemModel = RepositoryManager.Instance.weaponDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.tool)
                {
                    itemModel = RepositoryManager.Instance.toolDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.armor)
                {
                    itemModel = RepositoryManager.Instance.armorDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.shield)
                {
                    itemModel = RepositoryManager.Instance.shieldDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.helmet)
                {
                    itemModel = RepositoryManager.Instance.helmetDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.potion)
                {
                    itemModel = RepositoryManager.Instance.potionDictionary[fieldItem.itemId];
                }
                else if (fieldItem.itemType == ItemType.coin)
                {
                    // Coins take their value from the general item model and get no stats lookup.
                    itemModel = RepositoryManager.Instance.itemDictionary[fieldItem.itemId];
                    fieldItem.value = itemModel.value;
                }

                // -1 asks for the default: the model's stats durability, or 0 when the model has
                // no stats. When no model was found (an item type not listed above), the prefab's
                // own durability is kept. Any other value, such as 7 from a save, is used as is.
                if (durability != -1)
                {
                    fieldItem.durability = durability;
                }
                else if (itemModel != null)
                {
                    if (itemModel.stats != null)
                    {
                        fieldItem.durability = itemModel.stats.durability;
                    }
                    else
                    {
                        fieldItem.durability = 0;
                    }
                }

                fieldItem.quantity = quantity;
            }
            else if (objectType == MapObjectType.craft)
            {
                // A craft item follows the same lookup and durability rule as a field item, then
                // shows a price caption above itself.
                FieldItem fieldItem = gameObject.GetComponent<FieldItem>();
                fieldItem.isCraftItem = true;
                ItemModel itemModel = null;
                if (fieldItem.itemType == ItemType.weapon)
                {
                    itemModel = RepositoryManager.Instance.weaponDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.tool)
                {
                    itemModel = RepositoryManager.Instance.toolDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.armor)
                {
                    itemModel = RepositoryManager.Instance.armorDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.shield)
                {
                    itemModel = RepositoryManager.Instance.shieldDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.helmet)
                {
                    itemModel = RepositoryManager.Instance.helmetDictionary[fieldItem.itemId];
                    itemModel.stats = RepositoryManager.Instance.GetItemStats(itemModel.itemId);
                }
                else if (fieldItem.itemType == ItemType.potion)
                {
                    itemModel = RepositoryManager.Instance.potionDictionary[fieldItem.itemId];
                }

                if (durability != -1)
                {
                    fieldItem.durability = durability;
                }
                else if (itemModel != null)
                {
                    if (itemModel.stats != null)
                    {
                        fieldItem.durability = itemModel.stats.durability;
                    }
                    else
                    {
                        fieldItem.durability = 0;
                    }
                }

                fieldItem.quantity = quantity;

                // The caption is green when the current coin balance covers the price and red
                // otherwise; for example, a balance of 40 against a price of 50 gives red.
                // UpdageCraftItemMessage rebuilds the same text for every craft item.
                bool isBuyable = ScoreManager.Instance.GetCoinBalance() >= itemModel.price;
                string col = isBuyable == true ? "#0f0" : "#f00";
                string itemPrice = "<color=" + col +"><size=30>" + itemModel.price.ToString() + " " + LanguageManager.Instance.GetTranslate("ui_coin") + "</size></color>";
                string itemDescCaption = "<size=30>" + itemModel.itemSimpleDesc + "</size>";
                fieldItem.Speak(itemPrice, itemDescCaption, true);

            }
            else if (objectType == MapObjectType.nonstandable)
            {
                // The first matching component in this chain decides the extra setup, checked in
                // this order: chest, box, tree, rock, sign, NPC, door, shrine.
                FieldThing fieldThing = gameObject.GetComponent<FieldThing>();
                fieldThing.Init(grid, op.direction);

                if (gameObject.GetComponent<Chest>() != null)
                {
                    Chest chest = gameObject.GetComponent<Chest>();

                    string result = string.Empty;

                    // Fixed contents from the save or the caller take priority; otherwise loot is
                    // rolled. prng.Next(0, 100) yields 0 to 99, so a rewardRatio of 30 gives a 30
                    // percent chance of any item.
                    if (op.contents != null && !op.contents.Equals(string.Empty))
                    {
                        result = op.contents;
                    }
                    else
                    {
                        int rewardRatio = prng.Next(0, 100);
                        bool isReward = (rewardRatio < chest.data.rewardRatio);
                        if (isReward)
                        {
                            int rewardRangeRatio = prng.Next(0, 100);
                            // 90 of every 100 rolls draw from the chest's own table and 10 from
                            // the current stage's table. The draw is a value in [0, max) resolved
                            // by range lookup. A failed first roll leaves the result empty.
                            bool isHighLevelReward = rewardRangeRatio < 90;
                            if (isHighLevelReward)
                            {
                                int rewardRangeValue = prng.Next(0, chest.data.maxItemRangeValue);
                                result = chest.GetItemIdUsingRangeValue(rewardRangeValue);
                            }
                            else
                            {
                                int rewardRangeValue = prng.Next(0, pm.currentStageData.maxItemRangeValue);
                                result = pm.currentStageData.GetItemIdUsingRangeValue(rewardRangeValue);
                            }
                        }
                    }

                    // Chests always face up. The active flag marks a chest that was already opened
                    // and plays its open animation.
                    chest.Init(grid, Direction.Up, result);
                    if (active)
                    {
                        chest.isOpened = true;
                        chest.animator.SetTrigger("open");
                    }
                }
                else if (gameObject.GetComponent<Box>() != null)
                {
                    Box box = gameObject.GetComponent<Box>();

                    string result = string.Empty;

                    if (op.contents != null && !op.contents.Equals(string.Empty))
                    {
                        result = op.contents;
                    }
                    else
                    {
                        int rewardRatio = prng.Next(0, 100);
                        bool isReward = (rewardRatio < box.data.rewardRatio);
                        if (isReward)
                        {
                            int rewardRangeRatio = prng.Next(0, 100);
                            // Boxes split loot evenly: rolls 0 to 49 use the box's table and 50 to
                            // 99 the stage's table. Boxes ignore the active flag.
                            bool isHighLevelReward = rewardRangeRatio < 50;
                            if (isHighLevelReward)
                            {
                                int rewardRangeValue = prng.Next(0, box.data.maxItemRangeValue);
                                result = box.GetItemIdUsingRangeValue(rewardRangeValue);
                            }
                            else
                            {
                                int rewardRangeValue = prng.Next(0, pm.currentStageData.maxItemRangeValue);
                                result = pm.currentStageData.GetItemIdUsingRangeValue(rewardRangeValue);
                            }
                        }
                    }

                    box.Init(grid, Direction.Up, result);
                }

                else if (gameObject.GetComponent<Tree>() != null)
                {
                    Tree tree = gameObject.GetComponent<Tree>();
                    // Contents are set before Init, and the durability argument is passed through
                    // unchanged, including -1.
                    tree.contents = op.contents;

                    tree.Init(grid, Direction.Random, durability);
                }
                else if (gameObject.GetComponent<Rock>() != null)
                {
                    Rock rock = gameObject.GetComponent<Rock>();

                    rock.Init(grid, Direction.Random, durability);
                }
                else if (gameObject.GetComponent<Sign>() != null)
                {
                    Sign sign = gameObject.GetComponent<Sign>();
                    // When spawned from a save, title and message come from stringValue1 and
                    // stringValue2.
                    sign.Init(op.title, op.message);
                }
                else if (gameObject.GetComponent<NPC>() != null)
                {
                    NPC npc = gameObject.GetComponent<NPC>();
                    // Active restores an NPC that was already interacted with; false leaves the
                    // prefab's flag as it is.
                    if(active)
                    {
                        npc.isInteracted = active;
                    }
                }
                else if (gameObject.GetComponent<Door>() != null)
                {
                    Door door = gameObject.GetComponent<Door>();
                    door.Init(grid, Direction.Up);

                    // Gates only count on normal and boss stages. On any other stage type the flag
                    // is cleared, so OpenGate never touches the door.
                    StageModel sm = RepositoryManager.Instance.stageDictionary[GameManager.Instance.currentStageNumber];
                    if(sm.stageType == StageType.normal || sm.stageType == StageType.boss)
                    {
                        if(door.isGate)
                        {
                            gateList.Add(door);
                        }
                    }
                    else
                    {
                        door.isGate = false;
                    }

                    // An active flag, restored from a save, means the door was open: it opens
                    // again and is no longer treated as a gate.
                    if(active)
                    {
                        door.isGate = false;
                        door.OpenDoor();
                    }
                    
                }
                else if (gameObject.GetComponent<Shrine>() != null)
                {
                    Shrine shrine = gameObject.GetComponent<Shrine>();
                    // Replays the shrine's interaction with false for a shrine saved as active.
                    if(active)
                    {
                        shrine.Interaction(false);
                    }
                }
            }
            else if (objectType == MapObjectType.standable)
            {
                // Traps get their delay and range set up, and stage events take their message from
                // generalParam1.
                FieldThing fieldThing = gameObject.GetComponent<FieldThing>();
                fieldThing.Init(grid, op.direction);

                if (gameObject.GetComponent<Trap>() != null)
                {
                    Trap trap = gameObject.GetComponent<Trap>();
                    trap.Init(grid, op.direction, op.delay);
                    trap.InitRange();
                }
                else if(gameObject.GetComponent<StageEvent>() != null)
                {
                    StageEvent trigger = gameObject.GetComponent<StageEvent>();
                    trigger.message = op.generalParam1;
                }
            }

            // Each sector covers 10 rows, so y 23 goes under sector 2. objectsSectorList needs an
            // entry for every tenth of the map height.
            int sectorIndex = grid.y / 10;
            gameObject.transform.SetParent(pm.mm.objectsSectorList[sectorIndex]);

            if (gameObject != null)
            {
                // Indexing makes the object reachable through GetObjectsFromDic and the attack
                // methods.
                AddObjectToDic(grid, gameObject);
            }

        }

    }

    /// <summary>
    /// Creates the x and y levels on first use, then appends. Adding the same object twice stores
    /// it twice.
    /// </summary>
    public void AddObjectToDic(MapNode mapNode, GameObject go)
    {
        if (!spawnedObjectDic.ContainsKey(mapNode.x))
        {
            spawnedObjectDic.Add(mapNode.x, new Dictionary<int, List<GameObject>>());
        }
        if (!spawnedObjectDic[mapNode.x].ContainsKey(mapNode.y))
        {
            spawnedObjectDic[mapNode.x].Add(mapNode.y, new List<GameObject>());
        }

        spawnedObjectDic[mapNode.x][mapNode.y].Add(go);
    }

    /// <summary>
    /// Returns the live list for the cell, so changing it changes the index. Returns null when
    /// nothing was ever added at that x and y, and an empty list once everything there was removed.
    /// </summary>
    public List<GameObject> GetObjectsFromDic(MapNode mapNode)
    {
        if (spawnedObjectDic.ContainsKey(mapNode.x))
        {
            if (spawnedObjectDic[mapNode.x].ContainsKey(mapNode.y))
            {
                return spawnedObjectDic[mapNode.x][mapNode.y];
            }
        }
        return null;
    }

    /// <summary>
    /// Removes only the first object on the cell whose GetInstanceID matches, and returns true.
    /// Returns false when the cell or the object is absent. The GameObject itself is not destroyed,
    /// and emptied lists stay in the index.
    /// </summary>
    public bool RemoveObjectInDic(MapNode mapNode, int instanceId)
    {
        int index = -1;
        if (spawnedObjectDic.ContainsKey(mapNode.x))
        {
            if (spawnedObjectDic[mapNode.x].ContainsKey(mapNode.y))
            {
                for (int i = 0; i < spawnedObjectDic[mapNode.x][mapNode.y].Count; i++)
                {
                    if (spawnedObjectDic[mapNode.x][mapNode.y][i].GetInstanceID() == instanceId)
                    {
                        index = i;
                        break;
                    }
                }
            }
        }

        if (index != -1)
        {
            spawnedObjectDic[mapNode.x][mapNode.y].RemoveAt(index);
            return true;
        }

        return false;
    }


    /// <summary>
    /// Only boxes on the given cells are damaged, each pushed in the same direction.
    /// </summary>
    public void AttackOnGrids(List<MapNode> attackRange, int damage, Direction direction, bool isKnockBack, string from)
    {
        foreach (MapNode g in attackRange)
        {
            List<GameObject> list = GetObjectsFromDic(g);

            if (list != null)
            {
                foreach (GameObject go in list)
                {
                    if (go.GetComponent<Box>() != null)
                    {
                        Box box = go.GetComponent<Box>();
                        box.TakeDamage(damage, direction, isKnockBack, from);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Damages boxes and, when includeTreeAndRock is set, trees or rocks on each cell. Each target
    /// is pushed in a direction computed from origin to its own cell. A cell listed twice is hit
    /// twice.
    /// </summary>
    public void AttackOnGrids(List<MapNode> attackRange, int damage, MapNode origin, bool isKnockBack, string from, bool includeTreeAndRock)
    {
        foreach (MapNode g in attackRange)
        {
            List<GameObject> list = GetObjectsFromDic(g);

            if (list != null)
            {
                foreach (GameObject go in list)
                {
                    if (go.GetComponent<Box>() != null)
                    {
                        Box box = go.GetComponent<Box>();
                        box.TakeDamage(damage, GetDamageDirectionFromOrigin(box.mapNode, origin), isKnockBack, from);
                    }
                    if(includeTreeAndRock)
                    {
                        if (go.GetComponent<Tree>() != null)
                        {
                            Tree tree = go.GetComponent<Tree>();
                            tree.TakeDamage(damage, GetDamageDirectionFromOrigin(tree.mapNode, origin), isKnockBack, from);
                        }
                        else if(go.GetComponent<Rock>() != null)
                        {
                            Rock rock = go.GetComponent<Rock>();
                            rock.TakeDamage(damage, GetDamageDirectionFromOrigin(rock.mapNode, origin), isKnockBack, from);
                        }
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// Same as the enemy version: along the dominant axis, ties go vertical, and a target whose y
    /// is larger than the origin's gets Down.
    /// </summary>
    private Direction GetDamageDirectionFromOrigin(MapNode target, MapNode origin)
    {
        // Worked cases: target (2,5) from origin (4,4) has subX 2 over subY 1, so Left. Target
        // (4,6) takes the right branch with subX 0 against subY 2, so Down. A target on the origin
        // itself gives Up.
        if (target.x < origin.x) //left
        {
            int subX = Mathf.Abs(target.x - origin.x);
            int subY = Mathf.Abs(target.y - origin.y);
            if (subX > subY)
            {
                return Direction.Left;
            }
            else
            {
                if (target.y > origin.y)
                {
                    return Direction.Down;
                }
                else
                {
                    return Direction.Up;
                }
            }
        }
        else // right
        {
            int subX = Mathf.Abs(target.x - origin.x);
            int subY = Mathf.Abs(target.y - origin.y);

            if (subX > subY)
            {
                return Direction.Right;
            }
            else
            {
                if (target.y > origin.y)
                {
                    return Direction.Down;
                }
                else
                {
                    return Direction.Up;
                }
            }
        }
    }

    public void OpenGate()
    {
        // Calls OpenDoor on every collected gate. The list is kept, so a second call repeats this
        // on the same doors.
        for(int i = 0; i < gateList.Count; i++)
        {
            gateList[i].OpenDoor();
        }
    }

    public void UpdageCraftItemMessage()
    {
        // Refreshes the price caption of every FieldItem marked isCraftItem, using
        // Resources.FindObjectsOfTypeAll so inactive instances are included. The model comes from
        // itemDictionary here, not from the per-type dictionaries used at spawn.
        FieldItem[] fieldItemArray = Resources.FindObjectsOfTypeAll(typeof(FieldItem)) as FieldItem[];
        for(int i = 0; i < fieldItemArray.Length; i++)
        {
            if(fieldItemArray[i].isCraftItem)
            {
                ItemModel itemModel = RepositoryManager.Instance.itemDictionary[fieldItemArray[i].itemId];
                itemModel.stats = RepositoryManager.Instance.GetItemStats(fieldItemArray[i].itemId);
                bool isBuyable = ScoreManager.Instance.GetCoinBalance() >= itemModel.price;
                string col = isBuyable == true ? "#0f0" : "#f00";
                string itemPrice = "<color=" + col + "><size=30>" + itemModel.price.ToString() + " " + LanguageManager.Instance.GetTranslate("ui_coin") + "</size></color>";
                string itemDescCaption = "<size=30>" + itemModel.itemSimpleDesc + "</size>";
                fieldItemArray[i].Speak(itemPrice, itemDescCaption, true);
            }
        }
    }

}
