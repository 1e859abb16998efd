/*
 * Drives the craft panel from three entry points. OpenCraftPanel builds one button per recipe, and
 * each button calls SelectItem to fill the material rows and set the craft button. Craft spends
 * the materials and reselects the item to refresh the counts. Material checks and inventory
 * changes go through PlayManager's prm, panel flags and blinking through its pum. A recipe is any
 * repository item with at least one material.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    /// <summary>
    /// The craft panel: lists the items that have a recipe, shows the chosen item's materials
    /// (held and required) and crafts it when the material slots hold enough.
    /// </summary>
    public class CraftPanelScript : MonoBehaviour
    {
        private PlayManager _pm;
        private PlayManager pm
        {
            get
            {
                // Found by tag on first use and cached; a scene without an object tagged
                // PlayManager throws here.
                if (_pm == null)
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                return _pm;
            }
        }

        public Animator animator;
        public Transform itemListContainer;
        public Button itemButtonPrefab;
        public Transform materialContainer;
        public MaterialRequireScript materialRequirePrefab;
        public Text selectedItemName;
        public Button craftButton;
        public Button closeButton;
        public ItemModel selectedItem;

        void Awake()
        {
            craftButton.onClick.AddListener(() => {
                Craft();
            });
            closeButton.onClick.AddListener(() => {
                CloseCraftPanel();
            });
        }

        /// <summary>
        /// The craft button starts to blink the first time a recipe can be made.
        /// </summary>
        void Update()
        {
            // Scans every recipe each frame until pum's event flag is set, and only while a player
            // exists.
            if (!pm.pum.isCraftEventOccur && pm.prm.player != null && GetRecipes().Exists(item => pm.prm.HasEnoughMaterial(item.material)))
            {
                pm.pum.SetCraftButtonBlink();
            }
        }

        List<ItemModel> GetRecipes()
        {
            List<ItemModel> recipes = new List<ItemModel>();
            foreach (ItemModel item in RepositoryManager.Instance.itemDictionary.Values)
            {
                if (item.material != null && item.material.Count > 0)
                {
                    recipes.Add(item);
                }
            }
            return recipes;
        }

        public void OpenCraftPanel()
        {
            pm.pum.isCraftPanelOpend = true;
            animator.SetTrigger("open");
            // Old buttons are removed first, so reopening does not add duplicates.
            pm.pum.DestroyChildGameObject(itemListContainer);
            foreach (ItemModel item in GetRecipes())
            {
                ItemModel recipe = item;
                Button itemButton = Instantiate(itemButtonPrefab, itemListContainer);
                itemButton.gameObject.name = "craft_" + recipe.itemId;
                itemButton.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTranslate(recipe.itemId);
                itemButton.onClick.AddListener(() => {
                    SelectItem(recipe);
                });
            }
            // Opens with nothing chosen: blank name, no material rows and a disabled craft button.
            SelectItem(null);
        }

        public void CloseCraftPanel()
        {
            pm.pum.isCraftPanelOpend = false;
            animator.SetTrigger("close");
        }

        public void SelectItem(ItemModel item)
        {
            selectedItem = item;
            pm.pum.DestroyChildGameObject(materialContainer);
            selectedItemName.text = item == null ? string.Empty : LanguageManager.Instance.GetTranslate(item.itemId);
            craftButton.interactable = item != null && pm.prm.HasEnoughMaterial(item.material);
            if (item == null)
            {
                return;
            }
            foreach (MaterialSet materialSet in item.material)
            {
                MaterialRequireScript require = Instantiate(materialRequirePrefab, materialContainer);
                // Each row shows the held and the required count; a material id missing from the
                // item table throws here.
                require.Init(RepositoryManager.Instance.itemDictionary[materialSet.materialId], pm.prm.GetMaterialQuantity(materialSet.materialId), materialSet.quantity);
            }
        }

        /// <summary>
        /// Uses the materials and gives the item; the craft score rises by the item's price.
        /// </summary>
        public void Craft()
        {
            // Checked again here, since the button's state was set when the item was selected.
            if (selectedItem == null || !pm.prm.HasEnoughMaterial(selectedItem.material))
            {
                return;
            }
            pm.prm.UseMaterial(selectedItem.material);
            // Stats are read at the player's stored level for this item; items without stats are
            // given with durability 0.
            selectedItem.stats = RepositoryManager.Instance.GetItemStats(selectedItem.itemId);
            pm.prm.GiveItemToPlayer(selectedItem, selectedItem.stats != null ? selectedItem.stats.durability : 0, 1);
            pm.AddScore(selectedItem.price, ScoreType.craft);
            SoundManager.Instance.Play("craft");
            // Reselecting refreshes the held counts and turns the button off when another craft is
            // no longer affordable.
            SelectItem(selectedItem);
        }
    }
}
