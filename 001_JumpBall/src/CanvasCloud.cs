/*
 * Publishes the most recently awakened instance through the static Instance property.
 */
using UnityEngine;

public class CanvasCloud : MonoBehaviour
{
	private static CanvasCloud instance = null;
	
	public static CanvasCloud Instance {
		get {
			return instance;
		}
	}

	void Awake ()
	{
		instance = this;
	}  
}
