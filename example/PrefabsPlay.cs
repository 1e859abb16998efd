// The play scene's prefabs, served under the paths RepositoryManager loads: a placeholder for each
// content id with the component its type needs, a body with a renderer, and the animation events
// the game's clips would send.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

public static partial class Prefabs
{
    /// <summary>
    /// Filled only by HudPrefabs and read by the play scene's builder (Prefabs.Heart,
    /// Prefabs.HealthHUD and the rest), so each stays null until HudPrefabs has run.
    /// </summary>
    public static HealthHUD HealthHUD;
    public static MessageHUD MessageHUD;
    public static CanvasMessageHudScript CanvasMessageHUD;
    public static HeartImageScript Heart;
    public static Transform ReviveHeart;
    public static GameObject AttackGrid;
    public static Button CraftItemButton;
    public static MaterialRequireScript MaterialRequire;

    /// <summary>
    /// Each id names the enemy's path, as in "Enemies/slime", and the names of its two effects, as
    /// in "slime_death" and "slime_shield_break".
    /// </summary>
    static readonly string[] EnemyIds = { "slime", "bat", "goblin", "skeleton_archer", "golem" };

    /// <summary>
    /// One "arrow" projectile is built first and handed to the hero, every enemy and the arrow
    /// trap, so they all share that one prefab; the fire trap builds its own. Items and things
    /// register themselves inside their own methods. Each theme adds five block paths, for example
    /// "forest" gives "Blocks/forest_ground", "_soil", "_water", "_watertop" and "_outter". The
    /// outter block is a plain object with no component.
    /// </summary>
    static partial void RegisterPlay()
    {
        Projectile arrow = ProjectilePrefab("arrow");
        Resources.Register("Characters/hero", PlayerPrefab(arrow));
        foreach (string enemyId in EnemyIds) Resources.Register("Enemies/" + enemyId, EnemyPrefab(enemyId, arrow));
        RegisterItems();
        RegisterThings(arrow);
        foreach (string theme in new[] { "forest", "cave" })
        {
            Resources.Register("Blocks/" + theme + "_ground", BlockPrefab(theme + "_ground"));
            Resources.Register("Blocks/" + theme + "_soil", BlockPrefab(theme + "_soil"));
            Resources.Register("Blocks/" + theme + "_water", WaterPrefab(theme + "_water"));
            Resources.Register("Blocks/" + theme + "_watertop", WaterPrefab(theme + "_watertop"));
            Resources.Register("Blocks/" + theme + "_outter", Build.Prefab(theme + "_outter"));
        }
        HudPrefabs();
    }

    /// <summary>A particle effect that removes itself when played out.</summary>
    static ParticleSystem Effect(string name)
    {
        // The auto-destroy component is given the particle system on its own object. The system is
        // returned, so callers that store a GameObject take its .gameObject.
        GameObject go = Build.Prefab(name);
        ParticleSystem particle = go.AddComponent<ParticleSystem>();
        go.AddComponent<ParticleSystemAutoDestroy>().particle = particle;
        return particle;
    }

    /// <summary>A body with a renderer under the root, as the models have.</summary>
    static Transform Body(GameObject root)
    {
        // Builds root → "body" → "mesh", with the MeshRenderer on "mesh", and returns the body.
        // RegisterItems discards the result, while the others store it as the component's body.
        Transform body = Build.Obj("body", root.transform).transform;
        Build.Add<MeshRenderer>("mesh", body);
        return body;
    }

