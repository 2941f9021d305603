using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the text and image references for one lobby player cell.
/// </summary>
public class CreateRoomPlayerUIController : MonoBehaviour {
    public Image OwnerImage;
    public Text UserName;
    public Text NickName;
    public Image IconImage;
    public Image ColorImage;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    /// <summary>
    /// The crown image marks the room owner; only index 0 turns it on.
    /// </summary>
    public void UpdateOwnerUI(bool show) {
        OwnerImage.gameObject.SetActive(show);
    }

    public void UpdateColorUI(Color color) {
        ColorImage.color = color;
    }

}
