/*
 * Shows the flag by activating it and scaling it to full size with an elastic ease over one
 * second. Hiding scales it to zero over one second and then deactivates it.
 */
using UnityEngine;
using System.Collections;

public class PlayTeamFlagController : MonoBehaviour
{
	void Start () {

	}

	public void PlayShowAnimation()
	{
		if (!gameObject.GetActive()) {
			gameObject.SetActive (true);
		}

		Hashtable props = new Hashtable();

		props.Add("scale", new Vector3(1, 1, 1));
		props.Add("time", 1f);
		props.Add("easeType", iTween.EaseType.easeOutElastic);
		iTween.ScaleTo(gameObject, props);
	}

	public void HiddenWithAnimation()
	{
		Hashtable props = new Hashtable();

		props.Add("scale", new Vector3(0, 0, 0));
		props.Add("time", 1f);
		props.Add("easeType", iTween.EaseType.easeOutElastic);
		iTween.ScaleTo(gameObject, props);

		// Deactivation waits the same 1 second the scale tween takes.
		Invoke ("DisableActive", 1f);
	}

	void DisableActive() {
		gameObject.SetActive (false);
	}
}
