using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class PropPool : MonoBehaviour
{

    public static PropPool instance; //singleton

    public static Dictionary<MiscPrefabs, List<GameObject>> miscPrefabs = new Dictionary<MiscPrefabs, List<GameObject>>(); //pool of prefabs

    // Use this for initialization
    public void Start()
    {

        // The dictionary is static, so it is emptied first to avoid duplicate keys when a new
        // PropPool starts.
        miscPrefabs.Clear();

        StartCoroutine(DelayedStart());
        DontDestroyOnLoad(gameObject);

    }

    IEnumerator DelayedStart()
    {
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }

        instance = this;
        
        //go through all misc prefab names
        for(int j = 0; j < LoadAssets.miscPrefabTypes.Length; j++)
        {
            miscPrefabs.Add(LoadAssets.miscPrefabTypes[j], new List<GameObject>()); //add new list

            // Each type starts with 100 objects, each a random variant of that type's prefabs.
            for (int i = 0; i < 100; i++) //create 100 new prefabs
            {
                CreatePrefab(LoadAssets.miscPrefabTypes[j]);
            }
        }

    }

    //instantiate a new prefab and store it
    public static void CreatePrefab(MiscPrefabs type)
    {
        SetInPool(Instantiate(Assets.miscPrefabs[type][UnityEngine.Random.Range(0, Assets.miscPrefabs[type].Length)]), type);
    }

    //get a prefab - return a random one from the pool or create a new one
    public static GameObject GetFromPool(MiscPrefabs type)
    {

        if (miscPrefabs[type].Count < 1)
        {
            CreatePrefab(type);
        }


        // Hands out a random pooled object rather than the oldest, after topping up an empty list
        // with one new instance.
        int count = UnityEngine.Random.Range(0, miscPrefabs[type].Count);

        GameObject g = miscPrefabs[type][count];
        g.name = type.ToString();
        g.transform.SetParent(null);

        miscPrefabs[type].RemoveAt(count);

        g.SetActive(true);

        return g;
    }

    //set a prefab as inactive and back into the pool
    public static void SetInPool(GameObject g)
    {
        // Relies on the name set in GetFromPool matching a MiscPrefabs entry; any other name makes
        // Enum.Parse throw.
        SetInPool(g, (MiscPrefabs)System.Enum.Parse(typeof(MiscPrefabs), g.name));
    }

    public static void SetInPool(GameObject g, MiscPrefabs type)
    {
        g.transform.localPosition = Vector3.zero;
        g.SetActive(false);
        // Uses instance, so pooling before DelayedStart has run fails.
        g.transform.SetParent(instance.transform);

        //make sure to add the new prefab into the correct pool
        miscPrefabs[type].Add(g);
    }

}
