/*
 * Makes this object pulse by scaling it with iTween. Every 2 seconds Animate grows it to 1.2 over
 * 1 second and queues a second tween, delayed 1 second, back to 1. startAnime begins the repeat
 * from Start, and stopAnime cancels it.
 */
using System.Collections;
using UnityEngine;

public class ARScanGuide : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        startAnime();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void Animate()
    {
        Hashtable args = new Hashtable();
        args.Add("scale", new Vector3(1.2f, 1.2f, 1.2f));
        args.Add("time", 1f);
        args.Add("easetype", iTween.EaseType.linear);
        args.Add("loopType", "None");
        iTween.ScaleTo(gameObject, args);

        Hashtable args2 = new Hashtable();
        args2.Add("scale", new Vector3(1f, 1f, 1f));
        args2.Add("time", 1f);
        args2.Add("delay", 1f);
        args2.Add("easetype", iTween.EaseType.linear);
        args2.Add("loopType", "None");
        iTween.ScaleTo(gameObject, args2);
    }

    public void startAnime()
    {
        // The 2-second period equals the 1-second grow plus the 1-second shrink, so each cycle
        // ends as the next one starts.
        InvokeRepeating("Animate", 0.0f, 2f);
    }

    public void stopAnime()
    {
        CancelInvoke("Animate");
    }
}
