/*
 * Heart-based health bar. Init rounds the starting health up to an even number and creates one
 * heart per two points. UpdateHealthUI then paints each heart full, half or blank from the current
 * health. Hearts stay in creation order in the hearts list, which UpdateHealthUI walks from index
 * 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class HealthHUD : MonoBehaviour
    {
        public Transform target;
        public Vector3 worldOffset;
        public Vector3 screenOffset;
        public Text testText;
        public Transform crown;

        public RectTransform heartContainer;

        public HeartImageScript heartPrefab;
        public List<HeartImageScript> hearts = new List<HeartImageScript>();

        public void Init(Transform _target, int startingHealth, bool isBoss)
        {
            // An odd start such as 7 is logged and raised to 8, giving 4 hearts, so that every
            // heart stands for exactly two points.
            if (startingHealth % 2 == 1)
            {
                Debug.Log("starting health shoud be even number");
                startingHealth++;
            }

            target = _target;
            AddHeartToContainer(startingHealth / 2);

            if(isBoss)
            {
                // The crown is only switched on here. A non-boss keeps whatever active state the
                // prefab gives it.
                crown.gameObject.SetActive(true);
            }
        }

        private void FixedUpdate()
        {
        }

        // Only add even number, increase heart by 2
        public void AddHeartToContainer(int count)
        {
            // Numbering continues from the current count. Adding 2 hearts to a 3-heart bar names
            // the new ones Slot_heart_3 and Slot_heart_4.
            int heartContainerStartNum = hearts.Count;
            for (int i = 0; i < count; i++)
            {
                var _newestHeart = Instantiate(heartPrefab, Vector3.zero, Quaternion.identity);

                _newestHeart.transform.SetParent(heartContainer);
                // Local position and scale are reset after parenting, so each heart starts at unit
                // size under the container's layout.
                _newestHeart.transform.localPosition = Vector2.zero;
                _newestHeart.transform.localScale = Vector2.one;
                _newestHeart.gameObject.name = "Slot_heart_" + (heartContainerStartNum + i);
                hearts.Add(_newestHeart);
            }
        }

        // Draw the heart by hitpoint
        public void UpdateHealthUI(int health, int startingHealth)
        {
            // Health 5 gives full hearts at indexes 0 and 1, a half heart at index 2, and blanks
            // after that. The number of hearts painted comes from hearts.Count.
            int wholeHeart = health / 2;
            int halfHeart = health % 2 == 1 ? 1 : 0;
            bool isHalfDrawed = false;

            for (int i = 0; i < hearts.Count; i++)
            {
                if (i < wholeHeart)
                {
                    // Draw the whole heart
                    hearts[i].SetImageActive(HeartStatus.Full);
                }
                else
                {
                    if (halfHeart == 1 && !isHalfDrawed)
                    {
                        // Draw half heart
                        hearts[i].SetImageActive(HeartStatus.Half);
                        // This flag makes sure that only the first heart after the full ones gets
                        // the half image.
                        isHalfDrawed = true;
                    }
                    else
                    {
                        // it can not be drawed, so it will be empty
                        // Draw blank heart
                        hearts[i].SetImageActive(HeartStatus.Blank);
                    }
                }
            }
        }

        public void DestroyHealthHUD()
        {
            Destroy(this.gameObject);
        }
    }
}
