/*
 * Checks the town stage: the elder's and talkers' lines, blacksmith repairs, shop items bought
 * with coins and the craft panel. ToTown starts stage 2 and asserts that it is a town, and
 * WalkUpTo walks straight up to a given row, so each test begins from a known tile.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zentabex;

public class TownTests
{
    static PlayManager ToTown()
    {
        PlayManager pm = Game.ToPlay(true, 2);
        Assert.Equal(StageType.town, pm.currentStageData.stageType);
        return pm;
    }

    static void WalkUpTo(int y)
    {
        // Takes at most 30 steps and fails if the row is not reached exactly.
        for (int i = 0; i < 30 && Game.Tile.y > y; i++) Game.Type("up");
        Assert.Equal(y, Game.Tile.y);
    }

    [Fact]
    public void TheElderGivesAPotionOnceAndTheTalkerSaysItsTwoLines()
    {
        PlayManager pm = ToTown();
        WalkUpTo(5);
        // The first bump on the elder gives one potion. The second shows another line and gives no
        // further potion.
        Game.Type("right");
        Assert.Equal(1, pm.prm.potionSlot.quantity);
        Assert.Contains("MessageText: Take this potion, child.", Game.Screen());
        Game.Type("right");
        Assert.Equal(1, pm.prm.potionSlot.quantity);
        Assert.Contains("MessageText: Go well, and come back alive.", Game.Screen());

        // Two talkers each say their own line when bumped.
        Game.Type("down", "down", "left", "wait 0.5");
        Assert.Contains("MessageText: The forest is full of slimes.", Game.Screen());
        Game.Type("left");
        Assert.Contains("MessageText: Trees drop wood for crafting.", Game.Screen());
        Game.NoErrors();
    }

    [Fact]
    public void TheBlacksmithTakesCoinsToRepairOrOffersCoinsForAnAdWhenShort()
    {
        PlayManager pm = ToTown();
        WalkUpTo(5);
        Game.Type("left", "left", "left");
        // With the gear unworn, the blacksmith only says it is in good shape.
        Assert.Contains("MessageText: Your gear is in good shape.", Game.Screen());

        // From durability 10 the repair restores 20 for 5 coins, which takes the balance from 100
        // to 95.
        pm.prm.weaponSlot.durability = 10;
        Game.Type("left");
        Assert.Equal(20, pm.prm.weaponSlot.durability);
        Assert.Equal(95, ScoreManager.Instance.GetCoinBalance());
        Assert.Contains("MessageText: Repaired for 5 coins!", Game.Screen());

        pm.prm.weaponSlot.durability = 1;
        // With durability 1 and no coins left, the repair is refused. The ad-and-coin button then
        // brings the balance back to 100.
        ScoreManager.Instance.RemoveCoinFromBalance(95);
        Game.Type("left");
        Assert.Equal(1, pm.prm.weaponSlot.durability);
        Assert.True(pm.pum.adAndCoinButton.gameObject.activeInHierarchy);
        Game.Type("click AdAndCoinButton");
        Assert.Equal(100, ScoreManager.Instance.GetCoinBalance());
        Game.NoErrors();
    }

    [Fact]
    public void ACraftItemIsBoughtWithEnoughCoinsAndRefusedWithout()
    {
        PlayManager pm = ToTown();
        WalkUpTo(3);
        FieldItem shopTool = pm.om.GetObjectsFromDic(new MapNode(5, 2)).Single().GetComponent<FieldItem>();
        Assert.True(shopTool.isCraftItem);
        int price = RepositoryManager.Instance.itemDictionary[shopTool.itemId].price;
        // This leaves price minus 1 coins, one short. For example, a price of 30 leaves 29.
        ScoreManager.Instance.RemoveCoinFromBalance(100 - price + 1);
        Game.Type("up", "wait 0.5");
        // The purchase is refused, so the player stays on (5,3) and the ad-and-coin offer is
        // shown.
        Assert.Equal(new MapNode(5, 3), Game.Tile);
        Assert.Contains("MessageText: Not enough coins.", Game.Screen());
        Assert.True(pm.pum.adAndCoinWrapper.activeSelf);

        // One more coin makes exactly the price. Buying then moves the player onto (5,2), leaves 0
        // coins and puts the item in the tool slot.
        ScoreManager.Instance.AddCoinToBalance(1);
        Game.Type("up", "wait 0.5");
        Assert.Equal(new MapNode(5, 2), Game.Tile);
        Assert.Equal(0, ScoreManager.Instance.GetCoinBalance());
        Assert.Equal(shopTool.itemId, pm.prm.toolSlot.itemId);
        Game.NoErrors();
    }

    [Fact]
    public void TheCraftPanelTurnsGatheredMaterialsIntoAnItem()
    {
        PlayManager pm = Game.ToPlay(false);
        // Felling the tree at (3,22) gives one wood, and two more make three.
        Game.Type("up", "up", "left", "left", "wait 0.5", "left", "wait 0.5");
        Assert.Equal(1, pm.prm.GetMaterialQuantity("wood"));
        Game.Give("wood", 2);
        Game.Type("wait 0.5");
        // The three wood are enough for the wooden shield recipe.
        Assert.True(pm.pum.isCraftEventOccur, "the craft button blinks once a recipe can be made");
        Game.Type("click CraftButton");
        Assert.True(pm.pum.isCraftPanelOpend);
        // Making the shield equips it, uses up all the wood and adds its price to the craft score.
        Game.Type("click craft_shield_wooden", "click CraftMakeButton");
        Assert.Equal("shield_wooden", pm.prm.shieldSlot.itemId);
        Assert.Equal(0, pm.prm.GetMaterialQuantity("wood"));
        Assert.Equal(RepositoryManager.Instance.itemDictionary["shield_wooden"].price, ScoreManager.Instance.scoreData.craftScore);
        Game.Type("click CraftCloseButton");
        Assert.False(pm.pum.isCraftPanelOpend);
        Game.NoErrors();
    }
}
