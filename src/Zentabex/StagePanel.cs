/*
 * Stage selection panel for the main menu. Start runs Init, which finds the MainManager by tag,
 * selects the current difficulty, wires the three difficulty buttons and the close button, and
 * unlocks nightmare and hell from stage 1's history. Choosing a difficulty only sets
 * tempDifficulty and asks the main UI to refresh the stage buttons, which MakeStageList rebuilds
 * from RepositoryManager's stage list. Picking a stage commits tempDifficulty to GameManager,
 * stores the stage in PlayerPrefs under a per-difficulty key, hands it to MainManager and closes
 * the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class StagePanel : MonoBehaviour
    {
        /// <summary>
        /// Set in Init. OpenStagePanel, CloseStagePanel, SelectStageButton and
        /// ProcessGameDifficultyButton all dereference it, so they need Start to have run first.
        /// </summary>
        private MainManager mam;

        /// <summary>
        /// Prefix of the per-difficulty PlayerPrefs key; for example, "startstage" plus 1 gives
        /// "startstage1". StageButton reads the same key.
        /// </summary>
        public string startStagePref = "startstage";
        public Transform stageButtonWrapper;
        public StageButton stageButtonPrefab;
        public Button closeStagePanelButton;
        public Animator animator;

        public Button normalButton;
        public Button nightmareButton;
        public Button hellButton;

        /// <summary>
        /// Difficulty chosen in the panel but not yet committed; only SelectStageButton writes it
        /// to GameManager.
        /// </summary>
        public GameDifficulty tempDifficulty;
        public Text difficultyMessage;

        public Image nightmareLockImage;
        public Image hellLockImage;

        private void Awake()
        {

        }

        public void Start()
        {
            Init();
        }

        private void Init()
        {
            // Requires an object tagged MainManager with that component; otherwise GetComponent is
            // called on null and throws.
            mam = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();

            // set default difficulty
            int currentDifficulty = (int)GameManager.Instance.GetGameDifficulty();
            // Runs before the click listeners are added, so the current difficulty's button and
            // message are highlighted from the start.
            if (currentDifficulty == (int)GameDifficulty.normal) ProcessGameDifficultyButton(GameDifficulty.normal);
            else if (currentDifficulty == (int)GameDifficulty.nightmare) ProcessGameDifficultyButton(GameDifficulty.nightmare);
            else if (currentDifficulty == (int)GameDifficulty.hell) ProcessGameDifficultyButton(GameDifficulty.hell);

            normalButton.onClick.AddListener(() => {
                ProcessGameDifficultyButton(GameDifficulty.normal);
            });
            nightmareButton.onClick.AddListener(() => {
                ProcessGameDifficultyButton(GameDifficulty.nightmare);
            });
            hellButton.onClick.AddListener(() => {
                ProcessGameDifficultyButton(GameDifficulty.hell);
            });

            // Stage 1's history is compared against thresholds: above 1 unlocks nightmare, and
            // above 2 unlocks hell. For example, a history of 2 unlocks nightmare only.
            if (RepositoryManager.Instance.GetStageHistory(1) > 1)
            {
                nightmareButton.interactable = true;
                nightmareLockImage.enabled = false;
            }
            else nightmareButton.interactable = false;

            if (RepositoryManager.Instance.GetStageHistory(1) > 2)
            {
                hellButton.interactable = true;
                hellLockImage.enabled = false;
            }
            else hellButton.interactable = false;

            closeStagePanelButton.onClick.AddListener(() => {
                CloseStagePanel();
            });
        }

        private void ProcessGameDifficultyButton(GameDifficulty gameDifficulty)
        {
            tempDifficulty = gameDifficulty;

            // All three borders are cleared first, so only the branch below leaves one
            // highlighted.
            normalButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(false);
            nightmareButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(false);
            hellButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(false);

            if (gameDifficulty == GameDifficulty.normal)
            {
                normalButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(true);

                difficultyMessage.text = LanguageManager.Instance.GetTranslate("ui_msg_normal");
            }
            else if (gameDifficulty == GameDifficulty.nightmare)
            {
                nightmareButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(true);

                difficultyMessage.text = LanguageManager.Instance.GetTranslate("ui_msg_nightmare");
            }
            else if (gameDifficulty == GameDifficulty.hell)
            {
                hellButton.GetComponent<GameDifficultyButton>().SetGameDifficultyButtonBorder(true);

                difficultyMessage.text = LanguageManager.Instance.GetTranslate("ui_msg_hell");
            }

            // update stage panel
            mam.mum.UpdateStageButton(GameManager.Instance.GetGameDifficulty());
        }

        public void MakeStageList(GameDifficulty gameDifficulty)
        {
            // clear button
            DestroyChildGameObject(stageButtonWrapper);

            // add button
            List<Zentabex.StageModel> list = RepositoryManager.Instance.stageList;

            // Town and tutorial stages are skipped. Every other stage gets a fresh button, so each
            // call rebuilds the whole list.
            for (int i = 0; i < list.Count; ++i)
            {
                // 해금 스테이지 병합 후 제외 -> 타입 체크
                if (list[i].stageType == Zentabex.StageType.town || list[i].stageType == Zentabex.StageType.tutorial) continue;

                // The button is created at the origin, then parented and reset to zero local
                // position and unit scale so it sits inside the wrapper's layout.
                StageButton thisButton = Instantiate(stageButtonPrefab, Vector3.zero, Quaternion.identity);
                thisButton.transform.SetParent(stageButtonWrapper);
                thisButton.transform.localPosition = Vector2.zero;
                thisButton.transform.localScale = Vector2.one;

                // A stage counts as completed for this difficulty when its history is at least the
                // difficulty's int value. For example, a history of 2 completes it for any
                // difficulty valued 2 or less.
                bool isStageCompleted = RepositoryManager.Instance.GetStageHistory(list[i].stageNumber) >= (int)gameDifficulty;

                thisButton.Init(this, gameDifficulty, list[i].stageNumber, list[i].stageType == StageType.boss,
                    isStageCompleted, RepositoryManager.Instance.GetColor(list[i].theme.ToString()));
            }
        }

        public void OpenStagePanel()
        {
            mam.mum.tapToPlayAnimator.SetTrigger("slideout");

            // Resets any uncommitted choice from an earlier opening back to the committed
            // difficulty.
            tempDifficulty = GameManager.Instance.GetGameDifficulty();
            ProcessGameDifficultyButton(GameManager.Instance.GetGameDifficulty());

            animator.SetTrigger("fadein");
        }

        public void CloseStagePanel()
        {
            Debug.Log("StagePanel.CloseStagePanel()");
            // Reverses the two triggers set by OpenStagePanel.
            mam.mum.tapToPlayAnimator.SetTrigger("slidein");
            animator.SetTrigger("fadeout");
        }

        public void SelectStageButton(StageButton stageButton)
        {
            // The difficulty is committed first so that the PlayerPrefs key below uses it.
            GameManager.Instance.SetGameDifficulty(tempDifficulty);
            int difficulty = (int)GameManager.Instance.GetGameDifficulty();
            PlayerPrefs.SetInt(startStagePref + difficulty.ToString(), stageButton.stageNumber);
            // PlayerPrefs.Save writes to disk now rather than waiting for the application to quit.
            PlayerPrefs.Save();

            mam.startStageNumber = stageButton.stageNumber;

            CloseStagePanel();
        }

        public void DestroyChildGameObject(Transform parent)
        {
            // Children are collected before destroying. Destroy is deferred to the end of the
            // frame, so the wrapper still holds them until then.
            List<GameObject> child_list = new List<GameObject>();
            foreach (Transform child in parent)
            {
                child_list.Add(child.gameObject);
            }
            child_list.ForEach(child => Destroy(child));
        }
    }
}
