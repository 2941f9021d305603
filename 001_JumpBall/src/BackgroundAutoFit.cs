/*
 * Screens wider than 16:9 keep this object's scale. Narrower screens scale x and y by (width × 750
 * / 1334) / height; for example, 1125×2436 gives about 0.26.
 */
using UnityEngine;

public class BackgroundAutoFit : MonoBehaviour {



    // Use this for initialization
    void Start () {


        float fFactor = (float)Screen.width / (float)Screen.height;

        if (fFactor > 1.7786666f)   //16 / 9 = 1.778666666667
        {
            return;
        }
       
        float var_Width = (float)Screen.width / 1334 * 750;
        float var_Factor = var_Width / (float)Screen.height;

        transform.localScale = new Vector3(var_Factor, var_Factor, 1f);

	}
}
