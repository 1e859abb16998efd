using UnityEngine;
using UnityEngine.UI;

namespace Zentabex
{
    public class LanguageComponent : MonoBehaviour
    {
        public Text target;
        public string key;
        public int defaultSize;

        public int preferredKoreanSize = -1;
        public int preferredJapaneseSize = -1;
        void Awake()
        {
            // The font size set in the editor is recorded once, here or by an UpdateText that runs
            // before this Awake, so that switching back from Korean or Japanese restores it.
            if (defaultSize == 0) defaultSize = target.fontSize;
        }

        void Start()
        {
            UpdateText();
        }

        public void UpdateText()
        {
            if (defaultSize == 0) defaultSize = target.fontSize;
            target.font = LanguageManager.Instance.GetFont();
            target.text = LanguageManager.Instance.GetTranslate(key);

            //korean
            if (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean && preferredKoreanSize != -1)
            {
                target.fontSize = preferredKoreanSize;
            }
            //japanese
            else if (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.japanese && preferredJapaneseSize != -1)
            {
                target.fontSize = preferredJapaneseSize;
            }
            //default
            else
            {
                target.fontSize = defaultSize;
            }
        }
    }
}
