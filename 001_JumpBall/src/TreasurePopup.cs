/*
 * Puts the treasure coin amount into the Coin text, then opens the popup with the given confirm
 * action.
 */
using System;
using Honeti;
using JumpBall.Http;
using UnityEngine;
using UnityEngine.UI;

public class TreasurePopup : CustomPopup
{
	public GameObject Coin;
	
	public void OpenWithData (string coinStr, Action confirmAction)
	{
		Text coin = Coin.GetComponent<Text> ();

		coin.text = coinStr;

        OpenWithAction(confirmAction);
    }
}
