using UnityEngine;

/// <summary>
/// Holds a ball reference and an unused offset; Start and Update are empty.
/// </summary>
public class GameOverCrownAnimationController : MonoBehaviour {
	public GameObject ball;
	Vector3 offPosition; 
    
	// Use this for initialization
	void Start () {
    }
	
	// Update is called once per frame
	void Update () {
	}
}
