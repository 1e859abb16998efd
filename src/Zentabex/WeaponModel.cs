/*
 * Weapon item with attack shape and behaviour flags. InitRange turns weaponType, and
 * projectileRange for bows and crossbows, into a list of cell offsets. It also sets isMultipleHit
 * for each type it handles, overriding the value given to the constructor. Weapon types with no
 * branch get an empty range and keep their isMultipleHit value. The range list is not filled at
 * construction, so InitRange must run before range is read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class WeaponModel : ItemModel {
        
        public WeaponType weaponType;
        public bool isMultipleHit = false;
        public bool isPiercing = false;
        public bool isKnockBack = false;
        public bool isReloadingType = false;

        /// <summary>
        /// Stored from the constructor; nothing in this class reads it.
        /// </summary>
        public int capacity;
        /// <summary>
        /// Only bows and crossbows read this, as the number of cells in their straight line.
        /// </summary>
        public int projectileRange;

        /// <summary>
        /// Each entry is an x,y offset. Every shape built below uses negative y, with -1 the
        /// nearest row.
        /// </summary>
        public List<MapNode> range = new List<MapNode>();

        public WeaponModel() {}

        public WeaponModel(ItemType itemType, ItemQuality itemQuality, int order, string itemId, string itemName, string itemDesc, string itemImage, int quantity, int value, int minDifficulty, int maxDifficulty, int price, int maxLevel, WeaponType weaponType, bool isMultipleHit, bool isPiercing, bool isReloadingType, bool isKnockBack, int capacity, int projectileRange) : 
            base(itemType, itemQuality, order, itemId, itemName, itemDesc, itemImage, quantity, value, minDifficulty, maxDifficulty, price, maxLevel)
        {
            this.weaponType = weaponType;
            this.isMultipleHit = isMultipleHit;
            this.isPiercing = isPiercing;
            this.isReloadingType = isReloadingType;
            this.isKnockBack = isKnockBack;
            this.capacity = capacity;
            this.projectileRange = projectileRange;
        }

        /// <summary>
        /// Clearing lets the method run again, for example after a loaded weapon already holds
        /// entries, without doubling the shape.
        /// </summary>
        public void InitRange(){
            range.Clear();//need clear for load game

            // A single cell at 0,-1; only one target can be hit.
            if (weaponType == WeaponType.dagger || weaponType == WeaponType.fist || weaponType == WeaponType.warhammer) {
                range.Add(new MapNode(0, -1));
                isMultipleHit = false;
            }
            else if (weaponType == WeaponType.broadsword) {
                range.Add(new MapNode(-1, -1));
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(1, -1));
                isMultipleHit = true;                
            }
            else if (weaponType == WeaponType.waraxe) {
                range.Add(new MapNode(-1, -1));
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                range.Add(new MapNode(1, -1));                
                isMultipleHit = true;
            }
            else if (weaponType == WeaponType.longsword) {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                isMultipleHit = true;
            }
            else if (weaponType == WeaponType.spear) {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                isMultipleHit = false;
            }
            else if (weaponType == WeaponType.bow) {
                // A projectileRange of 3 gives 0,-1 then 0,-2 then 0,-3. A value of 0 or less adds
                // nothing.
                for (int i = 0; i < projectileRange; i++) {
                    range.Add(new MapNode(0, -(i+1)));
                }
                isMultipleHit = false;
            }
            else if (weaponType == WeaponType.crossbow) {
                for (int i = 0; i < projectileRange; i++) {
                    range.Add(new MapNode(0, -(i+1)));
                }
                isMultipleHit = false;
            }
            else if (weaponType == WeaponType.shotgun) {                
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(-1, -2));
                range.Add(new MapNode(0, -2));
                range.Add(new MapNode(1, -2));                
                range.Add(new MapNode(-2, -3));
                range.Add(new MapNode(-1, -3));                               
                range.Add(new MapNode(0, -3));
                range.Add(new MapNode(1, -3));                
                range.Add(new MapNode(2, -3));    
                isMultipleHit = true;
            }
        }
    }
}
