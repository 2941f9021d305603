/*
 * Runs the cloud panel that covers the scene at the start. Start hides the panel in AR mode.
 * OnMoveInComplete swaps the overview camera for the player camera, then RealPlayOut starts the
 * cloud's "out" animation. RealPlayOut chains two timers: the free-fall sound plays 0.5 s later,
 * and the music fade ends 1.833 s after that. Until that second timer fires, FixedUpdate lowers
 * the background music volume by 0.01 each physics step.
 */
using UnityEngine;

public class CloudController : MonoBehaviour
{
	private static CloudController instance = null;


	public static CloudController Instance {
		get {
			return instance;
		}
	}
	void Awake ()
	{
		instance = this;
	}  
	public float waitSeconds;
	public GameObject cloud;
	public Animator cloudAnimator;

	void Start ()
	{
		if (NetworkManager.Instance != null && NetworkManager.Instance.isARMode) {
			cloud.SetActive (false);
		} else {
			cloud.SetActive (true);
		}
	}

	public void ChangeParentToMain ()
	{
		transform.parent = GameController.Instance.CanvasMain.transform;
	}

	public void RealPlayOut ()
	{
		cloudAnimator.SetInteger ("out", 1);
		// Invoke looks up methods by their name string, so renaming playFreeFallSound or
		// stopVolumeDown silently breaks this chain.
		Invoke ("playFreeFallSound", 0.5f);
	}

	public void playFreeFallSound ()
	{
		AudioManager.instance.playGameAudioWithName("Freefall", true);
		Invoke ("stopVolumeDown", 1.833f);
	}

	public void SetPanelDeactive ()
	{
		cloud.SetActive (false);
	}

	public void PlayOut ()
	{
		if (!NetworkManager.Instance.isARMode) {
			RealPlayOut ();
		}
	}

	public void OnMoveInComplete ()
	{
		Debug.Log ("OnMoveInComplete");
		GameController.Instance.setControllAreaVisiblityInStart (true);
		GameController.Instance.OverviewCamera.gameObject.SetActive (false);
		GameController.Instance.MyPlayerMove.PlayerCamera.gameObject.SetActive (true);
		GameController.Instance.MyPlayerMove.PlayerCamera.enabled = true;
		GameController.Instance.MyPlayerMove.PlayerCamera.tag = "MainCamera";
		GameController.Instance.BiggestBallWin.SetActive (false);

		Instance.RealPlayOut ();
	}

	void stopVolumeDown ()
	{
		volumeDowning = false;
	}

	private bool volumeDowning = true;
	void FixedUpdate()
	{
		if (volumeDowning) {
			AudioManager.instance.bgmVolumeDown (0.01f);
		}
	}
}
