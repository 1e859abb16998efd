/*
 * Button that applies its difficulty through the game manager when clicked, and shows or hides its
 * border when SetGameDifficultyButtonBorder is called to mark the current choice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class GameDifficultyButton : MonoBehaviour
    {
        public Image borderImage;
        public Button button;
        public GameDifficulty gameDifficulty;

        void Awake()
        {
            button.onClick.AddListener(() =>{
                GameManager.Instance.SetGameDifficulty(gameDifficulty);
            });
        }

        public void SetGameDifficultyButtonBorder(bool value)
        {
            if (value == true)
            {
                borderImage.enabled = true;
            }
            else
            {
                borderImage.enabled = false;
            }
        }
    }
}
