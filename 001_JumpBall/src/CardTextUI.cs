using UnityEngine;

/// <summary>
/// A placeholder with no behaviour yet.
/// </summary>
public class CardTextUI : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
}
