/*
 * Singleton that serves translated UI text. Init loads every row of the translate table in
 * persistentDataPath/doonadb.db into translateList, then indexes them in translateDictionary by
 * key and language name. It also reads the chosen language from PlayerPrefs. GetTranslate looks a
 * key up for a given language or the current one, and falls back to the key itself. GetFont picks
 * one of two fonts by the stored language, and AdjustLanguageType asks every LanguageComponent to
 * refresh its text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zentabex {
    public class LanguageManager : MonoBehaviour {
        
        static private LanguageManager _instance;
        public List<Translate> translateList = new List<Translate>();
        public Dictionary<string, Dictionary<string, string>> translateDictionary = new Dictionary<string, Dictionary<string, string>>();
        public Font defaultFont;
        public Font krjpFont;
        private LanguageType currentLanguageType;
        private string languageTypePrefKey = "language";

        /// <summary>
        /// Needs a LanguageManager in a loaded scene. The first access finds it and marks its
        /// GameObject to survive scene loads.
        /// </summary>
        static public LanguageManager Instance {
            get {
                if (_instance == null) {
                    _instance = (LanguageManager)FindObjectOfType(typeof(LanguageManager));
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// The first instance to wake becomes the singleton and persists across scenes. Any later
        /// copy destroys its whole GameObject, so only one survives.
        /// </summary>
        void Awake() {
            if (_instance == null) {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (this != _instance) {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Rebuilds all state, so calling it again reloads the table. Needs doonadb.db already in
        /// persistentDataPath, which is where PatchManager.CopyDB2 writes it. Each row gives a
        /// dictionary with keys "english", "korean" and "japanese", matching the LanguageType names
        /// GetTranslate uses. A duplicate key in the table makes Dictionary.Add throw, leaving the
        /// dictionary partly filled.
        /// </summary>
        public void Init() {
            Debug.Log("Language Manager Init");
            translateList.Clear();
            translateDictionary.Clear();

            currentLanguageType = GetLanguageTypeFromPref();

            translateList = new List<Translate>();
            SQLiteDB db = new SQLiteDB();
            string sqliteDBName = Application.persistentDataPath + "/doonadb.db";
            db.Open(sqliteDBName);

            SQLiteQuery qr = new SQLiteQuery(db, "select * from translate");
            while (qr.Step()) {
                string key = qr.GetString("key");

                Dictionary<string, string> translation = new Dictionary<string, string>();
                translation.Add("english", qr.GetString("english"));
                translation.Add("korean", qr.GetString("korean"));
                translation.Add("japanese", qr.GetString("japanese"));

                Translate translate = new Translate(key, translation);
                translateList.Add(translate);
            }
            qr.Release();
            db.Close();

            for (int i = 0; i < translateList.Count; i++) {
                translateDictionary.Add(translateList[i].key, translateList[i].translation);
            }
        }

        /// <summary>
        /// Defaults to "english" when nothing is stored. Enum.Parse is case-sensitive here, and a
        /// stored string that is not a LanguageType name throws ArgumentException.
        /// </summary>
        public LanguageType GetLanguageTypeFromPref() {
            string currentLanguageType = PlayerPrefs.GetString(languageTypePrefKey, LanguageType.english.ToString());
            return (LanguageType)Enum.Parse(typeof(LanguageType), currentLanguageType);
        }

        /// <summary>
        /// Updates the in-memory language and saves it at once. Visible text does not change until
        /// AdjustLanguageType is called.
        /// </summary>
        public void SetLanguageTypeToPref(LanguageType languageType) {
            currentLanguageType = languageType;
            PlayerPrefs.SetString(languageTypePrefKey, currentLanguageType.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Never returns null for a known entry and falls back to the key itself. For example,
        /// "title" with korean returns the stored Korean text. A key that is absent, or has no such
        /// language, returns "title" and logs why.
        /// </summary>
        public string GetTranslate(string key, LanguageType languageType) {
            if(translateDictionary.ContainsKey(key)){
                if (translateDictionary[key].ContainsKey(languageType.ToString())) {
                    return translateDictionary[key][languageType.ToString()];
                }
                else {
                    Debug.Log(key + " is in translateDictionary but " + languageType.ToString() + " is isn't in translateDictionary");
                    return key;
                }
            }
            else {
                Debug.Log(key + " is not in translateDictionary");
                return key;
            }
        }
        
        /// <summary>
        /// Reads PlayerPrefs rather than currentLanguageType. The two agree as long as the language
        /// is changed only through SetLanguageTypeToPref. Every non-English language shares
        /// krjpFont.
        /// </summary>
        public Font GetFont() {
            if(GetLanguageTypeFromPref() == LanguageType.english) {
                return defaultFont;
            }else {
                return krjpFont;
            }
        }

        /// <summary>
        /// Uses the language last read by Init or set by SetLanguageTypeToPref.
        /// </summary>
        public string GetTranslate(string key) {
            return GetTranslate(key, currentLanguageType);
        }

        public void AdjustLanguageType() {
            // FindObjectsOfTypeAll also returns inactive components, so hidden texts are refreshed
            // too.
            object[] allObjects = FindObjectsOfTypeAll(typeof(LanguageComponent)) as LanguageComponent[];
            foreach (LanguageComponent component in allObjects) {
                component.UpdateText();
            }
        }
    }
}
