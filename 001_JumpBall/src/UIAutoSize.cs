using UnityEngine;

public class UIAutoSize : MonoBehaviour
{
    /// <summary>
    /// True on tablet-shaped screens, less than 1.5 times as long as they are wide (iPad: 4:3).
    /// </summary>
    public static bool IS_IPAD
    {
        get
        {
            int shortSide = Mathf.Min(Screen.width, Screen.height);
            return shortSide > 0 && (float)Mathf.Max(Screen.width, Screen.height) / shortSide < 1.5f;
        }
    }
}
