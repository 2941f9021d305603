/*
 * Shows the start-up splash. Awake applies the inspector debug switches, and Start activates the
 * panel and runs FadeInOut. FadeInOut fades the fade-in images up, holds for m_stayDuration
 * seconds, fades the fade-out images down, then hides the panel and calls
 * LoadingManagerFill.SplashScreenHide so the loading screen can carry on. In the China publish
 * build, Start hides the panel and calls SplashScreenHide right away. Both fades share
 * m_timerCurrent and run one after the other.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
public class SplashScreen : MonoBehaviour
{
	public GameObject m_splashScreenPanel;
	public GameObject chinaPublishText;
	public List<Image> m_fadeOutImages;
	public List<Image> m_fadeInImages;
    public float m_fadeDuration = 0.5f;
    public bool deletePlayPrefs = false;
    public bool deleteCache = false;
    public bool closeGuide = false;
	public float m_stayDuration = 3;
	public AnimationCurve m_smoothCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
	public bool logEnable=true;
	float m_timerCurrent = 0;
    private readonly WaitForSeconds m_skipFrame=new WaitForSeconds(0.01f);

	void Awake(){
        // logEnable turns Unity logging on or off for the whole app.
        Debug.logger.logEnabled = logEnable;
        // Preferences are deleted before the guide phase is written, so the value set by
        // closeGuide survives deletePlayPrefs.
        if (deletePlayPrefs)
        {
            PlayerPrefs.DeleteAll();

        }
        if (deleteCache)
        {
            // CleanCache returns false while the cache is in use, and the cache is then left as it
            // is.
            if (Caching.CleanCache())
            {
                Debug.Log("Successfully cleaned the cache.");
            }
            else {
                Debug.Log("Cache is being used.");
            }
        }

        if (closeGuide)
        {
            PlayerPrefs.SetInt("BeginnersGuidePhase", 3);
        }
	}
	void Start(){
        bool isNeedShowSplashScreen = true;
        Debug.Log("!!!!!!!!!!!!!isNeedShowSplashScreen");
        if (isNeedShowSplashScreen)
        {
            if (m_fadeOutImages != null)
            {
                Debug.Log("!!!!!!!!!!!!!m_splashScreenPanel");
                m_splashScreenPanel.SetActive(true);
                StartCoroutine(FadeInOut());
            }
            else
            {
                Debug.LogWarning("Please set TargetImage in the Inspector before trying this.");
            }
        }
		if(ChinaPublish.IsChinaPublish){
			m_splashScreenPanel.SetActive (false);
			LoadingManagerFill.Instance.SplashScreenHide ();
		}

		if (ChinaPublish.IsChinaPublish)
		{
			chinaPublishText.gameObject.SetActive(true);
		}
	}


	/// <summary>
	/// FadeIn and FadeOut run in sequence with the wait between them, because both reset and
	/// advance the same m_timerCurrent.
	/// </summary>
	IEnumerator FadeInOut(){
        float start = 0f;
        float end = 1f;
        Debug.Log("!!!!!!!!!!!!!FadeInOut");
        yield return StartCoroutine(FadeIn(start,end));
        yield return new WaitForSeconds(m_stayDuration);
		yield return StartCoroutine(FadeOut(end, start));

		m_splashScreenPanel.SetActive (false);
		LoadingManagerFill.Instance.SplashScreenHide ();

    }

	/// <summary>
	/// Only alpha changes and rgb is kept. Example: a duration of 0.5, 0.25 elapsed, the linear
	/// curve, start 1 and end 0 give alpha 0.5. yield return 0 waits one frame.
	/// </summary>
	IEnumerator FadeOut(float start,float end){
		m_timerCurrent = 0;
        while (m_timerCurrent <= m_fadeDuration)
        {
            m_timerCurrent += Time.deltaTime;
            for (int i = 0; i < m_fadeOutImages.Count; i++)
            {

                var o = m_fadeOutImages[i].color;
                m_fadeOutImages[i].color = new Color(o.r, o.g, o.b, Mathf.Lerp(start, end, m_smoothCurve.Evaluate(m_timerCurrent / m_fadeDuration)));
            }
            yield return 0;
        }
	}

	IEnumerator FadeIn(float start,float end){
		m_timerCurrent = 0;
		while (m_timerCurrent <= m_fadeDuration){
			m_timerCurrent += Time.deltaTime;
			for (int i = 0; i < m_fadeInImages.Count; i++)
			{

				var o = m_fadeInImages[i].color;
				m_fadeInImages[i].color = new Color(o.r, o.g, o.b, Mathf.Lerp(start, end, m_smoothCurve.Evaluate(m_timerCurrent / m_fadeDuration)));
			}
			yield return 0;
		}
	}

}
