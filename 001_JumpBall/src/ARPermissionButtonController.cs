/*
 * Shows one permission row's state. When allowed, the enable button is hidden, the flag shown and
 * the big button made non-interactive. When not allowed, the reverse happens, and any unassigned
 * reference is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARPermissionButtonController : MonoBehaviour
{
    public GameObject mEnableButtonObj;
    public GameObject mFlagObj;
    public Button mBigButton;

    void Start ()
    {

    }

    void Update ()
    {

    }

    public void TogglePermission (bool allow)
    {
        if (mEnableButtonObj != null) {
            mEnableButtonObj.SetActive (!allow);
        }

        if (mFlagObj != null) {
            mFlagObj.SetActive (allow);
        }

        if (mBigButton != null) {
            mBigButton.interactable = !allow;
        }
    }
}
