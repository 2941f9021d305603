using UnityEngine;

/// <summary>
/// Moves the menu and the store in and out through the events of the PlayMaker FSMs under them.
/// </summary>
public class CartoonMenuCanvasUIController : MonoBehaviour
{
    public static CartoonMenuCanvasUIController instance;

    public GameObject SkinStoreCanvas;

    /// <summary>
    /// The menu is moved out, for the store or for a match.
    /// </summary>
    public bool CartoonMenuMoveOut = false;
    /// <summary>
    /// The menu moved out because a match is starting.
    /// </summary>
    public bool DidPlaySwithSenceAnimation = false;

    void Awake()
    {
        instance = this;
    }

    public void PlayMoveOutAnimation()
    {
        CartoonMenuMoveOut = true;
        SendEvent(gameObject, "CartoonMenuMoveOut");
    }

    public void PlaySwitchSceneAnimation()
    {
        PlayMoveOutAnimation();
        DidPlaySwithSenceAnimation = true;
    }

    public void PlayMoveInAnimation()
    {
        CartoonMenuMoveOut = false;
        DidPlaySwithSenceAnimation = false;
        SendEvent(gameObject, "CartoonMenuMoveIn");
    }

    /// <summary>
    /// The menu moves back in as the store leaves.
    /// </summary>
    public void PlaySkinStoreMoveInAnimation()
    {
        PlayMoveInAnimation();
    }

    public void SkinStorePlayMoveInAnimation()
    {
        SendEvent(SkinStoreCanvas, "SkinStoreMoveIn");
    }

    public void SkinStorePlayMoveOutAnimation()
    {
        SendEvent(SkinStoreCanvas, "SkinStoreMoveOut");
    }

    private static void SendEvent(GameObject root, string eventName)
    {
        if (root == null)
        {
            return;
        }
        PlayMakerFSM[] pms = root.GetComponentsInChildren<PlayMakerFSM>();
        for (int i = 0; i < pms.Length; i++)
        {
            pms[i].SendEvent(eventName);
        }
    }
}
