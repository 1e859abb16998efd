/*
 * Tool item that adds a tool type, set by the last constructor argument.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class ToolModel : ItemModel
    {        
        /// <summary>
        /// Stays at the enum's zero value when the parameterless constructor is used.
        /// </summary>
        public ToolType toolType;

        public ToolModel() {}

        public ToolModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, 
                             int minDifficulty, int maxDifficulty, int price, int maxLevel, ToolType toolType) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel)
        {
            this.toolType = toolType;
        }
    }
}
