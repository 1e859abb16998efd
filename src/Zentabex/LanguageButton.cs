/*
 * On click, saves this button's language, applies it, then refreshes the logo and runs the
 * settings back-button step on the MainManager found in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class LanguageButton : MonoBehaviour
    {
        private MainManager mam;
        public Button button;
        public LanguageType languageType;
        public Image borderImage;

        void Awake()
        {
            // An object tagged MainManager must exist when Awake runs.
            mam = GameObject.FindGameObjectWithTag("MainManager").GetComponent<MainManager>();
            button.onClick.AddListener(() =>{
                LanguageManager.Instance.SetLanguageTypeToPref(languageType);
                LanguageManager.Instance.AdjustLanguageType();
                mam.mum.SetLogo();
                mam.mum.ProcessSettingBackButton();
            });
        }

        public void SetLanguagetButtonBorder(bool value)
        {
            borderImage.enabled = value;
        }
    }
}
