/*
 * Holds a loading progress value that other code sets through FillProgress and, every frame while
 * the loading panel is active, copies it into the progress image's fill amount; the panel's
 * visibility is switched from outside, and the tip string is only stored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class GameLoadingController : MonoBehaviour

{
    public Image PBLoadingProgress;
    public Text TextTip;
    public GameObject LoadingPanel;

    private float mLoadProgress;
    private string mTipStr;

    void Start()
    {
        mLoadProgress = 0f;
        mTipStr = string.Empty;
    }

    void Update()
    {
        if (LoadingPanel.GetActive())
        {
            PBLoadingProgress.fillAmount = mLoadProgress;
        }
    }

    public void FillProgress(float progress)
    {
        mLoadProgress = progress;
    }

    public float GetProgress()
    {
        return mLoadProgress;
    }

    public void SetTipText(string textStr)
    {
        mTipStr = textStr;
    }

    public void SetLoadingPanelVisiblity(bool show)
    {
        LoadingPanel.SetActive(show);
    }
}