    static GameObject PlayerPrefab(Projectile arrow)
    {
        GameObject go = Build.Prefab("hero");
        go.tag = "Player";
        go.AddComponent<BoxCollider>();
        Player player = go.AddComponent<Player>();
        // Six is the hero's health at the start of a run.
        player.startingHealth = 6;
        player.body = Body(go);
        // Each tuple pairs a trigger with the time and the function its event calls, as the event
        // added by hand below spells out. All four weapon attacks call Attack 0.2 s into the clip.
        player.animator = Build.Animator(go,
            ("attack_sword", 0.2f, "Attack"), ("attack_mittelhau", 0.2f, "Attack"),
            ("attack_spear", 0.2f, "Attack"), ("attack_bow", 0.2f, "Attack"));
        // Bow and crossbow fire the same shared arrow.
        player.bowProjectile = arrow;
        player.crossBowProjectile = arrow;
        player.bombPrefab = BombPrefab();
        // Each slot array holds a single transform, a child of the body, so equipment for that
        // slot attaches under the model's body.
        player.hand = new[] { Build.Obj("hand", player.body).transform };
        player.bodies = new[] { Build.Obj("torso", player.body).transform };
        player.lefthand = new[] { Build.Obj("lefthand", player.body).transform };
        player.heads = new[] { Build.Obj("head", player.body).transform };
        player.defaultHelmet = Build.Prefab("default_helmet").transform;
        // The capacity HUD is a child of the hero, with its text under a container object so the
        // container can be handled as one piece.
        CapacityHUD capacity = Build.Add<CapacityHUD>("CapacityHUD", go.transform);
        capacity.container = Build.Obj("CapacityContainer", capacity.transform).transform;
        capacity.capacityText = Build.Text("CapacityText", capacity.container);
        player.capacityHUD = capacity;
        go.AddComponent<Tombstone>().tombstoneSound = "tombstone";
        // The "fall" trigger calls PlayTobmstoneSound one second in, and the Tombstone added above
        // holds the sound id it plays.
        player.animator.events.Add(new UnityEngine.AnimationEvent { trigger = "fall", time = 1f, functionName = "PlayTobmstoneSound" });
        // Each weapon gets its own effect object, and each removes itself once played out.
        player.daggerEffect = Effect("dagger_effect").gameObject;
        player.broadSwordEffect = Effect("broadsword_effect").gameObject;
        player.longSwordEffect = Effect("longsword_effect").gameObject;
        player.spearEffect = Effect("spear_effect").gameObject;
        return go;
    }

    static GameObject EnemyPrefab(string enemyId, Projectile arrow)
    {
        GameObject go = Build.Prefab(enemyId);
        go.tag = "Enemy";
        go.AddComponent<BoxCollider>();
        Enemy enemy = go.AddComponent<Enemy>();
        enemy.body = Body(go);
        // Melee and bow attacks both call Attack 0.3 s into their clips.
        enemy.animator = Build.Animator(go, ("attack", 0.3f, "Attack"), ("bow", 0.3f, "Attack"));
        enemy.bowProjectile = arrow;
        // The effect names come from the id, so every id in EnemyIds needs a matching "<id>_death"
        // and "<id>_shield_break".
        enemy.deathEffect = Effect(enemyId + "_death");
        enemy.shieldBreakEffect = Effect(enemyId + "_shield_break");
        return go;
    }

    /// <summary>A projectile: its tip carries the trigger and flies one tile per 0.1333 s along
    /// the projectile's facing, as the flight clip moves it.</summary>
    static Projectile ProjectilePrefab(string name)
    {
        // Builds the hierarchy root → "body" → "tip". Only the tip collides and moves, and
        // ProjectileTip points back to the Projectile so a hit can reach it.
        GameObject go = Build.Prefab(name);
        Projectile projectile = go.AddComponent<Projectile>();
        projectile.body = Build.Obj("body", go.transform).transform;
        Transform tip = Build.Obj("tip", projectile.body).transform;
        projectile.tipTransform = tip;
        // As a trigger, the tip reports overlaps instead of being stopped by what it touches.
        tip.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        tip.gameObject.AddComponent<ProjectileTip>().projectile = projectile;
        tip.gameObject.AddComponent<FlightClip>();
        return projectile;
    }

    static Bomb BombPrefab()
    {
        GameObject go = Build.Prefab("bomb");
        go.tag = "Bomb";
        Bomb bomb = go.AddComponent<Bomb>();
        bomb.bombEffectWithGroundBurnt = Effect("bomb_blast").gameObject;
        // Both burn variants use the same blast effect object.
        bomb.bombEffectWithoutGroundBurnt = bomb.bombEffectWithGroundBurnt;
        // Build.Animator with no tuples adds a bare Animator. A 10-second loop with one event at 2
        // s means Attack runs once per loop, 2 s after each loop starts.
        Build.Animator(go).loopLength = 10f;
        go.GetComponent<Animator>().events.Add(new UnityEngine.AnimationEvent { time = 2f, functionName = "Attack" });
        return bomb;
    }

    static void RegisterItems()
    {
        // Each id is registered twice. "FieldObjects/<id>" is a pickup with FieldItem and a body,
        // and "Equipments/<id>" is the bare "equip_<id>" object. For example, "bomb" gives
        // "FieldObjects/bomb" and "Equipments/bomb".
        string[] itemIds = {
            "fist", "dagger_wooden", "sword_iron", "spear_iron", "bow_wooden", "waraxe_iron", "longsword_steel", "hand", "axe_stone",
            "pickaxe_stone", "body", "armor_leather", "lefthand", "shield_wooden", "head", "helmet_leather", "potion_hp", "bomb",
            "wood", "stone", "iron", "gem", "mushroom", "coin_yellow", "coin_red", "coin_blue",
            "crossbow_iron", "shotgun_iron", "warhammer_iron" };
        foreach (string itemId in itemIds)
        {
            GameObject go = Build.Prefab(itemId);
            go.AddComponent<FieldItem>();
            Body(go);
            Resources.Register("FieldObjects/" + itemId, go);
            Resources.Register("Equipments/" + itemId, Build.Prefab("equip_" + itemId));
        }
    }

