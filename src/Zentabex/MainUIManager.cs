/*
 * Wires the title screen's buttons in Awake. Keeps the logo and the language button borders in
 * step with the language stored in preferences. MainManager starts the game and StagePanel lists
 * the stages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    /// <summary>
    /// The title screen: tap to play, the stage panel, the settings panel with the language
    /// buttons, and the logo of the chosen language.
    /// </summary>
    public class MainUIManager : MonoBehaviour
    {
        public MainManager mam;
        public Animator tapToPlayAnimator;
        public Button tapToPlayButton;
        public Button stageButton;
        public Button settingButton;
        public Button settingBackButton;
        public GameObject settingPanel;
        public StagePanel stagePanel;
        public Image logoImage;
        public LanguageButton[] languageButtons;

        void Awake()
        {
            tapToPlayButton.onClick.AddListener(() => {
                mam.StartGame();
            });
            stageButton.onClick.AddListener(() => {
                stagePanel.OpenStagePanel();
            });
            settingButton.onClick.AddListener(() => {
                settingPanel.SetActive(true);
                // Refreshed on every opening, so the highlight follows the stored language.
                SetLanguageButtonBorder();
            });
            settingBackButton.onClick.AddListener(() => {
                ProcessSettingBackButton();
            });
        }

        void Start()
        {
            SetLogo();
        }

        public void SetLogo()
        {
            // The sprite name is logo_ followed by the stored language's enum name; SetLogo also
            // redraws the borders, so calling it alone is enough after a language change.
            logoImage.sprite = SpriteManager.Instance.GetSprite("logo_" + LanguageManager.Instance.GetLanguageTypeFromPref().ToString());
            SetLanguageButtonBorder();
        }

        void SetLanguageButtonBorder()
        {
            LanguageType current = LanguageManager.Instance.GetLanguageTypeFromPref();
            foreach (LanguageButton languageButton in languageButtons)
            {
                // Only the button whose language equals the stored one gets a border; all others
                // are cleared.
                languageButton.SetLanguagetButtonBorder(languageButton.languageType == current);
            }
        }

        public void ProcessSettingBackButton()
        {
            settingPanel.SetActive(false);
        }

        public void UpdateStageButton(GameDifficulty gameDifficulty)
        {
            stagePanel.MakeStageList(gameDifficulty);
        }
    }
}
