using UnityEngine;

/// <summary>
/// The tutorial's tip on the keyboard controls; PlayerMove hides it once the ball moves.
/// </summary>
public class GuideTipController : MonoBehaviour
{
    public static GuideTipController instance;

    public GameObject pcControlTip;

    void Awake()
    {
        instance = this;
    }

    public void stopPCControlTip(bool visible)
    {
        pcControlTip.SetActive(visible);
    }
}
