using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// Armor item with no fields of its own beyond the shared item model.
    /// </summary>
    [System.Serializable]
    public class ArmorModel : ItemModel
    {        
        public ArmorModel() {}

        /// <summary>
        /// The durability argument is accepted but not forwarded, so ItemModel.durability stays 0
        /// here.
        /// </summary>
        public ArmorModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int durability, int quantity, 
                               int value, int minDifficulty, int maxDifficulty, int price, int maxLevel) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel)
        {
        }
    }
}
