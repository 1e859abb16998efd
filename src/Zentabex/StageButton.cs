/*
 * One button in the stage grid. Init shows the stage number, a crown on boss stages, and a lock
 * and disabled state when the stage is not completed. It adds a border on the stage saved as the
 * start stage for this difficulty and routes clicks back to the StagePanel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class StageButton : MonoBehaviour
    {
        public int stageNumber;
        public Button button;
        public Text stageNumberText;
        public Image crownImage;
        public Image lockImage;
        public Image borderImage;

        public void Init(StagePanel stagePanel, Zentabex.GameDifficulty gameDifficulty, int stageNumber, bool isBossStage, bool isStageComplete, Color buttonColor)
        {
            this.stageNumber = stageNumber;
            stageNumberText.text = stageNumber.ToString();

            // 왕관
            if (isBossStage) crownImage.enabled = true;

            // 자물쇠
            if (!isStageComplete)
            {
                // Init only turns these images on, so it relies on a fresh prefab instance, which
                // MakeStageList provides.
                lockImage.enabled = true;
                button.interactable = false;
            }

            button.image.color = buttonColor;

            // 상태 체크 후 보더 소팅
            if (PlayerPrefs.GetInt(stagePanel.startStagePref + ((int)gameDifficulty).ToString(), 1) == stageNumber)
            {
                // The key is startStagePref plus the difficulty's int value, matching what
                // SelectStageButton writes. With nothing stored, stage 1 gets the border.
                borderImage.enabled = true;
            }

            // The lambda captures this button so the panel learns which stage was picked.
            button.onClick.AddListener(() => {
                stagePanel.SelectStageButton(this);
            });
        }
    }
}
