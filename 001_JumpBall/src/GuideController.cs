using UnityEngine;

/// <summary>
/// The tutorial in the match scene, on when the room's "Mode" is "guide". Its graph: "ArvinDidLoad"
/// starts Act1 (jumping locked: move the ball for 2 s), then Act2 (moving locked: jump), then Act3
/// (beans highlighted: eat one), then Done.
/// </summary>
public class GuideController : MonoBehaviour
{
    public static bool NeedGuide;
    public static GuideController Instance;

    public PlayMakerFSM Fsm;

    private float movedSeconds;

    void Awake()
    {
        Instance = this;

        if (Fsm == null)
        {
            Fsm = gameObject.AddComponent<PlayMakerFSM>();
        }
        Fsm.Transitions.Clear();
        Fsm.AddTransition(null, "ArvinDidLoad", "Act1");
        Fsm.AddTransition("Act1", "Next", "Act2");
        Fsm.AddTransition("Act2", "Next", "Act3");
        Fsm.AddTransition("Act3", "Next", "Done");
    }

    // The room is entered once the scene is loaded (NetworkManager's graph).
    void OnJoinedRoom()
    {
        NeedGuide = "guide".Equals(PhotonNetwork.room.CustomProperties["Mode"]);
    }

    void Update()
    {
        if (!NeedGuide || !GameController.Instance.IsInitFinished)
        {
            return;
        }
        ParticipantBase me = GameController.Instance.MyPlayerMove;
        string act = Fsm.ActiveStateName;
        if (act == "Act1" && me.Fsm.ActiveStateName == "MOVE")
        {
            movedSeconds += Time.deltaTime;
        }
        if ((act == "Act1" && movedSeconds >= 2f) || (act == "Act2" && me.Fsm.ActiveStateName == "JUMP") || (act == "Act3" && me.pickUpCount > 0))
        {
            Fsm.SendEvent("Next");
        }
    }
}
