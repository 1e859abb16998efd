using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// The title scene's manager: the start stage chosen for the difficulty, and the UI.
    /// </summary>
    public class MainManager : MonoBehaviour
    {
        public MainUIManager mum;
        public StagePanel stagePanel;
        public int startStageNumber = 1;

        /// <summary>
        /// The tap on the title: the run starts at the stage chosen for the difficulty set now.
        /// </summary>
        public void StartGame()
        {
            int difficulty = (int)GameManager.Instance.GetGameDifficulty();
            startStageNumber = PlayerPrefs.GetInt(stagePanel.startStagePref + difficulty.ToString(), 1);
            GameManager.Instance.StartGame(startStageNumber);
        }
    }
}
