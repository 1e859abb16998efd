/*
 * Serializable snapshot of one enemy's saved state: grid cell, facing, id, remaining health and
 * boss flag, all set through the constructor.
 */
using UnityEngine;
using System;

namespace Zentabex
{
    [Serializable]
    public class SaveEnemyData
    {
        public MapNode mapNode;
        public Direction direction;
        public string enemyId;
        public int health;
        public bool isBoss;

        public SaveEnemyData(MapNode mapNode, Direction direction, string enemyId, int health, bool isBoss)
        {
            this.mapNode = mapNode;
            this.direction = direction;
            this.enemyId = enemyId;
            this.health = health;
            this.isBoss = isBoss;
        }
    }
}
