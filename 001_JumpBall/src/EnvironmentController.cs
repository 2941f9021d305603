using UnityEngine;

public class EnvironmentController : MonoBehaviour {

	// Use this for initialization
	void Start () {
        // Always hidden at Start, so the check below has no further effect.
        this.gameObject.SetActive(false);

        if (ChinaPublish.IsChinaPublish)
        {
            this.gameObject.SetActive(false);
        }
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
