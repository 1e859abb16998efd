/*
 * Serializable data for a world thing: id, type, reward ratio and item sets. It also holds an item
 * range list and its upper bound, which the constructor does not set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Zentabex
{
    [Serializable]
    public class ThingModel
    {
        public string thingId;
        public ThingType thingType;
        public int rewardRatio;
        public List<StageItemSet> item;

        // Tap with FrequencyRange to randomly draw
        public List<ItemRange> itemRangeList;
        public int maxItemRangeValue;

        public ThingModel(string thingId, ThingType thingType, int rewardRatio, List<StageItemSet> item)
        {
            this.thingId = thingId;
            this.thingType = thingType;
            this.rewardRatio = rewardRatio;
            this.item = item;
        }
    }
}
