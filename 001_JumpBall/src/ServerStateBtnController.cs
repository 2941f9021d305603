/*
 * Shows the chosen server region on a button label, read from PlayerPrefs. At start the label is
 * filled only when a server address flag has been stored as 1. updateUI can be called again later
 * to refresh the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerStateBtnController : MonoBehaviour
{

    public Text btnText;
    public Image btnImage;
    private int state;

    void Start()
    {
        int setState = PlayerPrefs.GetInt("uServerAddressSet", 0);
        if (setState == 1)
        {
            updateUI();
        }
    }


    void Update()
    {

    }

    public void updateUI()
    {
        state = PlayerPrefs.GetInt("SERVER_SELECTION_STATE", 0);
        switch (state)
        {
            case 1:
                updateText("Auto");
                break;
            case 2:
                updateText("Asia");
                break;
            case 3:
                updateText("U.S.");
                break;
            case 4:
                updateText("Europe");
                break;
            // Zero, a missing key and any unknown number all show Beijing.
            case 0:
            default:
                updateText("Beijing");
                break;
        }
    }

    private void updateText(string content)
    {
        if (btnText != null)
        {
            btnText.text = content;
        }
    }
}
