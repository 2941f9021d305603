/*
 * Hands out distinct colours from a fixed list. Init loads every entry into an available set and
 * empties a used set. Each GetAvaiableColor call without a special colour moves one entry from the
 * available set to the used set and returns it, so no entry is given out twice until Init runs
 * again.
 */
using UnityEngine;
using System.Collections.Generic;
using com.talrevex.mekuru;

public class EndlessLogic : NetworkInterface
{
    private HashSet<string> colorAvailableHash;
    private HashSet<string> colorNotAvailableHash;

    /// <summary>
    /// When Init loads these into the HashSet, repeated strings collapse into one, so the pool
    /// holds only the distinct entries.
    /// </summary>
    private string[] colorArr = new string[] {
        "ff9600",
        "efadff",
        "37c08e",
        "1accf4",
        "2670fd",
        "341628",
        "ff3d2e",
        "ff00b4",
        "fff600",
        "87f335",
        "84e6fc",
        "5b93fd",
        "bc8fff",
        "b83d59",
        "917100",
        "ffc600",
        "4f901e",
        "6f084e",
        "1852c1",
        "7445ba",
        "a80228",
        "032972",
        "deb90a",
        "209758",
        "4386a8",
        "103989",
        "7445ba",
        "ffa49d",
        "ffcd86",
        "fffca0",
        "befa91",
        "bdf3ff",
        "98bcff",
        "d5b9ff",
        "71172c",
        "9c4600",
        "b2950c",
        "186d40",
        "206e96",
        "061b44",
        "431587",
    };

    public EndlessLogic()
    {
        this.Init();
    }   

    public void Init()
    {
        this.colorAvailableHash = new HashSet<string>(colorArr);
        this.colorNotAvailableHash = new HashSet<string>();
    }
    
    public string GetAvaiableColor(string specialColor = null)
    {
        // A caller-supplied colour is returned as is and leaves both sets untouched.
        if (specialColor != null) {
            return specialColor;
        }

        // Takes the first item in HashSet enumeration order, which need not match array order. The
        // method returns right after Remove, so the enumeration never resumes on the changed set.
        // It returns null once the pool is empty.
        foreach (var item in this.colorAvailableHash) {
            this.colorNotAvailableHash.Add(item);
            this.colorAvailableHash.Remove(item);
            return item;
        }

        return null;
    }
}
