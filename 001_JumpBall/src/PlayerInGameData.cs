/*
 * Holds one player's per-match counts of pick-ups, kills and deaths, plus rank; the properties
 * read and write the backing fields with no checks.
 */
using UnityEngine;

public class PlayerInGameData{
    private int _pickUpCount;
    private int _killedCount;
    private int _diedCount;
    private int _myGameRank;
    
    public int pickUpCount
    {
        get { return _pickUpCount; }
        set { _pickUpCount = value; }
    }
    public int killedCount
    {
        get { return _killedCount; }
        set { _killedCount = value; }
    }
    public int diedCount
    {
        get { return _diedCount; }
        set { _diedCount = value; }
    }
    public int myGameRank
    {
        get { return _myGameRank; }
        set { _myGameRank = value; }
    }
}
