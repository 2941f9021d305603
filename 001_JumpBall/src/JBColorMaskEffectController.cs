/*
 * Drives a rain-camera overlay effect through a RainCameraController on the same object, with its
 * tint stored in StaticRain's overlay variables.
 */
using UnityEngine;

public class JBColorMaskEffectController : MonoBehaviour
{
	

	public static JBColorMaskEffectController Instance = null;

	private void Awake()
	{
		// Each Awake overwrites Instance, so the last component to wake is the one reached
		// statically.
		Instance = this;
	}

	RainCameraController _rainCamContrl;
	public StaticRainBehaviour StaticRain;

	public Color EffectColor
	{
		set { StaticRain.Variables.OverlayColor = value; }
		get { return StaticRain.Variables.OverlayColor; }
	}

	public Camera effectCamera;

	private void Start()
	{
		// Fetched in Start, so PlayEffect and the stop methods need Start to have run first.
		_rainCamContrl = GetComponent<RainCameraController>();
	}

	public void PlayEffect()
	{
		// The effect camera is switched on before playback starts.
		if(!effectCamera.enabled)
		{
			effectCamera.enabled = true;
		}

		_rainCamContrl.Play();
	}

	public void StopEffect()
	{
		_rainCamContrl.Stop();
	}

	public void StopStopImmidiate()
	{
		_rainCamContrl.StopImmidiate();
	}
}
