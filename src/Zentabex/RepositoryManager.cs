/*
 * Loads every content table from the game database into dictionaries in one Init pass. It then
 * writes those models onto Resources prefabs, so spawned objects carry their data. Weighted drop
 * and spawn tables become cumulative range lists through ReadSets and MakeRangeList.
 * GetStageDataSet stacks Tiled JSON chunks into a Map, seeded so a given seed and stage rebuild
 * the same layout. GetItemStats and the player methods open a fresh SQLite connection on each
 * call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;
using Newtonsoft.Json;

namespace Zentabex
{
    /// <summary>
    /// Persistent singleton holding the game's content, read from the content database (doonadb),
    /// and the player's progress, read and written in the player database (playerdb). Prefabs come
    /// from Resources by id, and stage maps are put together from the Tiled map chunks there.
    /// </summary>
    public class RepositoryManager : MonoBehaviour
    {
        /// <summary>
        /// The one shared object; static, so scenes loaded later reach the same loaded content
        /// through Instance.
        /// </summary>
        private static RepositoryManager _instance;

        /// <summary>
        /// Every item by id, whatever its type; the typed dictionaries below hold the same objects
        /// again for their own types.
        /// </summary>
        public Dictionary<string, ItemModel> itemDictionary = new Dictionary<string, ItemModel>();
        public Dictionary<string, WeaponModel> weaponDictionary = new Dictionary<string, WeaponModel>();
        public Dictionary<string, ToolModel> toolDictionary = new Dictionary<string, ToolModel>();
        public Dictionary<string, ArmorModel> armorDictionary = new Dictionary<string, ArmorModel>();
        public Dictionary<string, ShieldModel> shieldDictionary = new Dictionary<string, ShieldModel>();
        public Dictionary<string, HelmetModel> helmetDictionary = new Dictionary<string, HelmetModel>();
        public Dictionary<string, PotionModel> potionDictionary = new Dictionary<string, PotionModel>();
        public Dictionary<string, BombModel> bombDictionary = new Dictionary<string, BombModel>();
        public Dictionary<string, MaterialModel> materialDictionary = new Dictionary<string, MaterialModel>();
        /// <summary>
        /// Item type, then difficulty 1 to 10, then the ids offered at that difficulty; every type
        /// seen gets all ten lists, empty or not.
        /// </summary>
        public Dictionary<ItemType, Dictionary<int, List<string>>> itemValueDictionary = new Dictionary<ItemType, Dictionary<int, List<string>>>();

        /// <summary>
        /// Enemy models by id, each carrying its reward weights and range list.
        /// </summary>
        public Dictionary<string, EnemyModel> enemyDictionary = new Dictionary<string, EnemyModel>();
        public Dictionary<int, StageModel> stageDictionary = new Dictionary<int, StageModel>();
        /// <summary>
        /// The same stage objects as stageDictionary, in stageNumber order.
        /// </summary>
        public List<StageModel> stageList = new List<StageModel>();
        public Dictionary<StageTheme, ThemeInfo> themeDictionary = new Dictionary<StageTheme, ThemeInfo>();
        public Dictionary<string, CharacterModel> characterDictionary = new Dictionary<string, CharacterModel>();
        public List<CharacterModel> characterList = new List<CharacterModel>();
        public Dictionary<string, ThingModel> thingDictionary = new Dictionary<string, ThingModel>();
        public Dictionary<string, Color> colorDictionary = new Dictionary<string, Color>();

        /// <summary>
        /// Theme name in lower case, then Tiled tile id, then the block prefab placed for it.
        /// </summary>
        public Dictionary<string, Dictionary<int, GameObject>> themeBlockDictionary = new Dictionary<string, Dictionary<int, GameObject>>();
        /// <summary>
        /// These prefab dictionaries use the same ids as the content dictionaries and are filled
        /// only by LoadPrefabs.
        /// </summary>
        public Dictionary<string, GameObject> enemyPrefabDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> fieldObjectDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> fieldCharacterDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> equipWeaponDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> equipToolDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> equipArmorDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> equipShieldDictionary = new Dictionary<string, GameObject>();
        public Dictionary<string, GameObject> equipHelmetDictionary = new Dictionary<string, GameObject>();

        public static RepositoryManager Instance
        {
            get
            {
                // Used when a caller asks before Awake ran; FindObjectOfType returns null with no
                // object in the scene, and the next line then throws.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<RepositoryManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        void Awake()
        {
            // The first object to wake becomes the instance and survives scene loads; any other
            // copy destroys its GameObject, so its fields are never used.
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Both databases live in persistentDataPath; each read or write below opens its own
        /// connection by path.
        /// </summary>
        string GameDBPath { get { return Application.persistentDataPath + "/doonadb.db"; } }
        string PlayerDBPath { get { return Application.persistentDataPath + "/playerdb.db"; } }

        /// <summary>
        /// Loads all content. Runs after the databases are copied and patched.
        /// </summary>
        public void Init()
        {
            Debug.Log("RepositoryManager.Init()");
            // The content database is read once here; GetItemStats reopens it later on demand.
            SQLiteDB db = new SQLiteDB();
            db.Open(GameDBPath);
            // Colors come first because LoadThemes reads a theme's color from colorDictionary by
            // name. LoadPrefabs runs last, after Close, since it needs only the filled
            // dictionaries.
            LoadColors(db);
            LoadItems(db);
            LoadEnemies(db);
            LoadStages(db);
            LoadThemes(db);
            LoadCharacters(db);
            LoadThings(db);
            db.Close();
            LoadPrefabs();
        }

        void LoadColors(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from color");
            while (qr.Step())
            {
                // A later row with the same name replaces the earlier one, as the indexer is used
                // rather than Add.
                colorDictionary[qr.GetString("colorName")] = ParseColor(qr.GetString("hex"));
            }
            qr.Release();
        }

        static Color ParseColor(string hex)
        {
            // For "#FF8000", rgb is 0xFF8000, giving red 255/255 = 1, green 128/255 ≈ 0.50 and
            // blue 0, with alpha left at 1; malformed hex throws a FormatException.
            int rgb = Convert.ToInt32(hex.TrimStart('#'), 16);
            return new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f);
        }

        public Color GetColor(string colorName)
        {
            // Unknown names fall back to white instead of throwing.
            return colorDictionary.ContainsKey(colorName) ? colorDictionary[colorName] : Color.white;
        }

        void LoadItems(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from item order by ord");
            while (qr.Step())
            {
                // Enum.Parse throws on a name that no enum member has, so one bad type cell stops
                // the whole load.
                ItemType type = (ItemType)Enum.Parse(typeof(ItemType), qr.GetString("itemType"));
                ItemQuality quality = (ItemQuality)Enum.Parse(typeof(ItemQuality), qr.GetString("itemQuality"));
                int order = qr.GetInteger("ord");
                string id = qr.GetString("itemId");
                string name = qr.GetString("itemName");
                string desc = qr.GetString("itemDesc");
                string image = qr.GetString("itemImage");
                int quantity = qr.GetInteger("quantity");
                int value = qr.GetInteger("value");
                int minDifficulty = qr.GetInteger("minDifficulty");
                int maxDifficulty = qr.GetInteger("maxDifficulty");
                int price = qr.GetInteger("price");
                int maxLevel = qr.GetInteger("maxLevel");
                string subType = qr.GetString("subType");

                ItemModel item;
                // Weapons, tools, potions and materials parse subType into their own enum; the
                // other types ignore it.
                if (type == ItemType.weapon)
                {
                    WeaponModel weapon = new WeaponModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel,
                        (WeaponType)Enum.Parse(typeof(WeaponType), subType), qr.GetInteger("isMultipleHit") == 1, qr.GetInteger("isPiercing") == 1,
                        qr.GetInteger("isReloadingType") == 1, qr.GetInteger("isKnockBack") == 1, qr.GetInteger("capacity"), qr.GetInteger("projectileRange"));
                    weapon.InitRange();
                    weaponDictionary.Add(id, weapon);
                    item = weapon;
                }
                else if (type == ItemType.tool)
                {
                    ToolModel tool = new ToolModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel, (ToolType)Enum.Parse(typeof(ToolType), subType));
                    toolDictionary.Add(id, tool);
                    item = tool;
                }
                else if (type == ItemType.armor)
                {
                    ArmorModel armor = new ArmorModel(type, quality, order, id, name, desc, image, 0, quantity, value, minDifficulty, maxDifficulty, price, maxLevel);
                    armorDictionary.Add(id, armor);
                    item = armor;
                }
                else if (type == ItemType.shield)
                {
                    ShieldModel shield = new ShieldModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel);
                    shieldDictionary.Add(id, shield);
                    item = shield;
                }
                else if (type == ItemType.helmet)
                {
                    HelmetModel helmet = new HelmetModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel);
                    helmetDictionary.Add(id, helmet);
                    item = helmet;
                }
                else if (type == ItemType.potion)
                {
                    PotionModel potion = new PotionModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel, (PotionType)Enum.Parse(typeof(PotionType), subType));
                    potionDictionary.Add(id, potion);
                    item = potion;
                }
                else if (type == ItemType.bomb)
                {
                    BombModel bomb = new BombModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel);
                    bombDictionary.Add(id, bomb);
                    item = bomb;
                }
                else if (type == ItemType.material)
                {
                    MaterialModel material = new MaterialModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel, (MaterialType)Enum.Parse(typeof(MaterialType), subType));
                    materialDictionary.Add(id, material);
                    item = material;
                }
                else
                {
                    // Any other item type gets a plain ItemModel and appears only in
                    // itemDictionary.
                    item = new ItemModel(type, quality, order, id, name, desc, image, quantity, value, minDifficulty, maxDifficulty, price, maxLevel);
                }
                // Set after construction, the same way for every type.
                item.itemSimpleDesc = qr.GetString("itemSimpleDesc");
                // Every item starts with an empty list, so craft rows can append below, and items
                // with no rows count as having no recipe in the craft panel.
                item.material = new List<MaterialSet>();
                // Add throws on a repeated itemId, as do the typed Adds above.
                itemDictionary.Add(id, item);

                // Items are offered at every difficulty from their min to their max, clamped to the
                // 1 to 10 the craft lookup asks for.
                if (!itemValueDictionary.ContainsKey(type))
                {
                    itemValueDictionary.Add(type, new Dictionary<int, List<string>>());
                    // All ten difficulty lists are made at the first item of a type, so a lookup
                    // for any difficulty from 1 to 10 finds a list even when it is empty.
                    for (int d = 1; d <= 10; d++)
                    {
                        itemValueDictionary[type].Add(d, new List<string>());
                    }
                }
                // For minDifficulty 0 and maxDifficulty 12, the id goes into lists 1 to 10; for
                // min 4 and max 2, it goes into none.
                for (int d = Mathf.Max(minDifficulty, 1); d <= Mathf.Min(maxDifficulty, 10); d++)
                {
                    itemValueDictionary[type][d].Add(id);
                }
            }
            qr.Release();

            qr = new SQLiteQuery(db, "select * from craft");
            while (qr.Step())
            {
                // Each craft row adds one material and its count to the item's recipe; an itemId
                // absent from the item table throws.
                itemDictionary[qr.GetString("itemId")].material.Add(new MaterialSet(qr.GetString("materialId"), qr.GetInteger("quantity")));
            }
            qr.Release();
        }

        /// <summary>
        /// Weighted draws: each entry covers [start, start + frequency), and the total is the bound
        /// of the roll.
        /// </summary>
        public static List<ItemRange> MakeRangeList(List<StageItemSet> sets, out int maxValue)
        {
            List<ItemRange> ranges = new List<ItemRange>();
            maxValue = 0;
            foreach (StageItemSet set in sets)
            {
                // For frequencies 5, 3 and 2 this gives [0, 5), [5, 8) and [8, 10), and maxValue
                // ends at 10. No sets give an empty list and 0, and a frequency of 0 gives an
                // entry whose start equals its end.
                ranges.Add(new ItemRange(set.itemId, maxValue, maxValue + set.frequency));
                maxValue += set.frequency;
            }
            return ranges;
        }

        List<StageItemSet> ReadSets(SQLiteDB db, string sql, object key, string idColumn)
        {
            List<StageItemSet> sets = new List<StageItemSet>();
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            // The single ? in sql takes key; idColumn names the id column, itemId or enemyId,
            // since the tables differ there.
            qr.Bind(key);
            while (qr.Step())
            {
                // Every row becomes one weighted entry; rows with a repeated id stay separate
                // entries with their own weights.
                sets.Add(new StageItemSet(qr.GetString(idColumn), qr.GetInteger("frequency")));
            }
            qr.Release();
            return sets;
        }

        void LoadEnemies(SQLiteDB db)
        {
            // Enemies are collected and this query released before the reward queries run, so only
            // one query is open on the connection at a time.
            SQLiteQuery qr = new SQLiteQuery(db, "select * from enemy order by ord");
            List<EnemyModel> enemies = new List<EnemyModel>();
            while (qr.Step())
            {
                enemies.Add(new EnemyModel(qr.GetInteger("ord"), qr.GetString("enemyId"), qr.GetString("enemyName"), qr.GetInteger("attack"), qr.GetInteger("defense"),
                    qr.GetInteger("hp"), qr.GetInteger("exp"), qr.GetInteger("sight"), qr.GetInteger("rewardRatio"),
                    (EnemyAttackType)Enum.Parse(typeof(EnemyAttackType), qr.GetString("attackType")),
                    (EnemyMovementType)Enum.Parse(typeof(EnemyMovementType), qr.GetString("movementType")),
                    (EnemyRotationType)Enum.Parse(typeof(EnemyRotationType), qr.GetString("rotationType")),
                    (EnemyWeaponType)Enum.Parse(typeof(EnemyWeaponType), qr.GetString("weaponType")),
                    qr.GetInteger("isFloating") == 1, qr.GetInteger("isKnockBackable") == 1, qr.GetInteger("isKnockBackAttack") == 1,
                    qr.GetInteger("hasDirection") == 1, qr.GetInteger("hasShield") == 1));
            }
            qr.Release();
            foreach (EnemyModel enemy in enemies)
            {
                // Rewards are looked up by targetId, the same table LoadThings reads with thing
                // ids.
                enemy.item = ReadSets(db, "select * from reward where targetId = ?", enemy.enemyId, "itemId");
                // The total is written straight into the enemy's maxItemRangeValue through out.
                enemy.itemRangeList = MakeRangeList(enemy.item, out enemy.maxItemRangeValue);
                enemyDictionary.Add(enemy.enemyId, enemy);
            }
        }

        void LoadStages(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from stage order by stageNumber");
            while (qr.Step())
            {
                StageModel stage = new StageModel(qr.GetInteger("actNumber"), qr.GetInteger("stageNumber"), qr.GetInteger("nextStageNumber"), qr.GetString("name"),
                    qr.GetString("description"), qr.GetInteger("difficulty"), qr.GetInteger("enemyCount"), qr.GetString("theme"), qr.GetInteger("mapWidth"),
                    qr.GetInteger("mapHeight"), qr.GetString("stageType"), qr.GetString("boss"));
                stage.mapStartIndex = qr.GetInteger("mapStartIndex");
                stageList.Add(stage);
            }
            qr.Release();
            // Stages are all read first and their per-stage tables afterwards, as with enemies.
            foreach (StageModel stage in stageList)
            {
                // Items and rocks share the StageItemSet shape and get separate range lists and
                // totals.
                stage.item = ReadSets(db, "select * from stage_item where stageNumber = ?", stage.stageNumber, "itemId");
                stage.itemRangeList = MakeRangeList(stage.item, out stage.maxItemRangeValue);
                stage.rock = ReadSets(db, "select * from stage_rock where stageNumber = ?", stage.stageNumber, "itemId");
                stage.rockRangeList = MakeRangeList(stage.rock, out stage.maxRockRangeValue);
                // Enemy weights use the same cumulative scheme as MakeRangeList, only into
                // StageEnemySet and EnemyRange, adding onto the stage's maxEnemyRangeValue as it
                // stands.
                stage.enemy = new List<StageEnemySet>();
                stage.enemyRangeList = new List<EnemyRange>();
                foreach (StageItemSet set in ReadSets(db, "select * from stage_enemy where stageNumber = ?", stage.stageNumber, "enemyId"))
                {
                    stage.enemy.Add(new StageEnemySet(set.itemId, set.frequency));
                    stage.enemyRangeList.Add(new EnemyRange(set.itemId, stage.maxEnemyRangeValue, stage.maxEnemyRangeValue + set.frequency));
                    stage.maxEnemyRangeValue += set.frequency;
                }
                // Add throws on a repeated stageNumber.
                stageDictionary.Add(stage.stageNumber, stage);
            }
        }

        void LoadThemes(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from theme");
            List<ThemeInfo> themes = new List<ThemeInfo>();
            while (qr.Step())
            {
                string themeName = qr.GetString("themeName");
                // The lacunarity cell must use a dot as the decimal sign; text that is not a
                // number throws here.
                themes.Add(new ThemeInfo(themeName, float.Parse(qr.GetString("lacunarity"), System.Globalization.CultureInfo.InvariantCulture), GetColor(themeName), new List<BlockInfo>()));
            }
            qr.Release();
            foreach (ThemeInfo theme in themes)
            {
                // One query per theme binds its name; a theme without rows keeps an empty block
                // list.
                qr = new SQLiteQuery(db, "select * from theme_block where themeName = ?");
                qr.Bind(theme.themeName);
                while (qr.Step())
                {
                    theme.block.Add(new BlockInfo(qr.GetString("tileId"), qr.GetString("blockName")));
                }
                qr.Release();
                // The stored name must equal a StageTheme member exactly, as Enum.Parse here is
                // case-sensitive.
                themeDictionary.Add((StageTheme)Enum.Parse(typeof(StageTheme), theme.themeName), theme);
            }
        }

        void LoadCharacters(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from character");
            while (qr.Step())
            {
                CharacterModel character = new CharacterModel(qr.GetString("characterId"), qr.GetString("characterName"), qr.GetString("characterDesc"),
                    qr.GetInteger("hp"), qr.GetInteger("attack"), qr.GetString("startWeaponId"), qr.GetString("startToolId"));
                // Kept twice: by id, and in the order the query returned rows.
                characterDictionary.Add(character.characterId, character);
                characterList.Add(character);
            }
            qr.Release();
        }

        void LoadThings(SQLiteDB db)
        {
            SQLiteQuery qr = new SQLiteQuery(db, "select * from thing");
            List<ThingModel> things = new List<ThingModel>();
            while (qr.Step())
            {
                // Things start with no reward list; it is read after this query is released.
                things.Add(new ThingModel(qr.GetString("thingId"), (ThingType)Enum.Parse(typeof(ThingType), qr.GetString("thingType")), qr.GetInteger("rewardRatio"), null));
            }
            qr.Release();
            foreach (ThingModel thing in things)
            {
                thing.item = ReadSets(db, "select * from reward where targetId = ?", thing.thingId, "itemId");
                thing.itemRangeList = MakeRangeList(thing.item, out thing.maxItemRangeValue);
                thingDictionary.Add(thing.thingId, thing);
            }
        }

        /// <summary>
        /// Prefabs by content id: enemies, field items and things (a thing's prefab gets its
        /// model), player characters, equipment models and each theme's blocks by tile id.
        /// </summary>
        void LoadPrefabs()
        {
            foreach (EnemyModel enemyData in enemyDictionary.Values)
            {
                // Resources.Load gives null for a missing asset, so every enemy id needs a prefab
                // under Enemies with an Enemy component, or this throws.
                GameObject prefab = Resources.Load<GameObject>("Enemies/" + enemyData.enemyId);
                Enemy enemy = prefab.GetComponent<Enemy>();
                // The data is written onto the prefab asset itself, so every copy instantiated
                // later starts with it.
                enemy.data = enemyData;
                enemy.startingHealth = enemyData.hp;
                enemyPrefabDictionary.Add(enemyData.enemyId, prefab);
            }
            // Every item needs a FieldObjects prefab with a FieldItem component, or this loop
            // throws.
            foreach (ItemModel item in itemDictionary.Values)
            {
                GameObject prefab = Resources.Load<GameObject>("FieldObjects/" + item.itemId);
                FieldItem fieldItem = prefab.GetComponent<FieldItem>();
                fieldItem.itemId = item.itemId;
                fieldItem.itemType = item.itemType;
                fieldItem.itemName = item.itemName;
                fieldItem.itemDesc = item.itemDesc;
                // Items and things share this dictionary, so a thing id equal to an item id throws
                // on Add.
                fieldObjectDictionary.Add(item.itemId, prefab);
                Dictionary<string, GameObject> equip = null;
                if (item.itemType == ItemType.weapon)
                {
                    equip = equipWeaponDictionary;
                }
                else if (item.itemType == ItemType.tool)
                {
                    equip = equipToolDictionary;
                }
                else if (item.itemType == ItemType.armor)
                {
                    equip = equipArmorDictionary;
                }
                else if (item.itemType == ItemType.shield)
                {
                    equip = equipShieldDictionary;
                }
                else if (item.itemType == ItemType.helmet)
                {
                    equip = equipHelmetDictionary;
                }
                if (equip != null)
                {
                    // A missing equipment asset is stored as null rather than raising here.
                    equip.Add(item.itemId, Resources.Load<GameObject>("Equipments/" + item.itemId));
                }
            }
            foreach (ThingModel thing in thingDictionary.Values)
            {
                GameObject prefab = Resources.Load<GameObject>("FieldObjects/" + thing.thingId);
                FieldThing fieldThing = prefab.GetComponent<FieldThing>();
                fieldThing.thingId = thing.thingId;
                fieldThing.thingType = thing.thingType;
                // The thing's prefab carries the whole model, rewards included, not only its id
                // and type.
                fieldThing.data = thing;
                fieldObjectDictionary.Add(thing.thingId, prefab);
            }
            foreach (string characterId in characterDictionary.Keys)
            {
                fieldCharacterDictionary.Add(characterId, Resources.Load<GameObject>("Characters/" + characterId));
            }
            foreach (ThemeInfo theme in themeDictionary.Values)
            {
                Dictionary<int, GameObject> blocks = new Dictionary<int, GameObject>();
                foreach (BlockInfo block in theme.block)
                {
                    // int.Parse throws when tileId is not a plain integer.
                    blocks.Add(int.Parse(block.tileId), Resources.Load<GameObject>("Blocks/" + block.blockName));
                }
                // Lower-cased, so lookups must use the lower-case theme name.
                themeBlockDictionary.Add(theme.themeName.ToLower(), blocks);
            }
        }

        public StageModel GetStageData(int stageNumber)
        {
            // Throws KeyNotFoundException for a stage number absent from the table.
            return stageDictionary[stageNumber];
        }

        // ============ stage maps from Tiled chunks

        /// <summary>
        /// Puts a stage's map together from Tiled chunks of Map.sectorHeight rows: the start chunk at
        /// the bottom, the boss and exit chunk at the top, and battle chunks between them chosen by
        /// the seed. Town and tutorial stages are one fixed map each.
        /// </summary>
        public Map GetStageDataSet(StageModel stageData, string seed, bool isEditor)
        {
            Map map = new Map(stageData, seed);
            // Integer division: a height that is not a multiple of Map.sectorHeight drops the
            // remainder from the count.
            int sectorCount = map.height / Map.sectorHeight;
            int[,] terrain = new int[map.width, map.height];
            int[,] objects = new int[map.width, map.height];

            List<string> chunkNames = new List<string>();
            if (stageData.stageType == StageType.town || stageData.stageType == StageType.tutorial)
            {
                // Town and tutorial use a single chunk named after the stage type under Maps.
                chunkNames.Add("Maps/" + stageData.stageType.ToString());
            }
            else
            {
                List<string> battleChunks = new List<string>();
                // Counts battle_1, battle_2 and so on until the first missing number; a gap hides
                // every later chunk.
                for (int i = 1; Resources.Load<TextAsset>("Maps/battle_" + i) != null; i++)
                {
                    battleChunks.Add("Maps/battle_" + i);
                }
                // Seeded from the seed text plus the stage number through SeedToInt, so the same
                // pair always picks the same chunks.
                System.Random chunkRandom = new System.Random(SeedToInt(seed + stageData.stageNumber));
                // The first listed chunk is written at row 0, so boss takes the first rows and
                // start the last. With four sectors the list is boss, two battle chunks and start;
                // with fewer than three sectors it is only boss and start.
                chunkNames.Add("Maps/boss");
                for (int i = 1; i < sectorCount - 1; i++)
                {
                    // Needs at least one battle chunk whenever sectorCount exceeds 2, since an
                    // empty list gives index 0 and throws.
                    chunkNames.Add(battleChunks[chunkRandom.Next(0, battleChunks.Count)]);
                }
                chunkNames.Add("Maps/start");
            }

            int top = 0;
            foreach (string chunkName in chunkNames)
            {
                // Each chunk is a Tiled JSON text asset that Newtonsoft deserialises into
                // TiledMap.
                TiledMap chunk = JsonConvert.DeserializeObject<TiledMap>(Resources.Load<TextAsset>(chunkName).text);
                PutChunk(map, chunk, top, terrain, objects);
                // Rows advance by each chunk's own height, so chunk heights decide where the next
                // one begins, not sectorHeight.
                top += chunk.height;
            }
            map.SetTerrainDatas(terrain);
            map.SetObjectDatas(objects);
            return map;
        }

        void PutChunk(Map map, TiledMap chunk, int top, int[,] terrain, int[,] objects)
        {
            // Layers of any other type are ignored.
            foreach (Layer layer in chunk.layers)
            {
                if (layer.type == LayerType.tilelayer)
                {
                    // Only a tile layer named terrain goes into the terrain grid; any other tile
                    // layer goes into objects.
                    int[,] target = layer.name == "terrain" ? terrain : objects;
                    for (int i = 0; i < layer.data.Count; i++)
                    {
                        // Tiles are stored row by row: with width 10, i = 23 lands at x = 3, y =
                        // top + 2. A chunk wider than the map, or running past its height, throws
                        // IndexOutOfRangeException.
                        target[i % layer.width, top + i / layer.width] = layer.data[i];
                    }
                }
                else if (layer.type == LayerType.objectgroup)
                {
                    foreach (TiledObject tiledObject in layer.objects)
                    {
                        // The object's cell is index % 10 across and top + index / 10 down: index
                        // 23 in a chunk starting at row 16 gives (3, 18).
                        MapNode cell = new MapNode(tiledObject.index % 10, top + tiledObject.index / 10);
                        // Every object's Tiled properties are passed to the map under its cell.
                        map.SetObjectPropertyToObjectPropertyDic(cell, tiledObject.properties);
                    }
                }
            }
        }

        /// <summary>
        /// The same seed text gives the same number on every run, unlike string.GetHashCode.
        /// </summary>
        public static int SeedToInt(string seed)
        {
            // For "ab": 17 * 31 + 97 = 624, then 624 * 31 + 98 = 19442. unchecked lets long seeds
            // wrap around instead of throwing.
            int hash = 17;
            foreach (char c in seed)
            {
                hash = unchecked(hash * 31 + c);
            }
            return hash;
        }

        // ============ item stats

        public ItemStats GetItemStats(string itemId)
        {
            // A player with no stored level for the item reads level 1.
            return GetItemStats(itemId, GetPlayerItemLevel(itemId));
        }

        /// <summary>
        /// The stats of the highest level the item has up to the given one; null for items with
        /// no stats (potions, coins, materials).
        /// </summary>
        public ItemStats GetItemStats(string itemId, int level)
        {
            ItemStats stats = null;
            SQLiteDB db = new SQLiteDB();
            db.Open(GameDBPath);
            // With stats rows at levels 1, 3 and 5, asking for level 4 returns the level 3 row;
            // asking below the lowest level returns null.
            SQLiteQuery qr = new SQLiteQuery(db, "select * from item_stats where itemId = ? and level <= ? order by level desc limit 1");
            qr.Bind(itemId);
            qr.Bind(level);
            if (qr.Step())
            {
                stats = new ItemStats(qr.GetInteger("attack"), (AttackSpeed)Enum.Parse(typeof(AttackSpeed), qr.GetString("attackSpeed")),
                    qr.GetInteger("efficiency"), qr.GetInteger("defense"), qr.GetInteger("capacity"), qr.GetInteger("durability"),
                    qr.GetInteger("hp"), qr.GetInteger("upgradeCost"));
            }
            qr.Release();
            db.Close();
            return stats;
        }

        // ============ player progress (playerdb)

        int ReadPlayerValue(string sql, object key, string column, int missing)
        {
            SQLiteDB db = new SQLiteDB();
            db.Open(PlayerDBPath);
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Bind(key);
            // missing is returned when no row matches, which gives level 1, found false and
            // history 0 for new players.
            int value = qr.Step() ? qr.GetInteger(column) : missing;
            qr.Release();
            db.Close();
            return value;
        }

        void WritePlayerValue(string sql, object key, int value)
        {
            SQLiteDB db = new SQLiteDB();
            db.Open(PlayerDBPath);
            SQLiteQuery qr = new SQLiteQuery(db, sql);
            qr.Bind(key);
            // Bind order follows the placeholders: key for the first ?, value for the second.
            qr.Bind(value);
            qr.Step();
            qr.Release();
            db.Close();
        }

        public int GetPlayerItemLevel(string itemId)
        {
            return ReadPlayerValue("select level from item_level where itemId = ?", itemId, "level", 1);
        }

        public void SetPlayerItemLevel(string itemId, int level)
        {
            WritePlayerValue("insert or replace into item_level (itemId, level) values (?, ?)", itemId, level);
        }

        public bool GetPlayerItemFound(string itemId)
        {
            return ReadPlayerValue("select found from item_found where itemId = ?", itemId, "found", 0) == 1;
        }

        public void SetPlayerItemFound(string itemId, bool found)
        {
            // Stored as 1 or 0, and read back as found only when the value is exactly 1.
            WritePlayerValue("insert or replace into item_found (itemId, found) values (?, ?)", itemId, found ? 1 : 0);
        }

        /// <summary>
        /// The highest difficulty the stage was cleared at; 0 when never cleared.
        /// </summary>
        public int GetStageHistory(int stageNumber)
        {
            return ReadPlayerValue("select difficulty from stage_history where stageNumber = ?", stageNumber, "difficulty", 0);
        }

        public void SetStageHistory(int stageNumber, int difficulty)
        {
            // The stored difficulty is overwritten, not compared, so keeping the highest is up to
            // the caller.
            WritePlayerValue("insert or replace into stage_history (stageNumber, difficulty) values (?, ?)", stageNumber, difficulty);
        }

        /// <summary>
        /// The highest difficulty the enemy was defeated at; 0 when never.
        /// </summary>
        public int GetEnemyHistory(string enemyId)
        {
            return ReadPlayerValue("select difficulty from enemy_history where enemyId = ?", enemyId, "difficulty", 0);
        }

        public void SetEnemyHistory(string enemyId, int difficulty)
        {
            // Overwrites like SetStageHistory; a lower difficulty passed here replaces a higher
            // one.
            WritePlayerValue("insert or replace into enemy_history (enemyId, difficulty) values (?, ?)", enemyId, difficulty);
        }
    }
}
