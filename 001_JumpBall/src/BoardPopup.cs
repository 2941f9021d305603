/*
 * Shows a board entry as either a text page or an image page, toggling TxtObj and ImgObj so only
 * one is visible. The image page takes its sprite from BoardDao.Url2Sprite by lowercased URL, or
 * else downloads it in a coroutine. Its button then acts on the stored entry's link type and
 * closes the popup. For the text page, the open method records the text's preferred height, and
 * Update later resizes the scroll content to fit, once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;

public class BoardPopup : CustomPopup
{
    public Text MainTitle;

	public GameObject TxtObj;
	public Text SubTxtTitle;
	public Text ContentTxt;
	public GameObject ContentHeightView;

	public GameObject ImgObj;
	public Text SubImgTitle;
	public UnityEngine.UI.Image mainImg;
	public BoardEntry mEntry;

    public GameObject mScaleGO;

    /// <summary>
    /// fixScrollViewH turns true after the single resize in Update; oldTextH stays 0 until the text
    /// variant opens, which keeps Update idle for image pages.
    /// </summary>
    bool fixScrollViewH = false;
    float oldTextH = 0;

	public void OpenWithData(string mainTitleStr, string subTitleStr, string contentStr)
	{
		ImgObj.SetActive (false);
		TxtObj.SetActive (true);

        MainTitle.text = mainTitleStr;
		ContentTxt.text = contentStr;

        if (UIAutoSize.IS_IPAD)
        {
            // Multiplies the current scale, so on iPad the content root ends at 77 percent of
            // whatever scale it had before this call.
            mScaleGO.transform.localScale *= 0.77f;
        }

        // A nonzero height here is what lets Update resize ContentHeightView on a later frame; a
        // preferred height of 0 leaves it unresized.
        oldTextH = ContentTxt.preferredHeight;

        this.OpenWithAction(null);
	}

	public void OpenWithData(string mainTitleStr, string subTitleStr, string imageUrlStr, BoardEntry entry)
	{
		TxtObj.SetActive (false);
		ImgObj.SetActive (true);

		MainTitle.text = mainTitleStr;
		SubImgTitle.text = subTitleStr;

		mEntry = entry;

        // Cache keys are lowercased URLs, so the lookup ignores case; on a hit the sprite is
        // assigned only if mainImg is active, and no download starts.
        if (BoardDao.Url2Sprite.ContainsKey(imageUrlStr.ToLower()))
        {
            if (mainImg.IsActive())
            {
                mainImg.sprite = BoardDao.Url2Sprite[imageUrlStr.ToLower()];
            }
        }
        else
        {
            StartCoroutine(LoadImage(imageUrlStr));
        }

        if (UIAutoSize.IS_IPAD)
        {
            mScaleGO.transform.localScale *= 0.77f;
        }

        this.OpenWithAction(null);
	}

    /// <summary>
    /// An empty URL skips the request; otherwise the request times out after 2 seconds, and the
    /// sprite is replaced only if mainImg is still active and no error was reported. The downloaded
    /// texture is not stored in BoardDao.Url2Sprite here.
    /// </summary>
    IEnumerator LoadImage(string url)
    {   
        if (url.Length > 0)
        {
            Debug.LogWarningFormat("{0},url={1}", Time.time, url);
            UnityWebRequest www = UnityWebRequest.GetTexture(url);
            www.timeout = 2;
            yield return www.Send();
            Debug.LogWarningFormat("{0},complete url={1}", Time.time, url);

            if (mainImg.IsActive() && !www.isError){
                Texture2D image = ((DownloadHandlerTexture)www.downloadHandler).texture;

                // The default Vector2 pivot is (0,0), the sprite's bottom-left corner.
                mainImg.sprite = Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), new Vector2());
            }
        }
    }

	/// <summary>
	/// mEntry is set only by the image overload; the three store link types all open the same
	/// store, any other type does nothing, and the popup is cancelled in every case.
	/// </summary>
	public void ImgBtDidClicked()
	{
		switch (mEntry.linkType) {
		case BoardLinkType.OpenUrl:
			Application.OpenURL (mEntry.link);
			break;
		case BoardLinkType.OpenSkin:
			CartoonMenuController.instance.openStore ();
			break;
		case BoardLinkType.OpenTile:
			CartoonMenuController.instance.openStore ();
			break;
		case BoardLinkType.OpenColor:
			CartoonMenuController.instance.openStore ();
			break;
		default:
			break;
		}

		this.Cancel ();
	}

    void Update()
    {
        if (!fixScrollViewH && oldTextH != 0)
        {
            RectTransform rt = ContentHeightView.GetComponent<RectTransform>();
            // Example: a preferred height of 400 gives the view a height of 490, leaving 90 units
            // beyond the text; the width is kept.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, ContentTxt.preferredHeight + 90);

            fixScrollViewH = true;
        }
    }
}
