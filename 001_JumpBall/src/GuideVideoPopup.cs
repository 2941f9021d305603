/*
 * Steps through guide pages between the start and end indices given to onOpen; each page has a
 * localized title, a description and a video. Two AVPro MediaPlayers take turns: on each switch,
 * one is shown and played while the other preloads the next page's video. The Next button comes
 * back 0.4 seconds later with a scale-in tween. Each Next press reports how long the previous page
 * played. Reaching the end index closes the popup and runs the finished callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using RenderHeads.Media.AVProVideo;

public class GuideVideoPopup : CustomPopup
{
	
	private System.Action mCancelAction;
	public Text mInfoText;
	public Text mTitleText;
	public Button mNextBtn;
	public MediaPlayer mMediaPlayer;
	public MediaPlayer mLoadingMediaPlayer;
	public DisplayUGUI mDisplayUGUI;
	
	private static string[] VIDEO_PATH = {
												"guide_video/guide_video_1.mp4",
												"guide_video/guide_video_2.mp4",
												"guide_video/guide_video_3.mp4",
												"guide_video/guide_video_4.mp4",
												"guide_video/guide_video_5.mp4"
											};
	private static string[] GUIDE_TITLES = {
												"GUIDE_VIDEO_TIL_1",
												"GUIDE_VIDEO_TIL_2",
												"GUIDE_VIDEO_TIL_3",
												"GUIDE_VIDEO_TIL_4",
												"GUIDE_VIDEO_TIL_5"
											};

	private static string[] GUIDE_DESCS = {
												"GUIDE_VIDEO_DEC_1",
												"GUIDE_VIDEO_DEC_2",
												"GUIDE_VIDEO_DEC_3",
												"GUIDE_VIDEO_DEC_4",
												"GUIDE_VIDEO_DEC_5"
											};

	System.Action mFinishedAction;
	private int mCurGuideFlag;
	/// <summary>
	/// Timestamp of the current video's start; 0 means no video has started, so the first call
	/// sends no report.
	/// </summary>
	private long mVideoStartPlaySeconds = 0;

	private const int GUIDE_PAGE_NUM = 5;
	private int mPlayEnd;

    public Button mCloseBtn;
    /// <summary>
    /// Never reset, so finishedAction runs at most once for the life of this component.
    /// </summary>
    bool isCalledFinishedAction = false;

    public void onOpen (System.Action cancelAction, System.Action finishedAction, int start, int end)
	{
		mCancelAction = cancelAction;
		mFinishedAction = finishedAction;
		mPlayEnd = end;
		mCurGuideFlag = start;

		loadPlayer1Video ();
		
		onNextVideoGuide ();

		// The close button shows only when the range covers all five pages, for example start 0
		// and end 5.
		mCloseBtn.gameObject.SetActive (end - start == GUIDE_PAGE_NUM);
        Open ();
	}

	public void onNextVideoGuide ()
	{
		if (mVideoStartPlaySeconds > 0) {
            var report = EventRepotController.getUnRelateGameReportDicBase();
            report["T"] = DateUtil.getTimeStamp(true, true) - mVideoStartPlaySeconds;
            report["I"] = mCurGuideFlag + 1;
			DortevoReport.Send (EventTag.BEGINNER_VIDEO, report);
		}
		// With start 0 and end 5, onOpen shows page 0 and sets the flag to 1; each press then
		// shows pages 1 to 4 in turn, and the press on page 4 finds the flag at 5 and closes.
		if (mCurGuideFlag == mPlayEnd) {
			Close ();
			if (mFinishedAction != null && !isCalledFinishedAction) {
                isCalledFinishedAction = true;
				mFinishedAction ();
			}
			return;
		}
		onSwitchNext ();
		mCurGuideFlag++;
	}

	public void onExiteVideoGuide ()
	{
		Close ();
		if (mCancelAction != null) {
			mCancelAction ();
		}
	}

	private void onSwitchNext ()
	{
		// Keeps the title and description arrays from being read past their fifth entry.
		if (mCurGuideFlag >= GUIDE_PAGE_NUM) {
			return;
		}
		activeNextBtn (false);
		swapAndPlay ();

		mInfoText.text = Honeti.I18N.instance.getValue ("^" + GUIDE_DESCS [mCurGuideFlag]);
		mTitleText.text = Honeti.I18N.instance.getValue ("^" + GUIDE_TITLES [mCurGuideFlag]);

		Invoke ("visibleNextBtn", 0.4f);
	}

	private void activeNextBtn (bool active)
	{
		mNextBtn.gameObject.SetActive (active);
	}

	private void visibleNextBtn ()
	{
		// ScaleFrom zero over 0.4 seconds grows the button from nothing to its set scale.
		Hashtable btnHashTable = new Hashtable ();
		btnHashTable.Add ("time", 0.4f);
		btnHashTable.Add ("loopType", "none");
		btnHashTable.Add ("scale", new Vector3 (0f, 0f, 0f));
		iTween.ScaleFrom (mNextBtn.gameObject, btnHashTable);

		activeNextBtn (true);
	}

	private void swapAndPlay ()
	{

		// On an even page, the loading player preloads the next video while mMediaPlayer, loaded
		// one step earlier, plays; on an odd page they swap roles. Page 0 plays path 0 while path
		// 1 loads, and page 1 plays path 1 while path 2 loads.
		if (mCurGuideFlag % 2 == 0) {
			loadPlayer2Video ();
		} else if (mCurGuideFlag % 2 != 0) {
			loadPlayer1Video ();
		}

		mDisplayUGUI.CurrentMediaPlayer = mCurGuideFlag % 2 == 0 ? mMediaPlayer : mLoadingMediaPlayer;

		mDisplayUGUI.CurrentMediaPlayer.Control.Play ();
		
		mVideoStartPlaySeconds = DateUtil.getTimeStamp (true, true);
	}

	private void loadPlayer1Video ()
	{
		// mMediaPlayer gets the even-numbered videos: page 0 loads video 0, pages 1 and 2 load
		// video 2, and pages 3 and 4 load video 4.
		int path = 0;
		switch (mCurGuideFlag) {
			case 0:
				path = 0;
				break;
			case 1:
			case 2:
				path = 2;
				break;
			case 3:
			case 4:
				path = 4;
				break;
		}       
		mMediaPlayer.m_VideoPath = VIDEO_PATH [path];
		mMediaPlayer.OpenVideoFromFile (MediaPlayer.FileLocation.RelativeToPeristentDataFolder, mMediaPlayer.m_VideoPath, false);
	}

	private void loadPlayer2Video ()
	{
		// The loading player gets video 1 on page 0, video 3 on pages 1 and 2, and video 4 on
		// pages 3 and 4.
		if (mCurGuideFlag < GUIDE_PAGE_NUM) {
			int path = 0;
			switch (mCurGuideFlag) {
				case 0:
					path = 1;
					break;
				case 1:
				case 2:
					path = 3;
					break;
				case 3:
				case 4:
					path = 4;
					break;
			}
			mLoadingMediaPlayer.m_VideoPath = VIDEO_PATH [path];
			mLoadingMediaPlayer.OpenVideoFromFile (MediaPlayer.FileLocation.RelativeToPeristentDataFolder, mLoadingMediaPlayer.m_VideoPath, false);
		}
	}
}
