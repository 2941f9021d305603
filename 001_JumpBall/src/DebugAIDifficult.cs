/*
 * Shows the difficult value of the first ServerPlugin found in the scene in a UI Text each frame.
 * The lookup is cached once it succeeds, and while no plugin exists the text is left unchanged.
 */
using UnityEngine;
using JumpBall.Master;
using UnityEngine.UI;

public class DebugAIDifficult : MonoBehaviour
{
	public Text debugText;

	private JumpBall.Master.ServerPlugin serverPlugin;
	private JumpBall.Master.ServerPlugin ServerPlugin {
		get {
			if (serverPlugin == null) {
				serverPlugin = GameObject.FindObjectOfType<JumpBall.Master.ServerPlugin> ();
			}

			return serverPlugin;
		}
	}
	   
	void Start ()
	{
	
	}
	
	void Update ()
	{
		if (ServerPlugin != null) {
			debugText.text = ServerPlugin.GlobalSensorManager.deadInfoSensor.difficult.ToString ();
		}

			
	}
}
