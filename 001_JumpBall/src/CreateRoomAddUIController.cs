using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds only a button reference set in the Inspector. It has no behaviour of its own.
/// </summary>
public class CreateRoomAddUIController : MonoBehaviour {

    public Button AddBtn;

    // Use this for initialization
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

}
