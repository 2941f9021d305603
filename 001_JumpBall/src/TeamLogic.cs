/*
 * Holds a team id, which starts at -1 and has no setter here, and a fixed array of two team colour
 * strings.
 */
using UnityEngine;

public class TeamLogic : NetworkInterface
{
    private int teamId = -1;

    private string[] teamColors = new string[] {
        "6495ed",
        "ff0000"
    };

    public TeamLogic()
    {
        
    }

    public int TeamId {
        get { return this.teamId; }
    }

    public string[] TeamColors {
        get { return this.teamColors; }
    }

    public void Init() {
        
    }
}
