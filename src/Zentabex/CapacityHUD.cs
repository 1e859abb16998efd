using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    /// <summary>
    /// Shots left for the bow, crossbow and shotgun, shown over the player; the reload plays on
    /// its animator.
    /// </summary>
    public class CapacityHUD : MonoBehaviour
    {
        public Animator animator;
        public Text capacityText;
        public Transform container;
        public int capacity;

        public void Init(int _capacity)
        {
            capacity = _capacity;
            UpdateCapacityHUD(_capacity);
        }

        public void SetCapacityHUDActive(bool value)
        {
            container.gameObject.SetActive(value);
        }

        public void UpdateCapacityHUD(int remain)
        {
            capacityText.text = remain + "/" + capacity;
        }
    }
}
