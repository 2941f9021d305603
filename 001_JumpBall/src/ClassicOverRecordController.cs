/*
 * Maps an integer count to a percentage through a piecewise linear curve, adds a small random
 * offset and writes the result with one decimal into the beatPercent text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClassicOverRecordController : MonoBehaviour
{
    public Text rank;
    public Text fweight;
    public Text fkill;
    public Text beatPercent;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    public void updateBeatPercentage(int cSizeNum) 
    {

        float beatPer;

        // Example: 30 gives 0.006 × 30 − 0.10 = 0.08, so 8 before the offset. The fraction is
        // capped at 0.99.
        if (cSizeNum <= 10)
            beatPer = 0.005f * cSizeNum;
        else if (10 < cSizeNum && cSizeNum <= 50)
            beatPer = 0.006f * cSizeNum - 0.10f;
        else if (50 < cSizeNum && cSizeNum <= 100)
            beatPer = 0.50f;
        else if (100 < cSizeNum && cSizeNum <= 250)
            beatPer = 0.002f * cSizeNum + 0.30f;
        else if (250 < cSizeNum && cSizeNum <= 600)
            beatPer = 0.0004f * cSizeNum + 0.6929f;
        else
            beatPer = 0.00004166666f * cSizeNum + 0.925f;

        if (beatPer > 0.99f)
            beatPer = 0.99f;

        beatPer *= 100.00f;

        if (cSizeNum != 0)
        {
            // Range(0, 100) returns an integer from 0 to 99, so the offset lies between −2.5 and
            // 2.45. A count of 0 gets no offset and shows 0.0%.
            float rate = 5 * (UnityEngine.Random.Range(0, 100)) / 100f - 2.5f;
            beatPer += rate;
        }


        if (beatPer <= 0f)
            beatPer = 0f;

        if (beatPercent != null)
        {
            beatPercent.text = string.Format("{0}%", beatPer.ToString("f1"));
        }
    }
}
