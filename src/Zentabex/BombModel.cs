/*
 * Bomb item that adds no fields of its own. It calls the base constructor overload without
 * durability, so a bomb built this way keeps durability at 0.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class BombModel : ItemModel
    {        
        public BombModel() {}

        public BombModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, 
                               int minDifficulty, int maxDifficulty, int price, int maxLevel) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel)
        {
        }
    }
}
