using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The end-of-match view captured for sharing: it shows the rank, and OnScreenCapOnly writes the
/// capture to END_CAPTURE_PATH and then calls back. Nothing is drawn headless, so the capture is a
/// blank 1x1 PNG.
/// </summary>
public class EndMatchScreenCap : MonoBehaviour
{
    private const string BLANK_PNG = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

    public static string END_CAPTURE_PATH
    {
        get { return Path.Combine(Application.persistentDataPath, "EndMatchCapture.png"); }
    }

    public Text RankText;

    public int Rank
    {
        set { RankText.text = value.ToString(); }
    }

    public void OnScreenCapOnly(Action onCaptured)
    {
        File.WriteAllBytes(END_CAPTURE_PATH, Convert.FromBase64String(BLANK_PNG));
        onCaptured();
    }
}
