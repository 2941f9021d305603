/*
 * Drives show and hide animations by sending named events to every PlayMakerFSM under this canvas
 * or under SkinStoreCanvas. Each FSM array is found on first use and cached. A static instance is
 * set in Start, and the getters return their arrays only after that has happened.
 */
using UnityEngine;
using UnityEngine.UI;
using HutongGames.PlayMaker;

public class CreateRoomCanvasUIController : MonoBehaviour
{
    public static CreateRoomCanvasUIController instance;

    public GameObject SkinStoreCanvas;

    private PlayMakerFSM[] pms;
    private PlayMakerFSM[] skinStorePms;

    // Use this for initialization
    void Start() {
        instance = this;

    }

    // Update is called once per frame
    void Update() {

    }

    public void PlayCreateRoomMoveOutAnimation()
    {
        // getPMS is called on every iteration, but after the first lookup it returns the cached
        // array.
        for(int i=0;i<getPMS().Length;i++) {
            getPMS()[i].SendEvent("CartoonMenuMoveOut");
        }
    }

    public void PlayCreateRoomMoveInAnimation()
    {
        for (int i = 0; i < getPMS().Length; i++)
        {
            getPMS()[i].SendEvent("CartoonMenuMoveIn");
        }
    }

    public void SkinStorePlayMoveOutAnimation()
    {
        for (int i = 0; i < getSkinStorePMS().Length; i++)
        {
            getSkinStorePMS()[i].SendEvent("SkinStoreMoveOut");
        }
    }

    public void SkinStorePlayMoveInAnimation()
    {
        for (int i = 0; i < getSkinStorePMS().Length; i++)
        {
            getSkinStorePMS()[i].SendEvent("SkinStoreMoveIn");
        }
    }

    PlayMakerFSM[] getPMS()
    {
        // Searches again while the cache is empty, so FSMs added later are still found.
        if (pms == null || pms.Length == 0)
        {         
            pms = this.GetComponentsInChildren<PlayMakerFSM>();
        }
          
        if (instance != null)
        {
            return pms;
        }
        return null;
    }

    PlayMakerFSM[] getSkinStorePMS()
    {
        if (skinStorePms == null || skinStorePms.Length == 0)
        {
            // SkinStoreCanvas must be assigned before any skin store animation is played.
            skinStorePms = SkinStoreCanvas.GetComponentsInChildren<PlayMakerFSM>();
        }

        if (instance != null)
        {
            return skinStorePms;
        }
        return null;
    }

}
