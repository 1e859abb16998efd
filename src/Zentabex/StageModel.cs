/*
 * Serializable description of one stage: its numbers and next stage, map size, type, theme and
 * boss. It also holds weighted tables for items, rocks and enemies. Each table pairs a list of
 * ranges with a max value, and its lookup maps a roll in [0, max) to the id whose range contains
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    [System.Serializable]
    public class StageModel
    {
        public int actNumber;
        public int stageNumber;
        public int nextStageNumber;

        public string name;
        public string description;
        public int difficulty;
        public int enemyCount;
        public StageTheme theme;
        public int mapWidth;
        public int mapHeight;
        public int mapStartIndex;
        public StageType stageType;

        public List<StageItemSet> item;
        public List<ItemRange> itemRangeList;
        /// <summary>
        /// Upper bound for item rolls, as in prng.Next(0, maxItemRangeValue) in the spawners.
        /// </summary>
        public int maxItemRangeValue;

        public List<StageItemSet> rock;
        public List<ItemRange> rockRangeList;
        public int maxRockRangeValue;

        public List<StageEnemySet> enemy;
        public List<EnemyRange> enemyRangeList;
        public int maxEnemyRangeValue;

        public string boss;

        /// <summary>
        /// Theme and stageType are parsed by enum name, so an unknown name makes Enum.Parse throw
        /// ArgumentException. The range lists, max values and mapStartIndex are not set here and
        /// must be filled before any lookup, or the loops hit a null list.
        /// </summary>
        public StageModel(int actNumber, int stageNumber, int nextStageNumber, string name, string description, int difficulty, int enemyCount, string theme, int mapWidth, int mapHeight, string stageType, string boss)
        {
            this.actNumber = actNumber;
            this.stageNumber = stageNumber;
            this.nextStageNumber = nextStageNumber;
            this.name = name;
            this.description = description;
            this.difficulty = difficulty;
            this.enemyCount = enemyCount;

            this.theme = (StageTheme)Enum.Parse(typeof(StageTheme), theme);
            this.mapWidth = mapWidth;
            this.mapHeight = mapHeight;
            this.stageType = (StageType)Enum.Parse(typeof(StageType), stageType);
            this.boss = boss;
        }

        public string GetEnemyIdUsingRangeValue(int value)
        {
            // Returns the first entry whose half-open range [startValue, endValue) contains value:
            // with [0,30) and [30,100), the value 30 picks the second. No match, such as a gap or
            // an out-of-range value, yields an empty string.
            string enemyId = string.Empty;

            for (int i = 0; i < enemyRangeList.Count; i++)
            {
                if (value >= enemyRangeList[i].startValue)
                {
                    if (value < enemyRangeList[i].endValue)
                    {
                        enemyId = enemyRangeList[i].enemyId;
                        break;
                    }
                }
            }

            return enemyId;
        }

        public string GetItemIdUsingRangeValue(int value)
        {
            // Same range rule as the enemy lookup, applied to itemRangeList.
            string itemId = string.Empty;

            for (int i = 0; i < itemRangeList.Count; i++)
            {
                if (value >= itemRangeList[i].startValue)
                {
                    if (value < itemRangeList[i].endValue)
                    {
                        itemId = itemRangeList[i].itemId;
                        break;
                    }
                }
            }

            return itemId;
        }

        public string GetRockIdUsingRangeValue(int value)
        {
            // Same range rule applied to rockRangeList; the id is read from each entry's itemId.
            string itemId = string.Empty;

            for (int i = 0; i < rockRangeList.Count; i++)
            {
                if (value >= rockRangeList[i].startValue)
                {
                    if (value < rockRangeList[i].endValue)
                    {
                        itemId = rockRangeList[i].itemId;
                        break;
                    }
                }
            }

            return itemId;
        }
    }
}
