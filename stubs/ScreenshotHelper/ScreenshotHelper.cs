// Stand-in for SWAN DEV ScreenshotHelper: nothing is captured here; iClear drops what a capture would hold.
using UnityEngine;

public class ScreenshotHelper : MonoBehaviour
{
    public static void iClear() { Debug.Log("[ScreenshotHelper stand-in] iClear"); }
}
