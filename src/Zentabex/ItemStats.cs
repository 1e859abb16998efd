/*
 * Numeric stats bag for an item. Each field defaults to 0, and the type comments mark which item
 * kinds read which stat.
 */
using UnityEngine;

namespace Zentabex
{
    [System.Serializable] // weapon --> attack, attack speed
    public class ItemStats
    {
        public int attack = 0;        
        public AttackSpeed attackSpeed;

        // tool, shield --> efficiency
        public int efficiency = 0;

        // armor --> def
        public int defense = 0;

        // bag --> capacity
        public int capacity = 0;

        public int durability = 0;

        // potion, food --> hp restore
        public int hp = 0;

        public int upgradeCost = 0;
        /// <summary>
        /// This is the only constructor, so every caller must supply all eight values. Attack speed
        /// has no default besides the enum's zero value.
        /// </summary>
        public ItemStats(int attack, AttackSpeed attackSpeed, int efficiency, int defense, int capacity, int durability, int hp, int upgradeCost)
        {
            this.attack = attack;
            this.attackSpeed = attackSpeed;
            this.efficiency = efficiency;
            this.defense = defense;
            this.capacity = capacity;
            this.durability = durability;
            this.hp = hp;
            this.upgradeCost = upgradeCost;
        }
    }
}
