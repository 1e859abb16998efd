/*
 * Armor item that adds nothing to ItemModel. Its constructor takes durability before quantity but
 * forwards the arguments in the base order, so it uses the base overload that stores durability.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class ArmorModel : ItemModel
    {        
        public ArmorModel() {}

        public ArmorModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int durability, int quantity, 
                               int value, int minDifficulty, int maxDifficulty, int price, int maxLevel) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, durability, minDifficulty, maxDifficulty, price, maxLevel)
        {
        }
    }
}
