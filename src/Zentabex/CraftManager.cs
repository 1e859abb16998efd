/*
 * Persistent singleton that picks a random craftable item id of a given type and difficulty from
 * RepositoryManager's lookup table.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex
{
    public class CraftManager : MonoBehaviour
    {
        static CraftManager _instance = null;
        public static CraftManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // On first access, this finds an instance in the scene and marks it to survive
                    // scene loads.
                    _instance = FindObjectOfType(typeof(CraftManager)) as CraftManager;
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        void Awake()
        {
            // The first instance to wake keeps itself across scene loads. Any later duplicate
            // destroys its own GameObject, so only one remains.
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        public void Init()
        {
            Debug.Log("Craft Manager Init");
        }

        // get item id between min max difficulty
        public string GetCraftItemId(ItemType itemType, int difficulty)
        {
            // Difficulty is clamped to 1..10, so 0 reads tier 1 and 15 reads tier 10. Each id in
            // that tier's list has an equal chance.
            difficulty = Mathf.Clamp(difficulty, 1, 10);

            List<string> itemIdList = RepositoryManager.Instance.itemValueDictionary[itemType][difficulty];

            int index = Random.Range(0, itemIdList.Count);

            return itemIdList[index];
        }
    }
}