    static void RegisterThings(Projectile arrow)
    {
        // Thing<T> has already added the component, body and registration, so each line here only
        // adds the extra parts that kind of thing needs.
        GameObject chest = Thing<Chest>("chest_1");
        chest.GetComponent<Chest>().animator = chest.AddComponent<Animator>();
        GameObject box = Thing<Box>("box_type1");
        box.tag = "Box";
        box.GetComponent<Box>().deathEffect = Effect("box_break");
        box.AddComponent<BoxCollider>();
        // Durability is 4 for trees and 6 for rocks.
        Thing<Zentabex.Tree>("tree_1").GetComponent<Zentabex.Tree>().durability = 4;
        Thing<Rock>("rock_1").GetComponent<Rock>().durability = 6;
        Thing<Sign>("sign_1");
        Thing<Shrine>("shrine");
        // The gate's Door keeps references to the collider and animator added here, and it has 4
        // health.
        GameObject gate = Thing<Door>("gate_1");
        gate.tag = "Door";
        Door door = gate.GetComponent<Door>();
        door.isGate = true;
        door.startingHealth = 4;
        door.collider = gate.AddComponent<BoxCollider>();
        door.animator = gate.AddComponent<Animator>();
        // The spike trap runs a 2 s loop. Its sound plays at 0.8 s, the tile becomes unstandable
        // and Attack fires at 1.0 s, and the tile is standable again at 1.6 s. That leaves 0.6 s
        // of danger in each loop.
        Trap spike = Thing<Trap>("trap_spike").GetComponent<Trap>();
        TrapClip(spike, TrapType.Spike, 2f, (0.8f, "PlayTrapSound"), (1f, "SetTrapUnstandable"), (1f, "Attack"), (1.6f, "SetTrapStandable"));
        Trap launcher = Thing<Trap>("trap_arrow").GetComponent<Trap>();
        // The arrow trap fires the shared arrow with a range of 4, firing at 1.0 s just after its
        // sound at 0.8 s.
        launcher.projectile = arrow;
        launcher.projectileRange = 4;
        TrapClip(launcher, TrapType.ArrowLauncher, 2f, (0.8f, "PlayTrapSound"), (1f, "FireProjectile"));
        Trap fire = Thing<Trap>("trap_fire").GetComponent<Trap>();
        // The fire trap builds its own "fire" projectile with a range of 3 on a slower 3 s loop,
        // with its sound at 1.5 s and its shot at 1.6 s.
        fire.projectile = ProjectilePrefab("fire");
        fire.projectileRange = 3;
        TrapClip(fire, TrapType.FireLauncher, 3f, (1.5f, "PlayTrapSound"), (1.6f, "FireProjectile"));
        Trap fork = Thing<Trap>("trap_fork").GetComponent<Trap>();
        // The fork machine runs a 4 s loop. It turns up, right, down and left at 0, 1, 2 and 3 s,
        // and it attacks half a second after each turn. Its sound plays only once per loop.
        TrapClip(fork, TrapType.ForkMachine, 4f, (0f, "SetDirectionUp"), (0.4f, "PlayTrapSound"), (0.5f, "Attack"), (1f, "SetDirectionRight"), (1.5f, "Attack"),
            (2f, "SetDirectionDown"), (2.5f, "Attack"), (3f, "SetDirectionLeft"), (3.5f, "Attack"));
        Trap chop = Thing<Trap>("trap_chop").GetComponent<Trap>();
        // The chop machine swings between left at 0 s and right at 1 s, attacking at 0.5 s and 1.5
        // s.
        TrapClip(chop, TrapType.ChopMachine, 2f, (0f, "SetDirectionLeft"), (0.4f, "PlayTrapSound"), (0.5f, "Attack"), (1f, "SetDirectionRight"), (1.5f, "Attack"));
        Npc("npc_alec", NPCType.Blacksmith, "alec", "sc_alec_msg1", "sc_alec_msg3");
        Npc("npc_elder", NPCType.Elderman, "elder", "sc_elder_msg1", "sc_elder_msg2");
        Npc("npc_talker", NPCType.Talker, "talker", "sc_talker_msg1", "sc_talker_msg2");
        Thing<StageEvent>("event_clear");
    }

