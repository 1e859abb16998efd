/*
 * Plain data holders filled by RepositoryManager from the content tables, plus a record of one
 * saved map object; all but Translate are marked Serializable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    [Serializable]
    public class StageItemSet
    {
        public string itemId;
        /// <summary>
        /// A relative weight, not a chance: RepositoryManager.MakeRangeList turns weights 5 and 3
        /// into slices of 5 and 3 out of a total of 8.
        /// </summary>
        public int frequency;

        public StageItemSet(string itemId, int frequency)
        {
            this.itemId = itemId;
            this.frequency = frequency;
        }
    }

    // A drawn value between startValue and endValue gives the item, as EnemyRange does for enemies.
    [Serializable]
    public struct ItemRange
    {
        public string itemId;
        public int startValue;
        /// <summary>
        /// With ranges built from weights 5 and 3, the second item has startValue 5 and endValue 8.
        /// </summary>
        public int endValue;

        public ItemRange(string _itemId, int _startValue, int _endValue)
        {
            itemId = _itemId;
            startValue = _startValue;
            endValue = _endValue;
        }
    }

    [Serializable]
    public class CharacterModel
    {
        public string characterId;
        public string characterName;
        public string characterDesc;
        public int hp;
        public int attack;
        public string startWeaponId;
        public string startToolId;

        public CharacterModel(string characterId, string characterName, string characterDesc, int hp, int attack, string startWeaponId, string startToolId)
        {
            this.characterId = characterId;
            this.characterName = characterName;
            this.characterDesc = characterDesc;
            this.hp = hp;
            this.attack = attack;
            this.startWeaponId = startWeaponId;
            this.startToolId = startToolId;
        }
    }

    [Serializable]
    public class BlockInfo
    {
        public string tileId;
        public string blockName;

        public BlockInfo(string tileId, string blockName)
        {
            this.tileId = tileId;
            this.blockName = blockName;
        }
    }

    [Serializable]
    public class ThemeInfo
    {
        public string themeName;
        /// <summary>
        /// Read from text with the invariant culture, so the decimal sign does not depend on the
        /// device locale.
        /// </summary>
        public float lacunarity;
        /// <summary>
        /// Looked up in the color table under the theme's own name; white when no such row exists.
        /// </summary>
        public Color themeColor;
        /// <summary>
        /// Each entry maps a Tiled tile id, kept as text and parsed as an int when prefabs load, to
        /// a prefab name under Blocks.
        /// </summary>
        public List<BlockInfo> block;

        public ThemeInfo(string themeName, float lacunarity, Color themeColor, List<BlockInfo> block)
        {
            this.themeName = themeName;
            this.lacunarity = lacunarity;
            this.themeColor = themeColor;
            this.block = block;
        }
    }

    public class Translate
    {
        public string key;
        public Dictionary<string, string> translation;

        public Translate(string key, Dictionary<string, string> translation)
        {
            this.key = key;
            this.translation = translation;
        }
    }

    [Serializable]
    public class SaveObjectData
    {
        public MapNode mapNode;
        public MapObjectType objectType;
        public string objectId;
        public Direction direction;
        public string stringValue1;
        public string stringValue2;
        public float floatValue1;
        public int integerValue1;
        public int integerValue2;
        public bool boolValue;
    }
}
