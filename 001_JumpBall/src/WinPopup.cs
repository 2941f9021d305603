/*
 * A result popup that fills six text fields with rank, weight, kills, deaths, reward and win
 * description, then opens with cancel and confirm actions. Each overload fills the same fields;
 * they differ only in the actions passed to OpenWithActions.
 */
using System;
using Honeti;
using JumpBall.Http;
using JumpBall.Http.User;
using UnityEngine;
using UnityEngine.UI;

public class WinPopup : CustomPopup
{
	public GameObject BRank;
	public GameObject Weight;
	public GameObject Kill;
	public GameObject Die;
	public GameObject Reward;
	public GameObject WinDesc;
	
	/// <summary>
	/// The cancel action is also used as the confirm action, so either button runs it.
	/// </summary>
	public void OpenWithData (string rankStr, string wStr, string killStr, string dieStr, string reStr, string winStr, Action cancelAction)
	{
		Text rank = BRank.GetComponent<Text> ();
		Text w = Weight.GetComponent<Text> ();
		Text k = Kill.GetComponent<Text> ();
		Text d = Die.GetComponent<Text> ();
		Text re = Reward.GetComponent<Text> ();
		Text win = WinDesc.GetComponent<Text> ();

		rank.text = rankStr; 
		w.text = wStr;
		k.text = killStr;
		d.text = dieStr;
		re.text = reStr;
		win.text = winStr;

		checkForDailyLimit ();

        OpenWithActions(cancelAction, cancelAction);
	}

	/// <summary>
	/// Same as the overload above, except that cancel and confirm get separate actions.
	/// </summary>
	public void OpenWithData (string rankStr, string wStr, string killStr, string dieStr, string reStr, string winStr, Action cancelAction, Action confirmAction)
	{
		Text rank = BRank.GetComponent<Text> ();
		Text w = Weight.GetComponent<Text> ();
		Text k = Kill.GetComponent<Text> ();
		Text d = Die.GetComponent<Text> ();
		Text re = Reward.GetComponent<Text> ();
		Text win = WinDesc.GetComponent<Text> ();
		
		rank.text = rankStr; 
		w.text = wStr;
		d.text = dieStr;
		k.text = killStr;
		re.text = reStr;
		win.text = winStr;

		checkForDailyLimit ();

        OpenWithActions(cancelAction, confirmAction);
	}

	/// <summary>
	/// Compares the reward text to the string -1, so it has to run after the reward field is set.
	/// </summary>
	private void checkForDailyLimit(){
		Text rew = Reward.GetComponent<Text> ();
		if (rew.text.Equals ("-1")) {
		}

	}

}
