/*
 * Checks how items move between the map and the player's slots: pickups, equipping and swapping,
 * slot info with its lock and junk buttons, potions, chests, tool gathering, signs, material
 * stacking, wear and recipes. ItemsAt reads the FieldItem components lying on a tile through the
 * current PlayManager's object dictionary, so tests can see what was dropped where. Most tests act
 * through Game.Type and Game.Screen, while the last three call slot methods on pm.prm directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class ItemTests
{
    /// <summary>
    /// GetObjectsFromDic can give null for a tile, which becomes an empty list. Null entries and
    /// objects without a FieldItem are filtered out, so the result is never null.
    /// </summary>
    static List<FieldItem> ItemsAt(int x, int y)
        => (Game.Pm.om.GetObjectsFromDic(new MapNode(x, y)) ?? new List<GameObject>()).Where(o => o != null).Select(o => o.GetComponent<FieldItem>()).Where(i => i != null).ToList();

    [Fact]
    public void SteppingOnACoinRaisesTheCoinText()
    {
        Game.ToPlay(false);
        Assert.Contains("Coins: 100", Game.Screen());
        Game.Type("up");
        // The coin at (5,23) is worth 10, which takes the balance from 100 to 110.
        Assert.Contains("Coins: 110", Game.Screen());
        Assert.Equal(110, ScoreManager.Instance.GetCoinBalance());
        Game.NoErrors();
    }

    [Fact]
    public void SteppingOnAWeaponEquipsItLeavesTheOldOneOnTheTileAndShowsShotsOnlyForARangedOne()
    {
        PlayManager pm = Game.ToPlay(false);
        // Puts an iron crossbow on (4,24), left of the start tile.
        pm.om.SpawnObject(new MapNode(4, 24), MapObjectType.item, new SYNONEX.ObjectProperty { objectId = "crossbow_iron" }, -1, 1, false);
        Game.Type("left", "wait 0.5");
        Assert.Equal("crossbow_iron", pm.prm.weaponSlot.itemId);
        Assert.Contains("CapacityText: 2/2", Game.Screen());
        // The crossbow replaces the starting wooden dagger, which is dropped on the same tile. As
        // a ranged weapon the crossbow shows 2/2 shots.
        Assert.Contains(ItemsAt(4, 24), i => i.itemId == "dagger_wooden");
        // Stepping back and on again picks up the dagger, and a melee weapon shows no capacity
        // text.
        Game.Type("right", "left", "wait 0.5");
        Assert.Equal("dagger_wooden", pm.prm.weaponSlot.itemId);
        Assert.DoesNotContain("CapacityText", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void SelectingASlotShowsItsInfoAndTheLockAndJunkButtonsWork()
    {
        PlayManager pm = Game.ToPlay(false);
        // A swing wears the weapon in equipment slot 0; material slot 0's info stays.
        Game.Give("wood");
        Game.Type("click MaterialSlot_0");
        Game.Hold(Game.SpawnEnemy("slime", 4, 24));
        Game.Type("left");
        Assert.Contains("PlayManager.infoType: Material", Game.Screen());

        // Equipment slot 1 holds the tool, the stone axe.
        Game.Type("click EquipmentSlot_1");
        Assert.True(pm.pum.infoPanel.activeSelf);
        Assert.Contains("InfoTitle: Stone axe", Game.Screen());
        // The first click locks the tool. The second unlocks it before JunkButton throws it out,
        // which drops the axe on the player's tile (5,24) and closes the panel.
        Game.Type("click LockButton");
        Assert.True(pm.prm.toolSlot.isLocked);
        Game.Type("click LockButton", "click JunkButton");
        Assert.Equal(ItemType.none, pm.prm.toolSlot.itemType);
        Assert.Contains(ItemsAt(5, 24), i => i.itemId == "axe_stone");
        Assert.False(pm.pum.infoPanel.activeSelf);
        Game.NoErrors();
    }

    [Fact]
    public void DrinkingAPotionRaisesHearts()
    {
        PlayManager pm = Game.ToPlay(false);
        // The potion lies one tile below the start and fills the potion slot with 1.
        Game.Type("down");
        Assert.Equal(1, pm.prm.potionSlot.quantity);
        Game.Player.health = 1;
        pm.pum.UpdateHealthUI();
        // At health 1, q drinks the potion: health becomes 5, the slot empties and two hearts are
        // drawn full.
        Game.Type("q");
        Assert.Equal(5, Game.Player.health);
        Assert.Equal(0, pm.prm.potionSlot.quantity);
        Assert.Equal(2, pm.pum.hearts.Count(h => h.heartImage.enabled && h.heartImage.sprite == h.fullHeart));
        Game.NoErrors();
    }

    [Fact]
    public void AChestOpensOnceAndDropsItsItem()
    {
        PlayManager pm = Game.ToPlay(false);
        for (int i = 0; i < 6; i++) Game.Type("up");
        // Six steps up from (5,24) reach (5,18). Right moves to (6,18), and up bumps the chest at
        // (6,17), which drops its item on (6,18).
        Game.Type("right", "up");
        Chest chest = pm.om.GetObjectsFromDic(new MapNode(6, 17)).Single().GetComponent<Chest>();
        Assert.True(chest.isOpened);
        Assert.NotEmpty(ItemsAt(6, 18));
        // Bumping again still leaves a single item, so an opened chest does not drop twice.
        Game.Type("up");
        Assert.Single(ItemsAt(6, 18));
        Game.NoErrors();
    }

    [Fact]
    public void AnAxeFellsATreeIntoWoodAndAPickaxeBreaksARock()
    {
        PlayManager pm = Game.ToPlay(false);
        // From (5,22) the two lefts fell the tree at (3,22) with the starting axe, and wood lies
        // where it stood.
        Game.Type("up", "up", "left", "left", "wait 0.5");
        Assert.Null(pm.om.GetObjectsFromDic(new MapNode(3, 22)).FirstOrDefault(o => o != null && o.GetComponent<Zentabex.Tree>() != null));
        Assert.Contains(ItemsAt(3, 22), i => i.itemId == "wood");

        Game.Give("pickaxe_stone");
        // With a pickaxe given, the player walks right and swings three more times until the rock
        // at (7,22) is gone.
        Game.Type("right", "right", "right", "right");
        for (int i = 0; i < 3; i++) Game.Type("right");
        Assert.Null(pm.om.GetObjectsFromDic(new MapNode(7, 22)).FirstOrDefault(o => o != null && o.GetComponent<Rock>() != null));
        Game.NoErrors();
    }

    [Fact]
    public void ReadingTheSignShowsItsText()
    {
        Game.ToPlay(false);
        for (int i = 0; i < 7; i++) Game.Type("up");
        // Seven steps up, two left and one up end at (3,17), just below the sign, and the final up
        // reads it.
        Game.Type("left", "left", "up");
        Assert.Equal(new MapNode(3, 17), Game.Tile);
        Game.Type("up");
        Assert.Contains("MessageText: Tap toward things to use them.", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void MaterialsStackInOneSlotAndANewKindTakesTheNextSlot()
    {
        PlayManager pm = Game.ToPlay(false);
        Game.Give("wood", 2);
        Game.Give("wood", 1);
        Game.Give("stone", 1);
        // Wood given as 2 and then 1 stacks into slot 0 as 3. Stone is a new kind, so it takes
        // slot 1.
        Assert.Equal("wood", pm.prm.materialSlots[0].itemId);
        Assert.Equal(3, pm.prm.materialSlots[0].quantity);
        Assert.Equal("stone", pm.prm.materialSlots[1].itemId);
    }

    [Fact]
    public void EachUseWearsTheGearAndWornOutGearBreaks()
    {
        PlayManager pm = Game.ToPlay(false);
        pm.prm.weaponSlot.durability = 2;
        // At durability 2, the first use leaves 1. The second empties the slot, and the player
        // falls back to a fist.
        Game.Player.UseEquipmentDurability(ItemType.weapon);
        Assert.Equal(1, pm.prm.weaponSlot.durability);
        Game.Player.UseEquipmentDurability(ItemType.weapon);
        Assert.Equal(ItemType.none, pm.prm.weaponSlot.itemType);
        Assert.Equal(WeaponType.fist, Game.Player.weapon.weaponType);
    }

    [Fact]
    public void ARecipeNeedsEachMaterialInOneSlotAndUsesItUp()
    {
        PlayManager pm = Game.ToPlay(false);
        List<MaterialSet> axe = RepositoryManager.Instance.itemDictionary["axe_stone"].material;
        Game.Give("wood", 2);
        // Two wood alone do not meet the stone axe recipe, but adding one stone does. Using the
        // recipe leaves no wood and empties the stone's slot 1.
        Assert.False(pm.prm.HasEnoughMaterial(axe));
        Game.Give("stone", 1);
        Assert.True(pm.prm.HasEnoughMaterial(axe));
        pm.prm.UseMaterial(axe);
        Assert.Equal(0, pm.prm.GetMaterialQuantity("wood"));
        Assert.Equal(ItemType.none, pm.prm.materialSlots[1].itemType);
    }
}
