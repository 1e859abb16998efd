/*
 * Developer tooling: Start reads the player item level stored for "dagger_wooden" through
 * RepositoryManager, sets it to 2, reads it back and logs both values, then logs the attack stat
 * of that item at level 5. The private Put...ToDB methods each walk a list of models and write
 * rows into tables of doonadb.db through PatchManager.ExecuteDataSet. Each method builds its SQL
 * text with string.Format and passes every string value through Escape. Numeric fields go in
 * unquoted.
 */
using System.Collections.Generic;
using UnityEngine;
using Zentabex;

public class Developer : MonoBehaviour {

    void Start() {
        int itemLevel = RepositoryManager.Instance.GetPlayerItemLevel("dagger_wooden");
        Debug.Log(itemLevel);
        RepositoryManager.Instance.SetPlayerItemLevel("dagger_wooden", 2);
        itemLevel = RepositoryManager.Instance.GetPlayerItemLevel("dagger_wooden");
        Debug.Log(itemLevel);

        ItemStats stat = RepositoryManager.Instance.GetItemStats("dagger_wooden", 5);
        Debug.Log(stat.attack);
    }

    /// <summary>
    /// Makes a value fit inside a single-quoted SQL literal. A null value becomes an empty string,
    /// and each single quote is doubled, so "it's" becomes "it''s". Numbers passed here are only
    /// converted with ToString.
    /// </summary>
    private static string Escape(object value) {
        return value == null ? string.Empty : value.ToString().Replace("'", "''");
    }

    /// <summary>
    /// Writes one craft row per material of each item, keyed by the item's itemId. An item with two
    /// materials gives two inserts. An item whose material list is null or empty adds no rows and
    /// only logs its name and the separator.
    /// </summary>
    private void PutCraftDataToDB(List<ItemModel> itemList) {
        for (int i = 0; i < itemList.Count; i++) {
            Debug.Log(itemList[i].itemName);
            string itemId = itemList[i].itemId;
            List<MaterialSet> materialSet = itemList[i].material;
            if (materialSet != null && materialSet.Count > 0) {
                for (int j = 0; j < materialSet.Count; j++) {
                    Debug.Log(materialSet[j].materialId + ":" + materialSet[j].quantity);
                    PatchManager.ExecuteDataSet("doonadb.db", string.Format("insert into craft (itemId, materialId, quantity) values ('{0}','{1}',{2})", Escape(itemId), Escape(materialSet[j].materialId), materialSet[j].quantity));
                }
            }
            Debug.Log("==============");
        }
    }

    /// <summary>
    /// Writes one reward row per drop entry of each enemy, storing the enemy's enemyId in the
    /// targetId column. Enemies with a null or empty item list only log their name and the
    /// separator.
    /// </summary>
    private void PutRewardDataToDB(List<EnemyModel> enemyList) {
        for (int i = 0; i < enemyList.Count; i++) {
            Debug.Log(enemyList[i].enemyName);
            List<StageItemSet> itemSet = enemyList[i].item;
            if (itemSet != null && itemSet.Count > 0) {
                for (int j = 0; j < itemSet.Count; j++) {
                    Debug.Log(itemSet[j].itemId + ":" + itemSet[j].frequency);
                    PatchManager.ExecuteDataSet("doonadb.db", string.Format("insert into reward (targetId, itemId, frequency) values ('{0}','{1}',{2})", Escape(enemyList[i].enemyId), Escape(itemSet[j].itemId), itemSet[j].frequency));
                }
            }
            Debug.Log("==============");
        }
    }

    /// <summary>
    /// Only logs each stage number. No rows are written for stages.
    /// </summary>
    private void PutStageDataToDB(List<StageModel> stageList) {
        for (int i = 0; i < stageList.Count; i++) {
            Debug.Log(stageList[i].stageNumber);
        }
    }

    /// <summary>
    /// Writes exactly one character row per entry, since characters have no nested list. The hp and
    /// attack values are inserted as bare numbers, and the five text fields are escaped and quoted.
    /// </summary>
    private void PutCharacterDataToDB(List<CharacterModel> characterList) {
        for (int i = 0; i < characterList.Count; i++) {
            Debug.Log(characterList[i].characterName);
            PatchManager.ExecuteDataSet("doonadb.db", string.Format("insert into character (characterId, characterName, characterDesc, hp, attack, startWeaponId, startToolId) values ('{0}','{1}','{2}',{3},{4},'{5}','{6}')", Escape(characterList[i].characterId), Escape(characterList[i].characterName), Escape(characterList[i].characterDesc), characterList[i].hp, characterList[i].attack, Escape(characterList[i].startWeaponId), Escape(characterList[i].startToolId)));

            Debug.Log("==============");
        }
    }

    /// <summary>
    /// Writes one theme_block row per block, keyed by the theme's name rather than an id. Themes
    /// with a null or empty block list write nothing.
    /// </summary>
    private void PutThemeDataToDB(List<ThemeInfo> themeList) {
        for (int i = 0; i < themeList.Count; i++) {
            Debug.Log(themeList[i].themeName);
            string themeName = themeList[i].themeName;
            List<BlockInfo> blockList = themeList[i].block;
            if (blockList != null && blockList.Count > 0) {
                for (int j = 0; j < blockList.Count; j++) {
                    Debug.Log(blockList[j].tileId + ":" + blockList[j].blockName);
                    PatchManager.ExecuteDataSet("doonadb.db", string.Format("insert into theme_block (themeName, tileId, blockName) values ('{0}','{1}','{2}')", Escape(themeName), Escape(blockList[j].tileId), Escape(blockList[j].blockName)));
                }
            }
            Debug.Log("==============");
        }
    }

    /// <summary>
    /// Each translation dictionary must hold the keys "english", "korean" and "japanese", taken
    /// from the LanguageType names. If one is missing, the indexer throws KeyNotFoundException and
    /// the loop stops. Rows already inserted for earlier entries stay in the table.
    /// </summary>
    private void PutTranslateDataToDB(List<Translate> translatelist) {
        for (int i=0; i<translatelist.Count; i++) {
            string key = translatelist[i].key;
            Dictionary<string, string> translation = translatelist[i].translation;
            string english = translation[LanguageType.english.ToString()];
            string korean = translation[LanguageType.korean.ToString()];
            string japanese = translation[LanguageType.japanese.ToString()];
            Debug.Log(key);
            Debug.Log(english);
            Debug.Log(korean);
            Debug.Log(japanese);
            Debug.Log("==============");

            // The column names match the ones LanguageManager.Init reads back from the translate
            // table.
            PatchManager.ExecuteDataSet("doonadb.db", string.Format("insert into translate (key, english, korean, japanese) values ('{0}','{1}','{2}', '{3}')", Escape(key), Escape(english), Escape(korean), Escape(japanese)));
        }
    }
}
