/// <summary>
/// Server choices as stored in PlayerPrefs "SERVER_SELECTION_STATE": 0 Beijing, 2 Asia (Singapore).
/// </summary>
public enum FrontState
{
    STATE_SERVER = 0,
    STATE_SERVER_GLOBAL = 2
}
