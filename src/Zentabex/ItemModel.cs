/*
 * Base data record for every inventory item. Json.NET serializes the identity, display, stack and
 * durability fields under PascalCase names. Balancing data (difficulty range, price, level cap),
 * lock state, short description, stats and crafting materials carry JsonIgnore, so a JSON round
 * trip keeps only the first group. The three constructors fill different subsets; any field a
 * constructor does not set keeps its default.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Zentabex
{
    /// <summary>
    /// OptOut means every public field is written unless it is marked JsonIgnore.
    /// </summary>
    [JsonObject (MemberSerialization.OptOut)]
    [System.Serializable]
    public class ItemModel
    {
        [JsonProperty(PropertyName = "ItemType")]
        public ItemType itemType;

        [JsonProperty(PropertyName = "ItemQuality")]
        public ItemQuality itemQuality;

        [JsonProperty(PropertyName = "Order")]
        public int order;
        
        [JsonProperty(PropertyName = "ItemId")]
        public string itemId;        
        
        [JsonProperty(PropertyName = "ItemName")]
        public string itemName;

        [JsonProperty(PropertyName = "ItemDesc")]
        public string itemDesc;

        [JsonProperty(PropertyName = "ItemImage")]
        public string itemImage;

        [JsonProperty(PropertyName = "Quantity")]
        public int quantity;

        [JsonProperty(PropertyName = "Value")]
        public int value;

        [JsonProperty(PropertyName = "Durability")]
        public int durability;

        /// <summary>
        /// JsonIgnore affects only Json.NET. Unity's serializer still treats these public fields
        /// normally because the class is Serializable.
        /// </summary>
        [JsonIgnore]
        public int minDifficulty;

        [JsonIgnore]
        public int maxDifficulty;
        
        [JsonIgnore]
        public int price;

        [JsonIgnore]
        public int maxLevel;

        [JsonIgnore]
        public bool isLocked;

        [JsonIgnore]
        public string itemSimpleDesc;

        [JsonIgnore]
        public ItemStats stats;

        [JsonIgnore]
        public System.Collections.Generic.List<MaterialSet> material;


        /// <summary>
        /// Needed by Json.NET and the subclasses' empty constructors to create an instance before
        /// fields are filled.
        /// </summary>
        public ItemModel() { }

        /// <summary>
        /// Leaves durability at 0. Subclasses without durability (bombs, helmets, shields, potions,
        /// tools, weapons) use this overload.
        /// </summary>
        public ItemModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, 
                         int value, int minDifficulty, int maxDifficulty, int price, int maxLevel)
        {
            this.itemType = itemType;
            this.itemQuality = itemQuality;
            this.order = order;
            this.itemId = itemId;
            this.itemName = itemName;
            this.itemDesc = itemDesc;
            this.itemImage = itemImage;
            this.quantity = quantity;
            this.value = value;
            this.minDifficulty = minDifficulty;
            this.maxDifficulty = maxDifficulty;
            this.price = price;
            this.maxLevel = maxLevel;
        }

        /// <summary>
        /// Minimal form used by Slot. Quality, order, image and all JsonIgnore fields stay at their
        /// defaults.
        /// </summary>
        public ItemModel(ItemType itemType, string itemId, string itemName, string itemDesc, int quantity, int value)
        {
            this.itemType = itemType;
            this.itemId = itemId;
            this.itemName = itemName;
            this.itemDesc = itemDesc;
            this.quantity = quantity;
            this.value = value;
        }
        /// <summary>
        /// Same as the first overload but also stores durability; ArmorModel uses it.
        /// </summary>
        public ItemModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, int durability, 
                        int minDifficulty, int maxDifficulty, int price, int maxLevel)
        {
            this.itemType = itemType;
            this.itemQuality = itemQuality;
            this.order = order;
            this.itemId = itemId;
            this.itemName = itemName;
            this.itemDesc = itemDesc;
            this.itemImage = itemImage;
            this.quantity = quantity;
            this.value = value;
            this.durability = durability;
            this.minDifficulty = minDifficulty;
            this.maxDifficulty = maxDifficulty;
            this.price = price;
            this.maxLevel = maxLevel;
        }
    }
}
