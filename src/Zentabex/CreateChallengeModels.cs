using UnityEngine;
using System;
using Newtonsoft.Json;

namespace Zentabex
{
    [Serializable]
    public class StageEnemySet
    {
        public string enemyId;
        public int frequency;

        public StageEnemySet(string enemyId, int frequency)
        {
            this.enemyId = enemyId;
            this.frequency = frequency;
        }
    }

    // Limit the range of enemy to generate on a map
    // if draw by value and it is between range of startValue and endValue, then it will be the enemy
    [Serializable]
    public struct EnemyRange
    {
        public string enemyId;
        public int startValue;
        public int endValue;

        /// <summary>
        /// A struct, so a copy taken from a list is independent; changing it does not change the
        /// stored entry. Neither bound is validated here.
        /// </summary>
        public EnemyRange(string _enemyId, int _startValue, int _endValue)
        {
            enemyId = _enemyId;
            startValue = _startValue;
            endValue = _endValue;
        }
    }
}
