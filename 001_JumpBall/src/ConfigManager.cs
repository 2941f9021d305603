using UnityEngine;
using JumpBall.MasterClientShare;

/// <summary>
/// Device and match settings that several scenes read.
/// </summary>
public class ConfigManager
{
    private static ConfigManager instance;

    public static ConfigManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConfigManager();
            }
            return instance;
        }
    }

    /// <summary>
    /// The map size in tiles, which AR play may change; the minimap and the AR map request read it.
    /// </summary>
    public Vector2 MapSize = new Vector2(ParametersManager.EndlessMapSizeX, ParametersManager.EndlessMapSizeY);

    /// <summary>
    /// True on notched phones, whose screen is at least twice as long as it is wide (iPhone X:
    /// 2436 x 1125).
    /// </summary>
    public bool isIPhoneX
    {
        get
        {
            int shortSide = Mathf.Min(Screen.width, Screen.height);
            return shortSide > 0 && (float)Mathf.Max(Screen.width, Screen.height) / shortSide >= 2f;
        }
    }

    /// <summary>
    /// Outside AR, matches use the endless map.
    /// </summary>
    public void updateMapSizeForNonAR()
    {
        if (!NetworkManager.Instance.isARMode)
        {
            MapSize = new Vector2(ParametersManager.EndlessMapSizeX, ParametersManager.EndlessMapSizeY);
        }
    }
}
