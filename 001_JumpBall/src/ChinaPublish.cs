/*
 * Exposes the isChinaPublish flag statically through the instance that woke last; before any
 * instance wakes, IsChinaPublish reads false.
 */
using UnityEngine;

public class ChinaPublish : MonoBehaviour
{
    private static ChinaPublish _Instance = null;
    public static bool IsChinaPublish
    {
        get
        {
            if (null != _Instance)
            {
                return _Instance.isChinaPublish;
            }
            return false;
        }
    }
    public bool isChinaPublish = false;

    private void Awake()
    {
        _Instance = this;
    }
}
