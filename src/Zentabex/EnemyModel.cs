/*
 * Serializable data holder for one enemy: its combat stats, sight, movement, rotation, attack and
 * weapon kinds, behaviour flags, and experience and reward ratio. The constructor sets every stat
 * and flag. It leaves item, itemRangeList and maxItemRangeValue at null or zero.
 * Developer.PutRewardDataToDB reads item to write reward rows.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex {
    [System.Serializable]
    public class EnemyModel {
        public int order;
        public string enemyId;
        public string enemyName;
        public int attack;
        public int hp;
        public int defense;
        /// <summary>
        /// The constructor always overwrites this with its argument. The true initializer only
        /// holds for instances created without that constructor.
        /// </summary>
        public bool isKnockBackable = true;
        public bool isKnockBackAttack;
        public int sight;
        public EnemyMovementType movementType;
        public EnemyRotationType rotationType;
        public EnemyAttackType attackType;
        public bool isFloating;
        public bool hasDirection;
        public bool hasShield;
        public EnemyWeaponType weaponType;

        public int exp;
        public int rewardRatio;
        public List<StageItemSet> item;
        public List<ItemRange> itemRangeList;
        public int maxItemRangeValue;

        /// <summary>
        /// Parameter order (attack, defense, hp, exp, sight, rewardRatio, ...) differs from field
        /// declaration order, so callers must follow this signature and not the field list.
        /// </summary>
        public EnemyModel(int order, string enemyId, string enemyName, int attack, int defense, int hp, int exp, int sight, int rewardRatio, EnemyAttackType attackType, EnemyMovementType movementType, EnemyRotationType rotationType, EnemyWeaponType weaponType, bool isFloating, bool isKnockBackable, bool isKnockBackAttack, bool hasDirection, bool hasShield) {
            this.order = order;
            this.enemyId = enemyId;
            this.enemyName = enemyName;
            this.attack = attack;
            this.defense = defense;
            this.hp = hp;
            this.exp = exp;
            this.sight = sight;
            this.rewardRatio = rewardRatio;
            this.attackType = attackType;
            this.movementType = movementType;
            this.rotationType = rotationType;
            this.weaponType = weaponType;
            this.isFloating = isFloating;
            this.isKnockBackable = isKnockBackable;
            this.isKnockBackAttack = isKnockBackAttack;
            this.hasDirection = hasDirection;
            this.hasShield = hasShield;
        }
    }
}
