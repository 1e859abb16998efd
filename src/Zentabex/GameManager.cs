using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zentabex
{
    /// <summary>
    /// Persistent singleton that starts the game (databases, content, managers), keeps the chosen
    /// difficulty and tutorial status, and carries the run from stage to stage: the seed and its
    /// random sequence, the stage numbers and whether the player has used the revive.
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        private static GameManager _instance;

        public string seed;
        public System.Random prng;
        public int currentStageNumber;
        public int nextBattleStageNumber;
        public bool isPlayerRevived;
        /// <summary>What a run carries into its next stage, or what a continued run restores.</summary>
        public SaveData carriedData;

        private string difficultyPrefKey = "difficulty";
        private string tutorialPrefKey = "tutorial";

        public static GameManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<GameManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Copies and patches the databases, then loads what every scene reads.
        /// </summary>
        public IEnumerator Init()
        {
            Debug.Log("GameManager.Init()");
            yield return StartCoroutine(PatchManager.Instance.InitCo());
            LanguageManager.Instance.Init();
            RepositoryManager.Instance.Init();
            QuestManager.Instance.Init();
            CraftManager.Instance.Init();
            SaveManager.Instance.Init();
            GPGSManager.Instance.Init();
        }

        public void LoadMainScene()
        {
            SceneManager.LoadScene("Main");
        }

        public GameDifficulty GetGameDifficulty()
        {
            return (GameDifficulty)PlayerPrefs.GetInt(difficultyPrefKey, (int)GameDifficulty.normal);
        }

        public void SetGameDifficulty(GameDifficulty gameDifficulty)
        {
            PlayerPrefs.SetInt(difficultyPrefKey, (int)gameDifficulty);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 1 once the tutorial was played through or skipped; 0 before.
        /// </summary>
        public int GetTutorialStatus()
        {
            return PlayerPrefs.GetInt(tutorialPrefKey, 0);
        }

        public void SetTutorialStatus(int status)
        {
            PlayerPrefs.SetInt(tutorialPrefKey, status);
            PlayerPrefs.Save();
        }

        void SetSeed(string _seed)
        {
            seed = _seed;
            prng = new System.Random(RepositoryManager.SeedToInt(seed));
        }

        /// <summary>
        /// From the title: a saved run is continued; otherwise a new run begins, with the tutorial
        /// first while it was never done.
        /// </summary>
        public void StartGame(int stageNumber)
        {
            SaveData saveData = SaveManager.Instance.Load();
            if (saveData != null)
            {
                SetSeed(saveData.seed);
                SetGameDifficulty(saveData.gameDifficulty);
                currentStageNumber = saveData.stageNumber;
                isPlayerRevived = saveData.isRevived;
                ScoreManager.Instance.scoreData = saveData.scoreData;
                QuestManager.Instance.questId = saveData.questId;
                QuestManager.Instance.questValue = saveData.questValue;
                carriedData = saveData;
            }
            else
            {
                SetSeed(Random.Range(0, int.MaxValue).ToString());
                ScoreManager.Instance.ResetScore();
                QuestManager.Instance.AssignNewQuest();
                isPlayerRevived = false;
                carriedData = null;
                currentStageNumber = stageNumber;
                if (GetTutorialStatus() == 0)
                {
                    currentStageNumber = RepositoryManager.Instance.stageList.Find(stage => stage.stageType == StageType.tutorial).stageNumber;
                }
            }
            SceneManager.LoadScene("Play");
        }

        /// <summary>
        /// Goes on to the next stage with what the run carries.
        /// </summary>
        public void LoadNextStage(int stageNumber, SaveData carried)
        {
            carriedData = carried;
            currentStageNumber = stageNumber;
            SceneManager.LoadScene("Play");
        }
    }
}
