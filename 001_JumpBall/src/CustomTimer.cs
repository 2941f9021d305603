using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One-time and repeating timers on the frame loop for the master's ServerPlugin. Each timer is a
/// coroutine on a hidden object of the match scene, so leaving the match ends them; the returned
/// handle stops it.
/// </summary>
public class CustomTimer : MonoBehaviour
{
    private static CustomTimer instance;
    public static CustomTimer Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("CustomTimer");
                instance = go.AddComponent<CustomTimer>();
            }
            return instance;
        }
    }

    public object CreateOneTimeTimer(Action callback, float dueSec)
    {
        return StartCoroutine(Run(callback, dueSec, -1f));
    }

    /// <summary>
    /// The callback first runs after dueSec, then every intervalSec (0: every frame) until stopped.
    /// </summary>
    public object CreateTimer(Action callback, float dueSec, float intervalSec)
    {
        return StartCoroutine(Run(callback, dueSec, intervalSec));
    }

    public void StopTimer(object timer)
    {
        if (timer != null)
        {
            StopCoroutine((Coroutine)timer);
        }
    }

    private IEnumerator Run(Action callback, float dueSec, float intervalSec)
    {
        yield return new WaitForSeconds(dueSec);
        callback();
        while (intervalSec >= 0f)
        {
            yield return intervalSec > 0f ? new WaitForSeconds(intervalSec) : null;
            callback();
        }
    }
}
