/*
 * Spawns and recycles copies keyed by their prefab. pooledObjects maps each prefab to its idle,
 * inactive copies, and spawnedObjects maps each live copy back to its prefab. Spawn moves a copy
 * from the first map into the second, and Recycle moves it back. Both are static and go through
 * the instance set in Awake, so they need an ObjectPool that has already woken. InitStartupPools
 * fills the idle lists ahead of time from the stage theme's block set.
 */
using System.Collections.Generic;
using UnityEngine;
using Zentabex;

/// <summary>
/// Keeps spawned copies of often used prefabs (the stage's terrain blocks) for reuse: Spawn takes
/// an idle copy or makes one, Recycle puts a copy back to sleep.
/// </summary>
public class ObjectPool : MonoBehaviour
{
    static ObjectPool instance;

    public List<StartupPool> startupPools = new List<StartupPool>();
    Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
    Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// One pool per block of the stage's theme, sized for one sector of terrain.
    /// </summary>
    public void InitStartupPools(StageModel stageData)
    {
        // For example, a sectorHeight of 10, a mapWidth of 7 and padding of 2 give 10 × (7 + 2 ×
        // 2) = 110 copies per block type.
        int size = Map.sectorHeight * (stageData.mapWidth + Map.padding * 2);
        foreach (GameObject prefab in RepositoryManager.Instance.themeBlockDictionary[stageData.theme.ToString().ToLower()].Values)
        {
            // A prefab that already has a list, from an earlier call or from Spawn, is skipped, so
            // no pool is made twice.
            if (!pooledObjects.ContainsKey(prefab))
            {
                startupPools.Add(new StartupPool(prefab, size));
                CreatePool(prefab, size);
            }
        }
    }

    void CreatePool(GameObject prefab, int size)
    {
        List<GameObject> list = new List<GameObject>();
        pooledObjects.Add(prefab, list);
        for (int i = 0; i < size; i++)
        {
            GameObject obj = Instantiate(prefab, transform);
            obj.SetActive(false);
            list.Add(obj);
        }
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (!instance.pooledObjects.ContainsKey(prefab))
        {
            // An unknown prefab gets an empty list so its copies have somewhere to go when
            // recycled.
            instance.pooledObjects.Add(prefab, new List<GameObject>());
        }
        List<GameObject> list = instance.pooledObjects[prefab];
        GameObject obj;
        if (list.Count > 0)
        {
            obj = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);
        }
        else
        {
            // A fresh copy has no parent until Recycle puts it under the pool.
            obj = Instantiate(prefab, position, rotation);
        }
        instance.spawnedObjects.Add(obj, prefab);
        return obj;
    }

    public static void Recycle(GameObject obj)
    {
        GameObject prefab;
        if (instance.spawnedObjects.TryGetValue(obj, out prefab))
        {
            instance.spawnedObjects.Remove(obj);
            instance.pooledObjects[prefab].Add(obj);
            obj.transform.SetParent(instance.transform);
            obj.SetActive(false);
        }
        else
        {
            // Objects this pool did not spawn are destroyed. That includes a second Recycle of the
            // same copy.
            Destroy(obj);
        }
    }
}