    /// <summary>
    /// The FieldThing constraint provides the body field. The GameObject is returned so callers can
    /// fetch T or add further components.
    /// </summary>
    static GameObject Thing<T>(string thingId) where T : FieldThing
    {
        GameObject go = Build.Prefab(thingId);
        T thing = go.AddComponent<T>();
        thing.body = Body(go);
        Resources.Register("FieldObjects/" + thingId, go);
        return go;
    }

    /// <summary>
    /// Every trap gets attack 1, and its trapName is its GameObject's name. The Animator is added
    /// here, and each (time, function) pair becomes one event in a loop of the given length. Every
    /// shown call keeps its times below that length.
    /// </summary>
    static void TrapClip(Trap trap, TrapType trapType, float length, params (float time, string function)[] events)
    {
        trap.trapType = trapType;
        trap.trapName = trap.name;
        trap.attack = 1;
        trap.animator = trap.gameObject.AddComponent<Animator>();
        trap.animator.loopLength = length;
        foreach (var e in events) trap.animator.events.Add(new UnityEngine.AnimationEvent { time = e.time, functionName = e.function });
    }

    static void Npc(string thingId, NPCType npcType, string npcId, string message, string message2)
    {
        // The npcId doubles as the display name, and the two messages are passed as keys.
        NPC npc = Thing<NPC>(thingId).GetComponent<NPC>();
        npc.npcType = npcType;
        npc.npcId = npcId;
        npc.npcName = npcId;
        npc.npcMessage = message;
        npc.npcMessage2 = message2;
    }

    static GameObject BlockPrefab(string name)
    {
        GameObject go = Build.Prefab(name);
        Block block = go.AddComponent<Block>();
        // The block's top face is a separate "top" renderer child, stored on the Block.
        block.topRenderer = Build.Add<MeshRenderer>("top", go.transform);
        return go;
    }

    static GameObject WaterPrefab(string name)
    {
        GameObject go = Build.Prefab(name);
        WaterBlock water = go.AddComponent<WaterBlock>();
        // Children "shape_1" to "shape_6" are appended in order, so appearances[i - 1] holds
        // "shape_i".
        for (int i = 1; i <= 6; i++) water.appearances.Add(Build.Obj("shape_" + i, go.transform));
        return go;
    }

    static void HudPrefabs()
    {
        // The heart is built first because HealthHUD.heartPrefab below refers to it.
        Heart = Build.Prefab("Heart").AddComponent<HeartImageScript>();
        Heart.heartImage = Heart.gameObject.AddComponent<Image>();
        Heart.animator = Heart.gameObject.AddComponent<Animator>();

        HealthHUD = Build.Prefab("HealthHUD").AddComponent<HealthHUD>();
        HealthHUD.heartPrefab = Heart;
        HealthHUD.heartContainer = Build.Add<RectTransform>("Hearts", HealthHUD.transform);

        MessageHUD = Build.Prefab("MessageHUD").AddComponent<MessageHUD>();
        // A message stays up for 3 s.
        MessageHUD.lifeTime = 3f;
        MessageHUD.messageContainer = Build.Obj("Message", MessageHUD.transform).transform;
        MessageHUD.titleText = Build.Text("MessageTitle", MessageHUD.messageContainer);
        MessageHUD.messageText = Build.Text("MessageText", MessageHUD.messageContainer);

        CanvasMessageHUD = Build.Prefab("FloatingText").AddComponent<CanvasMessageHudScript>();
        CanvasMessageHUD.messageText = Build.Text("FloatingText", CanvasMessageHUD.transform);

        GameObject reviveHeart = Build.Prefab("ReviveHeart");
        reviveHeart.AddComponent<ReviveHeart>();
        ReviveHeart = reviveHeart.transform;

        AttackGrid = Build.Prefab("AttackGrid");

        // The Image goes on before the Button on the same object, and its label text is not kept
        // in any field.
        CraftItemButton = Build.Prefab("CraftItem").AddComponent<Image>().gameObject.AddComponent<Button>();
        Build.Text("CraftItemText", CraftItemButton.transform);

        MaterialRequire = Build.Prefab("MaterialRequire").AddComponent<MaterialRequireScript>();
        MaterialRequire.materialName = Build.Text("MaterialName", MaterialRequire.transform);
        MaterialRequire.quantity = Build.Text("MaterialQuantity", MaterialRequire.transform);
    }
}

/// <summary>The projectile's flight clip: the tip moves one tile per 0.1333 s along the facing.</summary>
public class FlightClip : MonoBehaviour
{
    void Update()
    {
        // The tip moves along its local z by deltaTime / 0.1333 each frame, which is 7.5 units a
        // second. At 60 frames a second that is about 0.125 units per frame.
        transform.localPosition = transform.localPosition + new Vector3(0, 0, Time.deltaTime / 0.13333334f);
    }
}
