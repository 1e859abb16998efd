namespace Zentabex
{
    public enum Direction { Up, Right, Down, Left, None, Random }

    /// <summary>
    /// What stands on a map cell, as the Tiled object tiles number them (24 is the free tile; 25
    /// and 28, an altar and a portal, are where a player may spawn too). Map making writes none for
    /// a free cell and movement writes empty, so the two are one value. The player steps into
    /// empty, support, stage_event and exit; the enemies into empty, item and interaction. Items
    /// are support to the player, stage events and opened doors or trap floors are standable for
    /// both, and craft items are bought by stepping on them like an exit.
    /// </summary>
    public enum MapObjectType
    {
        wall = 16, obstacle = 17, unstandable = 18, nonstandable = 19, enemy = 20, player = 21, villager = 22, npc = 23,
        none = 24, empty = 24,
        item = 26, support = 26,
        standable = 27, stage_event = 27, interaction = 27,
        craft = 29, exit = 29
    }

    /// <summary>Terrain tile ids: below 9 is walkable, below 17 flyable (MapTerrainType).</summary>
    public enum TerrainType { normalground = 1, soilground = 2, water = 9, watertop = 10, outter = 17 }

    public enum MapTerrainType { block = 9, floating = 17 }

    public enum ItemType { none, weapon, tool, armor, shield, helmet, potion, bomb, material, scroll, coin, heart }

    public enum ItemQuality { normal, rare, unique }

    public enum WeaponType { fist, dagger, broadsword, waraxe, longsword, spear, bow, crossbow, shotgun, warhammer }

    public enum ToolType { hand, axe, pickaxe }

    public enum PotionType { hp }

    public enum MaterialType { wood, stone, iron, gem }

    public enum EnemyAttackType { melee, range }

    public enum StageTheme { forest, cave }

    public enum AttackSpeed { veryfast, fast, normal, slow, veryslow }

    public enum EnemyMovementType { hold, trace, escape, random, teleport, pattern1, pattern2 }

    public enum EnemyRotationType { turnandmove, turnthenmove }

    public enum EnemyWeaponType { none, fist, spear, bow, firebreath, longsword }

    public enum GameDifficulty { normal = 1, nightmare = 2, hell = 3 }

    public enum LanguageType { english, korean, japanese }

    public enum ScoreType { kill, combo, coin, craft, shrine, quest }

    public enum SlotType { EquipmentSlot, MaterialSlot, InstantSlot }

    public enum StageType { normal, battle, boss, town, tutorial }

    public enum ThingType { none, chest, door, enemy, npc, rock, shrine, sign, trap, tree }

    public enum TrapType { Spike, ForkMachine, ChopMachine, ArrowLauncher, FireLauncher }

    public enum NPCType { Blacksmith, Elderman, Talker }

    /// <summary>The saved control string is "swipe" until the player picks one, which is the first swipe mode.</summary>
    public enum ControlType { swipe1, swipe = swipe1, swipe2, dpad }

    public enum TouchInput { SwipeUp, SwipeRight, SwipeDown, SwipeLeft, Tap }

    /// <summary>Half-hearts one heart image shows, as HeartImageScript.SetImageActive takes them.</summary>
    public static class HeartStatus
    {
        public const int Full = 2;
        public const int Half = 1;
        public const int Blank = 0;
    }

    public interface IDamageable
    {
        void TakeDamage(int damage, Direction direction, bool isKnockBack, string from);
    }
}
