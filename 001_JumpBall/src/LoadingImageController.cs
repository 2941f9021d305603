using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class LoadingImageController : MonoBehaviour {

    // Use this for initialization
    void Start () {
        InvokeRepeating("animateOn", 0f, 0.1f);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    private void animateOn()
    {
        // Steps the spinner by 45° ten times a second, giving a stepped turn rather than smooth
        // rotation.
        this.transform.Rotate(new Vector3(0f,0f,45f));
    }
}
