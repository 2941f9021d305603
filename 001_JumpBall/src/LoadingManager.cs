/*
 * Process-wide registry of loading tasks, grouped by a type string and keyed within each type by a
 * method string, each marked pending or done. Code registers a task before starting it and marks
 * it complete when it finishes. The loading screen polls the two count properties every frame to
 * draw progress and to decide when all work is done.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class LoadingManager
{
    Dictionary<string, Dictionary<string,bool>> loadingItems = new Dictionary<string, Dictionary<string, bool>>();
    private LoadingManager()
    {
        
    }

    private static LoadingManager instance = new LoadingManager();

    public static LoadingManager Instance
    {
        get
        {
            return instance;
        }
    }

    public string ToDebugString()
    {
        JsonData assets = new JsonData();
        foreach (var loadType in loadingItems.Keys)
        {
            Dictionary<string, bool> loadMethods = loadingItems[loadType];
            JsonData loadMethodsJson = new JsonData();
            foreach (var loadMethod in loadMethods.Keys)
            {
                bool isComplete = loadMethods[loadMethod];
                loadMethodsJson[loadMethod] = isComplete;
            }

            assets[loadType] = loadMethodsJson;
        }
        return assets.ToJson();
    }

    public void LoadingRegister(String loadType, String loadMethod)
    {
        if (!loadingItems.ContainsKey(loadType))
        {
            loadingItems[loadType] = new Dictionary<string, bool>();
        }
        // Registering again resets an item to pending, even if it had already completed.
        loadingItems[loadType][loadMethod] = false;
    }

    public void LoadingComplete(String loadType, String loadMethod)
    {
        if (!loadingItems.ContainsKey(loadType))
        {
            loadingItems[loadType] = new Dictionary<string, bool>();
        }
        // A completion with no earlier registration still adds the item, already done, so it
        // counts in both totals.
        loadingItems[loadType][loadMethod] = true;
    }

    public int LoadingItemsTotalCount
    {
        get
        {
            int total = 0;
            foreach (var loadType in loadingItems.Keys)
            {
                total += loadingItems[loadType].Count;
            }
            return total;
        }
    }

    /// <summary>
    /// Example: three items registered and two completed give a total of 3 and a complete count of
    /// 2. The two counts are equal only once every item is done.
    /// </summary>
    public int LoadingItemsCompleteCount
    {
        get
        {
            int total = 0;
            foreach (var loadType in loadingItems.Keys)
            {
               
                foreach (var loadMethod in loadingItems[loadType].Keys)
                {
                    if (loadingItems[loadType][loadMethod])
                    {
                        total += 1;
                    }
                }
            }
            return total;
        }
    }
}
