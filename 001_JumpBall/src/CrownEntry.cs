/*
 * One crown record. needPlayAnimation defaults to false and is not among the values
 * CrownAndTreasureManager saves.
 */
using UnityEngine;

public class CrownEntry {
    public CrownType mType;
    public int mTime;
    public CrownMode mMode;
    public int mTeamSize;
    public bool needPlayAnimation;
    public CrownEntry(CrownType type, int time, CrownMode mode, int teamSize, bool needAnimation=false) {
        mType = type;
        mTime = time;
        mMode = mode;
        mTeamSize = teamSize;
        needPlayAnimation = needAnimation;
    }
}
