/*
 * Weapon data for enemies. The constructor sets type and damage, then InitRange fills the attack
 * pattern as cell offsets and sets the isMultipleHit flag for that type.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Zentabex {
    [Serializable]
    public class EnemyWeaponModel : ItemModel
    {
        public EnemyWeaponType weaponType;
        public int damage;
        public bool isMultipleHit;
        public List<MapNode> range = new List<MapNode>();

        public EnemyWeaponModel(EnemyWeaponType _weaponType, int _damage)
        {
            weaponType = _weaponType;
            damage = _damage;
            InitRange();
        }

        public void InitRange()
        {
            // Clearing first means that calling this again after weaponType changes replaces the
            // pattern instead of adding to it.
            range.Clear();
            // Offsets all have X 0 and negative Y, one cell further per entry; bow, for example,
            // covers Y -1, -2 and -3. A type that matches no branch leaves range empty and
            // isMultipleHit unchanged.
            if (weaponType == EnemyWeaponType.fist)
            {
                range.Add(new MapNode(0, -1));
                isMultipleHit = false;
            }
            else if (weaponType == EnemyWeaponType.spear)
            {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                isMultipleHit = false;
            }
            else if (weaponType == EnemyWeaponType.bow)
            {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                range.Add(new MapNode(0, -3));
                isMultipleHit = false;
            }
            else if (weaponType == EnemyWeaponType.firebreath)
            {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                range.Add(new MapNode(0, -3));
                range.Add(new MapNode(0, -4));
                isMultipleHit = true;
            }
            else if (weaponType == EnemyWeaponType.longsword)
            {
                range.Add(new MapNode(0, -1));
                range.Add(new MapNode(0, -2));
                isMultipleHit = true;
            }
            else if (weaponType == EnemyWeaponType.none)
            {
                isMultipleHit = false;
            }
        }
    }
}
