using UnityEngine;
using UnityEngine.UI;

public class BtnTextDownController : MonoBehaviour
{
    public Text mBtnText;
    public ButtonClickTriggerListener mBtnCTL;
    // Start is called before the first frame update
    void Start()
    {
        if (mBtnCTL != null && mBtnText != null) {
            // Moves the text of child index 6 down by a set amount when the button is pressed; it
            // only runs when both references are set.
            mBtnCTL.setChildTextViwe(6);        //index是6的孩子会被强制往下移动指定单位
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
