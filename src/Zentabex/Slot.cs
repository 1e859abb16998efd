/*
 * One inventory slot. It holds the item's id, type, stack size and wear directly, plus a minimal
 * ItemModel built from the same values. The slot's own durability is separate from
 * itemData.durability, which stays 0 in the model built here.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class Slot
    {
        public ItemModel itemData = null;
        public int slotIndex = 0;
        public bool isEnabled = false;
        public ItemType itemType;
        public string itemId;        
        public int quantity;        
        public int durability;
        public bool isLocked = false;

        public Slot(int _index, bool _isEnabled, ItemType _itemType, string _itemId, string _itemName, string _itemDesc, int _quantity, int _durability)
        {
            this.slotIndex = _index;
            this.isEnabled = _isEnabled;
            this.itemType = _itemType;
            this.itemId = _itemId;
            this.quantity = _quantity;
            this.durability = _durability;

            // Value is passed as 0, and quality, image and stats are left at their defaults.
            this.itemData = new ItemModel(_itemType, _itemId, _itemName, _itemDesc, _quantity, 0);
            this.isLocked = false;
        }

        /// <summary>
        /// Lowers wear by one and returns the new value with no lower bound: 1 becomes 0 and 0
        /// becomes -1.
        /// </summary>
        public int ProcessDurability(){
            this.durability--;
            return durability;
        }                
    }
}
