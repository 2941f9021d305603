/*
 * Keeps the four AI difficulty levels in PlayerPrefs, with their unlock flags and per-level game
 * counts. The list is loaded lazily on first use and seeded with defaults when nothing is saved.
 * AddGameCount increases a level's game count and then re-checks every locked level against its
 * unlock threshold. The thresholds come from the global config when it has a "difficulty_count"
 * value. Entries are saved by list position, while game counts are keyed by level number.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class SelectedDifficultyManager
{
    /// <summary>
    /// The volatile field together with the lock below lets the first Instance call create exactly
    /// one manager across threads.
    /// </summary>
    private static volatile SelectedDifficultyManager instance;
    private static object syncRoot = new System.Object();

    SelectedDifficultyManager() { }

    public static SelectedDifficultyManager Instance
    {
        get
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new SelectedDifficultyManager();
                }
            }
            return instance;
        }
    }

    List<DifficultyEntry> _difficultyEntryList;
    /// <summary>
    /// Cached after the first read. Changes to its entries persist only through
    /// SaveDifficultyEntry.
    /// </summary>
    public List<DifficultyEntry> DifficultyEntryList 
    {
        get 
        {
            if (_difficultyEntryList == null)
            {
                _difficultyEntryList = LoadDifficultyEntry();
            }

            return _difficultyEntryList;
        }
    }

    // load difficulty entry
    private List<DifficultyEntry> LoadDifficultyEntry()
    {
        List<DifficultyEntry> difficultyEntryList = new List<DifficultyEntry>();
        // A stored count of 0, or no key at all, means nothing has been saved yet.
        int difficultyEntryCount = PlayerPrefs.GetInt("difficultyEntryCount", 0);
        if (difficultyEntryCount == 0)
        {
            // init
            difficultyEntryList = InitDifficultyEntry();

            // save
            SaveDifficultyEntry(difficultyEntryList);
        }
        else
        {
            // load
            for (int i = 0; i < difficultyEntryCount; i++)
            {
                // A missing per-index key reads as 0, which produces a locked entry at level 0.
                int unlock = PlayerPrefs.GetInt("difficultyEntry_unlock" + i.ToString());
                int didPlayAnimation = PlayerPrefs.GetInt("difficultyEntry_didPlayAnimation" + i.ToString());
                int difficultyLevel = PlayerPrefs.GetInt("difficultyEntry_difficultyLevel" + i.ToString());
                int unlockNeedCount = PlayerPrefs.GetInt("difficultyEntry_unlockNeedCount" + i.ToString());
                DifficultyEntry difficultyEntry = new DifficultyEntry(unlock == 0 ? false : true, 
                                                                      didPlayAnimation == 0 ? false : true,
                                                                      difficultyLevel, 
                                                                      unlockNeedCount);
                difficultyEntryList.Add(difficultyEntry);
            }
        }
        return difficultyEntryList;
    }

    /// <summary>
    /// Writes the count and four keys per index, storing booleans as 1 or 0. The key for index i is
    /// the one LoadDifficultyEntry reads back.
    /// </summary>
    public void SaveDifficultyEntry(List<DifficultyEntry> difficultyEntryList)
    {
        int count = difficultyEntryList.Count;
        PlayerPrefs.SetInt("difficultyEntryCount", count);
        for (int i = 0; i < count; i++)
        {
            PlayerPrefs.SetInt("difficultyEntry_unlock" + i.ToString(), difficultyEntryList[i].mUnlock ? 1 : 0);
            PlayerPrefs.SetInt("difficultyEntry_didPlayAnimation" + i.ToString(), difficultyEntryList[i].mDidPlayAnimation ? 1 : 0);
            PlayerPrefs.SetInt("difficultyEntry_difficultyLevel" + i.ToString(), difficultyEntryList[i].mDifficultyLevel);
            PlayerPrefs.SetInt("difficultyEntry_unlockNeedCount" + i.ToString(), difficultyEntryList[i].mUnlockNeedCount);
        }
    }

    // init difficulty entry
    private List<DifficultyEntry> InitDifficultyEntry()
    {
        List<DifficultyEntry> difficultyEntryList = new List<DifficultyEntry>();
		// Level 1 starts unlocked with its animation marked as played. Levels 2 to 4 store need
		// counts of 5, 10 and 20.
		int[] unlockNeedCounts = new int[]{ 0, 5, 10, 20 };

		for (int i = 0; i < 4; i++)
		{
            bool first = i == 0 ? true : false;
            bool clicked = i == 0 ? true : false;
			int difficultyLevel = i + 1;
			int unlockNeedCount = unlockNeedCounts[i];
			DifficultyEntry difficultyEntry = new DifficultyEntry(first, clicked, difficultyLevel, unlockNeedCount);
			difficultyEntryList.Add(difficultyEntry);
		}
        return difficultyEntryList;
    }

	// try to unlock somelevel
	public void TryToUnlockSomeLevel()
	{
		// Each locked level unlocks when its own game count reaches its threshold. With the
		// default thresholds, five games counted for level 2 unlock level 2. The list is saved
		// only if something changed.
		bool haveUnlock = false;
		for (int i = 0; i < DifficultyEntryList.Count; i++)
		{
			DifficultyEntry entry = DifficultyEntryList[i];
			if (!entry.mUnlock)
			{
				int gameCount = PlayerPrefs.GetInt("difficultyEntry_GameCount" + entry.mDifficultyLevel.ToString(), 0);
				if (gameCount >= GetUnlockNeedCounts(entry))
				{
					// unlock
					entry.mUnlock = true;
					haveUnlock = true;
				}
			}
		}
		if (haveUnlock)
		{
			SaveDifficultyEntry(DifficultyEntryList);	
		}
	}

	/// <summary>
	/// level is zero-based: level 0 increments the count stored for mDifficultyLevel 1.
	/// </summary>
	public void AddGameCount(int level)
	{
		int gameCount = PlayerPrefs.GetInt("difficultyEntry_GameCount" + (level + 1).ToString(), 0);
		PlayerPrefs.SetInt("difficultyEntry_GameCount" + (level + 1).ToString(), gameCount + 1);
		TryToUnlockSomeLevel();
	}

	public int GetGameCountOfSomeLevel(DifficultyEntry entry)
	{
		return PlayerPrefs.GetInt("difficultyEntry_GameCount" + entry.mDifficultyLevel.ToString(), 0);
	}

	/// <summary>
	/// The config value is a comma-separated list indexed by level minus 1, so "0,3,8,15" gives 8
	/// for level 3. The list needs at least as many parts as there are levels, and each part must
	/// parse as an integer.
	/// </summary>
	public int GetUnlockNeedCounts(DifficultyEntry entry)
	{
		string[] unlockCountArray = new string[]{ "0", "5", "10", "20" };
		IDictionary<string, JsonData> globlaConfig = GlobalConfigManager.GlobalConfig.ValueAsObject();
		if (globlaConfig.ContainsKey("difficulty_count"))
		{
			string unlockCount = globlaConfig["difficulty_count"].ValueAsString();
			string[] unlockCountSplited = unlockCount.Split(',');
			unlockCountArray = unlockCountSplited;
		}
		return int.Parse(unlockCountArray[entry.mDifficultyLevel - 1]);
	}
}

public class DifficultyEntry
{
    public bool mUnlock;
    public bool mDidPlayAnimation;
    public int mDifficultyLevel;
    /// <summary>
    /// Saved and loaded with the entry, but the unlock check reads its thresholds from
    /// GetUnlockNeedCounts instead.
    /// </summary>
    public int mUnlockNeedCount;
    
    public DifficultyEntry(bool unlock, bool didPlayAnimation, int difficultyLevel, int unlockNeedCount)
    {
        mUnlock = unlock;
        mDidPlayAnimation = didPlayAnimation;
        mDifficultyLevel = difficultyLevel;
        mUnlockNeedCount = unlockNeedCount;
    }
}
