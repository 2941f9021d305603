using UnityEngine;

public class PlayerEmojiController : MonoBehaviour {

    public GameObject EyeGo;
    public GameObject TargetGo;

	// Use this for initialization
	void Start () {
	    
	}

    // Update is called once per frame
    void Update()
    {
        // The eye is re-aimed only every 20th frame, which is three times a second at 60 fps.
        if (Time.frameCount % 20 == 0) {

            if (TargetGo != null) {

                EyeGo.transform.LookAt(TargetGo.transform.position);
            }
        }
	}
}
