/*
 * A floating tip that sets its title, moves to local y 60 over 1.2 seconds, fades its text and
 * image over 0.8 seconds, and destroys itself at 2 seconds. The animation starts only when the
 * Title object has a Text component.
 */
using System.Collections;
using Honeti;
using JumpBall.Http.User;
using UnityEngine;
using UnityEngine.UI;

public class TipsPopup : MonoBehaviour
{
    public GameObject Title;
    public GameObject Image;

    void Start()
    {
		
    }
	
    // Update is called once per frame
    void Update()
    {
		
    }

    public void OpenWithData (string titleStr)
    {
        Text title = Title.GetComponent<Text> ();
        if (title != null) {
			title.text = titleStr;
			startAnimation ();
		}
    }

    private void startAnimation ()
    {
        Hashtable ht = new Hashtable ();
        ht.Add ("y", 60f);
        ht.Add ("islocal", true);
        ht.Add ("time", 1.2f);
        ht.Add ("delay", 0);
        ht.Add ("easetype", iTween.EaseType.easeOutQuad);
        ht.Add ("loopType", "None");
        iTween.MoveTo (gameObject, ht);
        // The fade starts as the move ends at 1.2 s and lasts 0.8 s, so it finishes at 2.0 s, when
        // the object is destroyed.
        Invoke ("fadeOut", 1.2f);
        Invoke ("destroyMe", 2.0f);
    }

    private void fadeOut ()
    {
        Text title = Title.GetComponent<Text> ();
        // With ignoreTimeScale false, the fade follows Time.timeScale, as the Invoke delays do.
        title.CrossFadeAlpha (0f, 0.8f, false);

        Image image = Image.GetComponent<Image> ();
        image.CrossFadeAlpha (0f, 0.8f, false);
    }

    public void destroyMe ()
    {
        Destroy (gameObject);
    }
}
