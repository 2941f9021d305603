/*
 * Shows a dialog by activating it and tweening its scale up from zero, then hides it by shrinking
 * it to zero and deactivating it. The mode passed to show picks whether hiding starts on a timer
 * or on a click.
 */
using UnityEngine;
using System.Collections;


public class ADCDDialog : MonoBehaviour {

	//--------------------------------------

	public enum HIDE_MODEL			{	AUTO, CLICK };
	ADCDDialog.HIDE_MODEL mHideModel;

	//--------------------------------------
	public void 
		show(ADCDDialog.HIDE_MODEL model = ADCDDialog.HIDE_MODEL.AUTO)	
	{

		this.mHideModel = model;

		gameObject.SetActive (true);
		// Scale is reset because animOut leaves it at zero, and ScaleFrom tweens from zero back to
		// this scale.
		transform.localScale = Vector3.one;

		animIn ();
		if (mHideModel == HIDE_MODEL.AUTO) {
			// Calls animOut by name after 3.8 seconds.
			Invoke("animOut", 3.8f);
		}
	}

	//--------------------------------------
	void 
		animIn()
	{
		Hashtable args = new Hashtable();
		args.Add("time", 0.4f);
		args.Add("loopType", "none");
		args.Add("scale", new Vector3(0,0,0));
		iTween.ScaleFrom(this.gameObject, args);
	}

	//--------------------------------------
	void 
		animOut()
	{
		if (!this.gameObject.GetActive()) {
			return;		
		}

		Hashtable args = new Hashtable();
		args.Add("time", 0.2f);
		args.Add("loopType", "none");
		args.Add("scale", new Vector3(0,0,0));
		args.Add("oncompletetarget", gameObject);
		// When the shrink finishes, iTween calls hide on this object.
		args.Add("oncomplete", "hide");
		iTween.ScaleTo(this.gameObject, args);
	}

	//--------------------------------------
	// called from scalign iTween call back. 		
	public void 
		hide() 
	{		this.gameObject.SetActive (false);	}

	//-----------------------------
	public void 
		onClickHide()
	{
		// In AUTO mode clicks are ignored.
		if (mHideModel == HIDE_MODEL.CLICK)
			animOut ();
	}


	//--------------------------------------

}
