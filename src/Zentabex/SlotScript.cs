/*
 * Drives one inventory slot's UI. The button forwards clicks to SelectSlotUI with the slot's type
 * and index. The setter methods show or hide the item sprite, a mask, a durability slider, a level
 * panel and a quantity label. Durability and level are read from pm.prm.equipmentSlots at
 * slotIndex, so those calls expect the slot to index that list. The PlayManager is found by tag on
 * first use and cached.
 */
using Zentabex;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class SlotScript : MonoBehaviour
    {
        private PlayManager _pm;
        public Button _button;
        public int slotIndex;

        public Image slotImage;
        public Image itemImage;
        public Color normalColor;
        public Color activeColor;
        public Color normalTextColor;
        public Color activeTextColor;

        public Slider durabilitySlider;
        // Quentity of Item
        public Text quantityText;

        public Transform levelPanel;
        public Text levelText;

        public Image maskImage;
        public SlotType slotType;
        
        public Animator animator;

        /// <summary>
        /// The tag lookup runs only while _pm is null; later reads return the cached component.
        /// </summary>
        public PlayManager pm
        {
            get
            {
                if (_pm == null)
                {
                    _pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
                }
                return _pm;
            }
        }

        private void Awake()
        {
            // All three slot types make the same call with false; a slotType outside these three
            // ignores the click.
            _button.onClick.AddListener(delegate ()
            {
                if (slotType == SlotType.EquipmentSlot)
                {
                    pm.prm.SelectSlotUI(slotType, slotIndex, false);
                }
                else if (slotType == SlotType.MaterialSlot)
                {
                    pm.prm.SelectSlotUI(slotType, slotIndex, false);
                }
                else if (slotType == SlotType.InstantSlot)
                {
                    pm.prm.SelectSlotUI(slotType, slotIndex, false);
                }
            });
        }

        public void SetButtonEnable(bool value)
        {
            _button.interactable = value;
        }

        /// <summary>
        /// A non-empty id looks up the item and shows its sprite with the mask hidden; null or
        /// empty hides the item and shows the mask. The update trigger fires in both cases.
        /// </summary>
        public void SetItemImage(string itemId)
        {
            if (itemId != null && !itemId.Equals(string.Empty))
            {
                ItemModel itemModel = RepositoryManager.Instance.itemDictionary[itemId];
                itemImage.sprite = SpriteManager.Instance.GetSprite(itemModel.itemImage);
                itemImage.enabled = true;
                maskImage.enabled = false;
            }
            else
            {
                itemImage.enabled = false;
                maskImage.enabled = true;
            }

            animator.SetTrigger("update");
        }

        /// <summary>
        /// Durability
        /// Quantity
        /// </summary>
        public void SetSlotComponent(ItemType itemType, int durability, int quantity)
        {
            // Each branch turns on only its own parts. Equipment shows the slider, filled as
            // durability out of the item's durability stat, plus the level panel, but leaves
            // quantityText as it was. Stackable types show quantity only. ItemType.none hides all
            // three.
            if (itemType == ItemType.weapon || itemType == ItemType.tool || itemType == ItemType.armor || itemType == ItemType.shield || itemType == ItemType.helmet)
            {
                // activate durabilitySlider set value =
                durabilitySlider.gameObject.SetActive(true);
                durabilitySlider.maxValue = pm.prm.equipmentSlots[slotIndex].itemData.stats.durability;
                durabilitySlider.value = durability;

                // activate levelPanel

                levelPanel.gameObject.SetActive(true);
                levelText.text = RepositoryManager.Instance.GetPlayerItemLevel(pm.prm.equipmentSlots[slotIndex].itemData.itemId).ToString();
            }
            else if (itemType == ItemType.potion || itemType == ItemType.scroll || itemType == ItemType.material)
            {
                
                quantityText.enabled = true;
                quantityText.text = quantity.ToString();
            }
            else if (itemType == ItemType.none)
            {               
                durabilitySlider.gameObject.SetActive(false);
                quantityText.enabled = false;
                levelPanel.gameObject.SetActive(false);
            }          
        }

        /// <summary>
        /// Both the maximum and the current value come from the equipment slot list, so this only
        /// fits slots that index that list.
        /// </summary>
        public void UpdateDurabilitySlider()
        {
            durabilitySlider.maxValue = pm.prm.equipmentSlots[slotIndex].itemData.stats.durability;
            durabilitySlider.value = pm.prm.equipmentSlots[slotIndex].durability;
        }

        public void UpdateQuantityText(Slot slot)
        {
            quantityText.text = slot.quantity.ToString();
        }

        /// <summary>
        /// Resets the slot to empty: it does what the none case of SetSlotComponent and the empty
        /// case of SetItemImage do together, but without firing the animator trigger.
        /// </summary>
        public void DisableItemComponets()
        {
            itemImage.sprite = null;
            itemImage.enabled = false;
            maskImage.enabled = true;
            quantityText.enabled = false;
            durabilitySlider.gameObject.SetActive(false);
            levelPanel.gameObject.SetActive(false);
        }
    }
}
