/*
 * Keeps up to three crown entries saved in PlayerPrefs and grades a full set of three into a
 * treasure tier. The entries are loaded lazily the first time mCrowns is read. Adding a crown
 * saves the list, refreshes the crown UI on OpenTreasureController and plays its popup animation.
 * Clearing only saves. The single instance is created on first use inside a lock. The treasure
 * cooldown is read from UserDao but written to PlayerPrefs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CrownAndTreasureManager {
    private static volatile CrownAndTreasureManager instance;
	private static object syncRoot = new System.Object();

    /// <summary>
    /// Null means the entries have not been loaded yet.
    /// </summary>
    private List<CrownEntry> _mCrowns = null;
    public List<CrownEntry> mCrowns {
		get {
            if(_mCrowns == null) {
                _mCrowns = GetSaveCrowns();
            }
            return _mCrowns;
        }
    }

    private CrownAndTreasureManager() {}
    
	public static CrownAndTreasureManager Instance
    {
		get 
		{
			if (instance == null) 
			{
				lock (syncRoot) 
				{
					if (instance == null) 
						instance = new CrownAndTreasureManager();
				}
			}
			
			return instance;
		}
	}

    /// <summary>
    /// Stores the count plus four ints per entry, with keys such as "mCrownsType_0". Keys left over
    /// from a longer list stay in PlayerPrefs but are ignored, because loading reads only up to the
    /// count. needPlayAnimation is not saved, so loaded entries have it false.
    /// </summary>
    public void Save(List<CrownEntry> crowns) {
        int count = crowns.Count;
        PlayerPrefs.SetInt("mCrownsCount", count);
        for(int i=0;i<count;i++) {
            PlayerPrefs.SetInt("mCrownsType_"+i.ToString(), (int)crowns[i].mType);
            PlayerPrefs.SetInt("mCrownsTime_"+i.ToString(), crowns[i].mTime);
            PlayerPrefs.SetInt("mCrownsMode_"+i.ToString(), (int)crowns[i].mMode);
            PlayerPrefs.SetInt("mCrownsTeamSize_"+i.ToString(), crowns[i].mTeamSize);
        }
    }
    private List<CrownEntry> GetSaveCrowns() {
        List<CrownEntry> entries = new List<CrownEntry>();
        int count = PlayerPrefs.GetInt("mCrownsCount", 0);
        for(int i=0;i<count;i++) {
            CrownType type = (CrownType)PlayerPrefs.GetInt("mCrownsType_"+i.ToString());
            int time = PlayerPrefs.GetInt("mCrownsTime_"+i.ToString());
            CrownMode mode = (CrownMode)PlayerPrefs.GetInt("mCrownsMode_"+i.ToString());
            int teamSize = PlayerPrefs.GetInt("mCrownsTeamSize_"+i.ToString());
            CrownEntry entry = new CrownEntry(type, time, mode, teamSize);
            entries.Add(entry);
        }
        return entries;
    }

    /// <summary>
    /// With fewer than 3 entries the new one is appended. When the list is full, the first entry
    /// whose type value is lower is removed and the new one is appended at the end. For example,
    /// [1,0,2] plus 2 becomes [0,2,2]. If no entry is lower, nothing changes and the method returns
    /// false.
    /// </summary>
    public bool AddCrown(CrownEntry entry) {
        if(mCrowns.Count < 3) {
            mCrowns.Add(entry);
            CrownsDidChanged();
            return true;
        }else{
            for(int i=0;i<mCrowns.Count;i++) {
                if(entry.mType > mCrowns[i].mType) {
                    mCrowns.RemoveAt(i);
                    mCrowns.Add(entry);
                    CrownsDidChanged();
                    return true;
                }
            }
        }
        return false;
    }

    public void ClearCrowns() {
        mCrowns.Clear();
        Save(mCrowns);		
    }

    void CrownsDidChanged() {
        Save(mCrowns);
        OpenTreasureController.Instance.UpdateCrownUI();
        OpenTreasureController.Instance.PlayPopupAnim();
    }
    
    /// <summary>
    /// Needs exactly three entries. A copy is sorted by type value, highest first, and the values
    /// are joined as digits, so types 0, 2 and 1 give "210", which is Silver. If any entry is
    /// flagged for animation, NeedPlayAnimation is returned before the tier lookup. A string not in
    /// the tables gives Error.
    /// </summary>
    public TreasureType GetTreasureType(List<CrownEntry> crowns) {
        if(crowns.Count != 3) {
            return TreasureType.Error;
        }
        string typeStr = string.Empty;
        CrownEntry[] arr = new CrownEntry[3];
        crowns.CopyTo(arr);
		List<CrownEntry> sortCrowns = new List<CrownEntry> (arr);;
		sortCrowns.Sort ((CrownEntry a, CrownEntry b) => {
            return b.mType.CompareTo(a.mType);
        });
        bool needPlayAnimation = false;
        for(int i=0;i<sortCrowns.Count;i++) {
            typeStr += ((int)sortCrowns[i].mType).ToString();
            if(sortCrowns[i].needPlayAnimation) {
                needPlayAnimation = true;
            }
        }
        if(needPlayAnimation) {
            return TreasureType.NeedPlayAnimation;
        }

        string[] goldAry = {"222"};
        string[] silverAry = {"221", "220", "211", "210", "200"};
        string[] bronzeAry = {"111", "110", "100", "000"};

        if(goldAry.Contains(typeStr)) {
            return TreasureType.Gold;
        }else if(silverAry.Contains(typeStr)) {
            return TreasureType.Silver;
        }else if(bronzeAry.Contains(typeStr)) {
            return TreasureType.Bronze;
        }else{
            return TreasureType.Error;
        }
    }
    
    /// <summary>
    /// MinValue means not loaded. The getter parses UserDao.TreasureCooldown when it is non-empty.
    /// While it is empty the value stays MinValue and is checked again on the next read.
    /// DateTime.Parse throws on text it cannot read.
    /// </summary>
    DateTime coolDown = DateTime.MinValue;
    public DateTime CoolDown {
        get {
            if(coolDown == DateTime.MinValue) {
                string coolDownSaveStr = UserDao.Instance.TreasureCooldown;
                if(coolDownSaveStr != string.Empty) {
                    coolDown = DateTime.Parse(coolDownSaveStr);
                }
            }
            return coolDown;
        }
        set {
            coolDown = value;
            PlayerPrefs.SetString("mCrownsCoolDown", value.ToString());
        }
    }
}
