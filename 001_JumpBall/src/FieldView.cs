/*
 * Holds a camera above the local player's model and sets its field of view from the span of tiles
 * in view. The coroutine started by startFollow waits freezeStartup seconds. It then eases x and z
 * onto the player plus offset over moveSeconds and finally snaps to the exact target. Every Update
 * recomputes the field of view and the height h from the camera's current position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class FieldView : MonoBehaviour
{
	private static FieldView instance = null;
	public Camera myCamera;
	public Vector3 diffMyPlayerCamera = new Vector3 (0, 3, -0.6f);
	public Vector3 targetEularAngle = new Vector3 (70, 0, 0);
	public bool isFollow = true;
	public float moveSeconds = 0.8f;
	public float rotationCoefficient = 6f;
	private float timeStep = 0.002f;
	public float freezeStartup = 0.5f;
	public AnimationCurve smoothCurve = new AnimationCurve (new Keyframe (0, 0), new Keyframe (1, 1));
	public static FieldView Instance {
		get {
			return instance;
		}
	}

	void Awake ()
	{
		instance = this;
	}
	private Vector2 originalPos;
	private float step;

	private float h = 3;
	public bool isViewTiles = true;
	/// <summary>
	/// The y of diffMyPlayerCamera is ignored; height comes from h, which Update recomputes.
	/// </summary>
	public Vector3 DiffMyPlayerCamera {
		get {
			return new Vector3 (diffMyPlayerCamera.x, h, diffMyPlayerCamera.z);
		}
	}

	public void startFollow ()
	{
		StartCoroutine (follow ());
	}

	void Start ()
	{

	}

	IEnumerator follow ()
	{
		yield return new WaitForSeconds (freezeStartup);
		myCamera.transform.position = new Vector3 (0, GameController.Instance.MyPlayerMove.mModel.transform.position.y + h, 0);
		float timerCurrent = 0f;
		while (timerCurrent <= moveSeconds) {
			Vector3 targetPosition = GameController.Instance.MyPlayerMove.mModel.transform.position + DiffMyPlayerCamera;

			float x = Mathf.Lerp (myCamera.transform.position.x, targetPosition.x, smoothCurve.Evaluate (timerCurrent / moveSeconds));
			float z = Mathf.Lerp (myCamera.transform.position.z, targetPosition.z, smoothCurve.Evaluate (timerCurrent / moveSeconds));
			myCamera.transform.position = new Vector3 (x, targetPosition.y, z);
			timerCurrent += Time.deltaTime;
			yield return null;
		}
		myCamera.transform.position = GameController.Instance.MyPlayerMove.mModel.transform.position + DiffMyPlayerCamera;
	}

	void Update ()
	{
		if (isViewTiles) {

			// Adds the angles to z = -7.5 and z = 7.5 as seen from the camera, then 10 degrees,
			// capped at 40. For example, a camera at z 0 and height 3 gives 68.2 + 68.2 + 10 =
			// 146.4, which is capped to 40.
			float fov = Mathf.Rad2Deg * (Mathf.Atan (Mathf.Abs ((-7.5f - myCamera.transform.position.z) / myCamera.transform.position.y)) + Mathf.Atan (Mathf.Abs ((7.5f - myCamera.transform.position.z) / myCamera.transform.position.y)));
			fov += 10;

			if (fov > 40) {
				fov = 40;
			}
			float fovForH = fov * Mathf.Deg2Rad;
			// Height at which half the view angle spans 0.6 units: at the 40° cap, tan(20°) ≈
			// 0.364 gives h ≈ 1.65.
			h = 0.6f / Mathf.Tan (fovForH / 2);
			if (h < 0.3f) {
				h = 0.3f;
			}

			myCamera.transform.position = new Vector3 (myCamera.transform.position.x, GameController.Instance.MyPlayerMove.mModel.transform.position.y + h, myCamera.transform.position.z);
			myCamera.fieldOfView = fov;
		} else {
			myCamera.fieldOfView = 60;
		}
	}
}
