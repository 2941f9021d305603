// Stand-in for the UnityDeeplinks plug-in: the app is never opened by a deep link here, so a check finds none.
using UnityEngine;

public class UnityDeeplinks : MonoBehaviour
{
    public static UnityDeeplinks Instance { get; private set; }

    void Awake() { Instance = this; }

    public void checkCallDeeplink() { Debug.Log("[UnityDeeplinks stand-in] no deep link"); }
}
