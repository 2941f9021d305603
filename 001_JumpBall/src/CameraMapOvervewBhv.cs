/*
 * Forwards camera-move notifications to the PlayMakerFSM on the same object, and switches on the
 * game's cloud-start object. Start caches the FSM, so Reached and Reached2 rely on Start having
 * run, and Reached2 sends "UI_MOVEOUT" only for index 5.
 */
using UnityEngine;

public class CameraMapOvervewBhv : MonoBehaviour {
    private PlayMakerFSM fsm;
    
    public Camera overviewCamera;
    public CloudController cloudController;
    public GameObject BiggestBallWin;
    
	// Use this for initialization
	void Start () {
        fsm = GetComponent<PlayMakerFSM>();
	}
	
    public void Reached2(int i)
    {
        System.Console.WriteLine("OnCamMoveEnd " + i);
        Debug.Log("OnCamMoveEnd " + i);
        if (i == 5)
        {
            fsm.SendEvent("UI_MOVEOUT");
        }
    }
    public void Reached()
    {
        
        Debug.Log("OnCamMoveEnd ");
        fsm.SendEvent("UI_MOVEOUT");
    }

    public void CutCamera()
    {
        GameController.Instance.CloudStart.SetActive(true);
    }
}
