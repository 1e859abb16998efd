/*
 * Potion item that adds only a potion type. That type is passed as the last constructor argument;
 * the rest goes to the durability-free base overload.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class PotionModel : ItemModel
    {        
        /// <summary>
        /// Not set by the parameterless constructor, so it keeps the enum's zero value until
        /// assigned.
        /// </summary>
        public PotionType potionType;

        public PotionModel() {}

        public PotionModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, 
                               int minDifficulty, int maxDifficulty, int price, int maxLevel, PotionType potionType) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel)
        {
            this.potionType = potionType;
        }
    }
}
