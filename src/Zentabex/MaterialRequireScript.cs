/*
 * UI row for one required material. Init sets its sprite and translated name, then its quantity
 * text. A negative hasQuantity shows only the required count. Otherwise it shows "have/required",
 * with the owned count coloured one way when it covers the requirement and another way when not.
 * For example, 3 of 5 shows "3/5" in the second colour.
 */
using UnityEngine;
using UnityEngine.UI;
using Zentabex;

namespace Zentabex{
    public class MaterialRequireScript : MonoBehaviour {
        public Image materialImage;
        public Text materialName;
        public Text quantity;

        public void Init(ItemModel itemData, int hasQuantity, int requiredQuantity) {
            materialImage.sprite = SpriteManager.Instance.GetSprite(itemData.itemImage);
            materialName.text = LanguageManager.Instance.GetTranslate(itemData.itemId);

            if (hasQuantity < 0) {
                quantity.text = requiredQuantity.ToString();
            }
            else if (hasQuantity >= requiredQuantity) {
                quantity.text = "<color=#92CE3E>" + hasQuantity + "</color>/" + requiredQuantity;
            }
            else {
                quantity.text = "<color=#CE3E3E>" + hasQuantity + "</color>/" + requiredQuantity;
            }
        }
    }
}
