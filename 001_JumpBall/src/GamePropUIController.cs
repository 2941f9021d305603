/*
 * Registers itself as a static instance in Awake and lets callers try the firework prop, starting
 * its cooldown only when the prop reports it can be used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GamePropUIController : MonoBehaviour
{

	public PropFireWork mPropFireWork;

	bool mIsFireWorkToastShow = false;

	public static GamePropUIController Instance;

	void Awake ()
	{
		Instance = this;
	}

	private void setIsFireWorkToastShowFlag ()
	{
		mIsFireWorkToastShow = false;
	}

	public bool useFireWorkProp ()
	{ 
		bool useResult = mPropFireWork.canUseFireWork ();
		if (useResult) {
			mPropFireWork.doCDLoading ();
		} else {
		}
		return useResult;
	}

}
