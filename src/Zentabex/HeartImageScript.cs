/*
 * Shows one heart of a health display. SetImageActive compares a status value to the HeartStatus
 * constants and either enables the image with the full or half sprite, or hides it for blank.
 */
using Zentabex;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class HeartImageScript : MonoBehaviour
    {
        public Sprite fullHeart;
        public Sprite halfHeart;
        public Image heartImage;

        public Animator animator;

        /// <summary>
        /// A value that matches none of the three constants leaves the image as it was.
        /// </summary>
        public void SetImageActive(int value)
        {
            if (value == HeartStatus.Full)
            {
                heartImage.enabled = true;
                heartImage.sprite = fullHeart;
            }
            else if (value == HeartStatus.Half)
            {
                heartImage.enabled = true;
                heartImage.sprite = halfHeart;
            }
            else if (value == HeartStatus.Blank)
            {
                heartImage.enabled = false;
            }

        }

    }
}
