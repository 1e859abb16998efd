/*
 * Serializable ItemModel subtype for materials that adds only a MaterialType. The parameterless
 * constructor leaves materialType at the enum default. The full constructor hands all item fields
 * to the ItemModel constructor and then sets the material type.
 */
using UnityEngine;

namespace Zentabex{
    [System.Serializable]
    public class MaterialModel : ItemModel {
        public MaterialType materialType;

        public MaterialModel() {
            
        }

        public MaterialModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, int minDifficulty, int maxDifficulty, int price, int maxLevel, MaterialType materialType) : base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel) {
            this.materialType = materialType;
        }
    }
}
