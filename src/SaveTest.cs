/*
 * Test harness that keeps a list of integers, grows or shrinks it from UI buttons, and round-trips
 * it as JSON through a file under Application.persistentDataPath. Awake wires each button to one
 * method. A fifth button instead loads the binary SaveData through the SaveManager singleton,
 * whose default file name is also "save.data".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TestSet
{
    public string testSetId;
    public int testSetValue;
}

public class SaveTest : MonoBehaviour
{
    public Button saveButton;
    public Button loadButton;
    public Button addNumberButton;
    public Button removeNumberButton;
    public Button loadSaveDataButton;
    public Zentabex.SaveData saveData;
    public List<int> integerList = new List<int>();
    public List<TestSet> testSetList = new List<TestSet>();

    private void Awake()
    {
        saveButton.onClick.AddListener(() => {
            Save();
        });

        loadButton.onClick.AddListener(() => {
            Load();
        });

        addNumberButton.onClick.AddListener(() => {
            AddNumber();
        });

        removeNumberButton.onClick.AddListener(() => {
            RemoveNumber();
        });

        loadSaveDataButton.onClick.AddListener(() => {
            saveData = Zentabex.SaveManager.Instance.Load();
        });
    }

    /// <summary>
    /// Save and Load both join this name with "/" onto persistentDataPath, so changing it at
    /// runtime redirects all later calls.
    /// </summary>
    public string fileName = "save.data";

    public void Save()
    {
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(integerList);
        System.IO.File.WriteAllText(Application.persistentDataPath + "/" + fileName, json);
    }

    public void Load()
    {
        if (System.IO.File.Exists(Application.persistentDataPath + "/" + fileName))
        {
            string json = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + fileName);
            // A file holding the JSON literal null deserializes to null, so the fallback keeps
            // integerList non-null for AddNumber and RemoveNumber.
            integerList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(json) ?? new List<int>();
        }
        else Debug.Log("there is no " + fileName);
    }

    public void AddNumber()
    {
        // The integer overload of Range excludes its maximum, so values fall in 0..99.
        int randomValue = UnityEngine.Random.Range(0, 100);
        integerList.Add(randomValue);
    }

    public void RemoveNumber()
    {
        // The guard leaves an empty list as it is instead of calling RemoveAt(-1), which would
        // throw.
        if (integerList.Count > 0)
        {
            // Removing from the end makes add and remove behave like a stack.
            integerList.RemoveAt(integerList.Count - 1);
        }
    }
}
