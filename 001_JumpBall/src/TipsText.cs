/*
 * Shows a localized heading followed by one tip from a shuffled list, cycling through the tips.
 * ChangeTips shows one tip and waits ChangeTime. With isLoop it repeats by yielding itself;
 * otherwise it returns, so a caller can run a single tip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Honeti;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.Networking;


public class TipsText : MonoBehaviour
{
    public Text tipsText;
    public string TipsKey;
    public List<string> TipsContentKey;
    public float ChangeTime;
    public bool isAutoStart = false;
    int index;


    WaitForSeconds waitChangeTime;
    // Use this for initialization
    void Start()
    {
        // Swaps each entry with one at a random index, so the tip order differs from run to run.
        for(int i = 0; i < TipsContentKey.Count; i++)
        {
            int random = UnityEngine.Random.Range(0, TipsContentKey.Count);
            var k = TipsContentKey[i];
            TipsContentKey[i] = TipsContentKey[random];
            TipsContentKey[random] = k;
        }
        waitChangeTime = new WaitForSeconds(ChangeTime);
        if (isAutoStart)
        {
            StartCoroutine(ChangeTips(true));
        }
    }


    public IEnumerator ChangeTips(bool isLoop=true)
    {
        string keyContent = I18N.instance.getValue(TipsKey);
        keyContent = keyContent.Trim();
        string tipsContent = I18N.instance.getValue(TipsContentKey[index]);
        // index wraps with the list size: with three keys it goes 0, 1, 2, 0. The list needs at
        // least one entry.
        index = (index + 1) % TipsContentKey.Count;
        tipsContent = tipsContent.Trim();
        tipsText.text = keyContent + tipsContent ;
        yield return waitChangeTime;
        if (isLoop)
        {
           yield return ChangeTips(true);
        }
    }
}
