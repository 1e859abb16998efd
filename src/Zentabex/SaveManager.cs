/*
 * Persists a single SaveData snapshot to one binary file in Application.persistentDataPath through
 * BinaryFormatter. SaveManager is a scene singleton kept across scene loads: Awake claims the
 * instance or destroys duplicates, and Instance falls back to searching the scene if it is read
 * before any Awake ran. Save writes the snapshot, Load returns it or null when the file is absent,
 * and RemoveSave deletes the file. All three build the path from fileName.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Zentabex
{
    /// <summary>
    /// This class must stay [Serializable], along with every type its fields hold, for
    /// BinaryFormatter to write it.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public string seed;
        public GameDifficulty gameDifficulty;
        public int stageNumber;
        public int nextStageNumber;
        public string characterId;
        public int startingHealth;
        public MapNode playerMapNode;
        public int health;
        public bool isRevived;
        public List<Slot> equipmentSlots;
        public List<Slot> materialSlots;
        public List<Slot> instantSlots;
        public List<SaveEnemyData> enemyData;
        public List<SaveObjectData> objectData;

        public int[,] objects;

        public ScoreStruct scoreData;

        public string questId;
        public int questValue;
    }

    public class SaveManager : MonoBehaviour
    {
        private static SaveManager _instance;

        public string fileName = "save.data";

        public static SaveManager Instance
        {
            get
            {
                // Lazy lookup for callers that run before this component's Awake. It also marks
                // the found object to survive scene loads.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<SaveManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }

                return _instance;
            }
        }

        private void Awake()
        {
            // The first instance to wake keeps itself across scenes. Any later copy, such as one
            // in a reloaded scene, destroys its own GameObject.
            if (_instance == null)
            {
                DontDestroyOnLoad(gameObject);
                _instance = this;
            }
            else
            if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        public void Init()
        {

        }

        public void Save(Zentabex.SaveData saveData)
        {
            Debug.Log("SaveManager.Save()");
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + fileName, System.IO.FileMode.OpenOrCreate);
            bf.Serialize(file, saveData);
            // Closing releases the file handle so Load or RemoveSave can open the file afterwards.
            file.Close();
        }

        public Zentabex.SaveData Load()
        {
            if(System.IO.File.Exists(Application.persistentDataPath + "/" + fileName))
            {
                System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                System.IO.FileStream file = System.IO.File.Open(Application.persistentDataPath + "/" + fileName, System.IO.FileMode.Open);
                // The cast expects the file to hold a SaveData. Any other deserialized type throws
                // InvalidCastException here.
                Zentabex.SaveData saveData = (Zentabex.SaveData) bf.Deserialize(file);
                file.Close();

                return saveData;
            }
            else
            {
                Debug.Log("there is no " + fileName);
                // Callers get null when no save exists and must check for it before use.
                return null;
            }
        }

        public void RemoveSave()
        {
            Debug.Log("SaveManager.RemoveSave()");
            // File.Delete does nothing when the file is missing, so this can run when there is no
            // save.
            System.IO.File.Delete(Application.persistentDataPath + "/" + fileName);
        }
    }
}
