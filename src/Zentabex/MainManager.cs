using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// The title scene's manager: the start stage chosen for the current difficulty, and the UI.
    /// </summary>
    public class MainManager : MonoBehaviour
    {
        public MainUIManager mum;
        public StagePanel stagePanel;
        public int startStageNumber = 1;

        void Start()
        {
            int difficulty = (int)GameManager.Instance.GetGameDifficulty();
            startStageNumber = PlayerPrefs.GetInt(stagePanel.startStagePref + difficulty.ToString(), 1);
        }

        /// <summary>
        /// The tap on the title: the run starts at the chosen stage.
        /// </summary>
        public void StartGame()
        {
            GameManager.Instance.StartGame(startStageNumber);
        }
    }
}
