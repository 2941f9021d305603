/*
 * Drives the in-game top HUD. A level label follows the player's screen position once the game is
 * loaded, and kill, experience and level displays are refreshed on request. SetGameTimeUI stores
 * the game's end time and starts a once-a-second tick that updates the countdown, shows target
 * boards, plays last-five-seconds voice clips and switches to fast music; mTime is the state the
 * tick and the crown broadcast share. Multi-kill voices and a crown banner with overlapping hide
 * timers are also handled here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameTopUIController : MonoBehaviour
{
    //Level UI
    public GameObject levelUI;
    public Text nameText;
    private RectTransform levelUIRT;
    public static GameTopUIController Instance = null;

    public Image pbExperienceImage;
    public Text textLevel;
    public Text timeText;
    public Text killText;

    public GameObject amazingTimePanel;
    public GameObject firstTargetBoard;
    public GameObject secondTargetBoard;
    public GameObject crownBroadcast;
    public Text amazingTimeText;
    public Text crownBroadcastText;
    bool playingFastBgm = false;
    bool played5 = false;
    bool played4 = false;
    bool played3 = false;
    bool played2 = false;
    bool played1 = false;
    int crownCastCount;
    string lastCrownCastPlayerName;

    private int mTime;
    private int mGameEndTime;

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        if (levelUI != null)
        {
            levelUIRT = levelUI.GetComponent<RectTransform>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (levelUIRT != null && GameController.Instance.IsInitFinished && GameController.Instance.MyPlayer != null)
        {
            // Places the label below the model by half the player's world height plus 0.55 units,
            // converted to screen space.
            Vector2 pos = Camera.main.WorldToScreenPoint(GameController.Instance.MyPlayerMove.mModel.transform.position + Vector3.down * (GameController.Instance.MyPlayer.transform.lossyScale.y / 2 + 0.55f));
            levelUIRT.position = pos;
        }
    }

    public void UpdateKillUI()
    {
        ParticipantBase participant = GameController.Instance.MyPlayerMove;
        killText.text = participant.KilledCount.ToString();
    }

    public void UpdateExperienceUI()
    {
        ParticipantBase participant = GameController.Instance.MyPlayerMove;
        if (pbExperienceImage != null)
            pbExperienceImage.fillAmount = participant.CurrentLevelPickUpCount / participant.CurrentLevelUpNeedCount;
    }

    public void UpdateLevelUI()
    {
        textLevel.GetComponent<Text>().text = (GameController.Instance.MyPlayerMove.Level + 1).ToString();
    }

    public void SetGameTimeUI(int gameEndTime)
    {
        mGameEndTime =  gameEndTime;
        // Server timestamps are in milliseconds; integer division truncates, so 125500 ms left
        // gives 125 s, shown as "02:05".
        mTime = (mGameEndTime - PhotonNetwork.ServerTimestamp) / 1000;
        timeText.GetComponent<Text>().text = formatTime(mTime);
        // The first tick runs one second after this call, then every second.
        InvokeRepeating("UpdateTimeUI", 1f, 1f);
    }

    private void UpdateTimeUI()
    {
        if (NetworkManager.Instance.isOfflineMode())
        {
            // Offline there is no server clock, so the counter is decremented locally; online it
            // is recomputed from the server time.
            mTime--;
        }
        else
        {
            mTime = (mGameEndTime - PhotonNetwork.ServerTimestamp) / 1000;
        }

        // The first board shows while 340 or more seconds remain, the second at 30 or fewer.
        if (mTime >= 340)
        {
            firstTargetBoard.SetActive(true);
        }
        else
        {
            firstTargetBoard.SetActive(false);
        }
        if (mTime <= 30)
        {
            secondTargetBoard.SetActive(true);
        }
        else
        {
            secondTargetBoard.SetActive(false);
        }
        timeText.GetComponent<Text>().text = formatTime(mTime);
        if (mTime <= 5 && mTime >= 0)
        {
            UpdateAmazingTimeUI();
        }

        if (mTime <= 0)
        {
            // CancelInvoke stops every pending Invoke on this component, including the repeating
            // tick, a pending crown hide and a pending fast-music switch.
            CancelInvoke();
            amazingTimePanel.SetActive(false);
        }

        // Runs once: stops the music, plays a transition clip, then switches to the fast track
        // 0.757 s later.
        if (mTime < DebugConfigController.fastBgmTime && playingFastBgm == false)
        {
            playingFastBgm = true;

            AudioManager.instance.switchBGM(-1);

            AudioManager.instance.playGameAudioWithName("24_musictrans", true);

            Invoke("playFastBGM", 0.757f);
        }
    }

    private string formatTime(int dTime)
    {
        int min = dTime / 60;
        int sec = dTime % 60;
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.AppendFormat("{0}:{1}", min.ToString().PadLeft(2, '0'), sec.ToString().PadLeft(2, '0'));
        return builder.ToString();
    }

    private void UpdateAmazingTimeUI()
    {
        if (amazingTimePanel.GetActive() == false)
        {
            amazingTimePanel.SetActive(true);
        }
        // Each second from 5 to 1 plays its clip once and lowers the music by 0.19; at 0 only the
        // text changes. The played flags are not reset, so each clip plays once per component
        // lifetime.
        if (4 < mTime && mTime <= 5 && played5 == false)
        {

            AudioManager.instance.playGameAudioWithName("25_cd5", true);
            AudioManager.instance.bgmVolumeDown(0.19f);
            played5 = true;
        }
        else if (3 < mTime && mTime <= 4 && played4 == false)
        {
            AudioManager.instance.playGameAudioWithName("26_cd4", true);
            AudioManager.instance.bgmVolumeDown(0.19f);
            played4 = true;
        }
        else if (2 < mTime && mTime <= 3 && played3 == false)
        {
            AudioManager.instance.playGameAudioWithName("27_cd3", true);
            AudioManager.instance.bgmVolumeDown(0.19f);
            played3 = true;
        }
        else if (1 < mTime && mTime <= 2 && played2 == false)
        {
            AudioManager.instance.playGameAudioWithName("28_cd2", true);
            AudioManager.instance.bgmVolumeDown(0.19f);
            played2 = true;
        }
        else if (0 < mTime && mTime <= 1 && played1 == false)
        {
            AudioManager.instance.playGameAudioWithName("29_cd1", true);
            AudioManager.instance.bgmVolumeDown(0.19f);
            played1 = true;
        }
        amazingTimeText.text = mTime.ToString();
    }

    void playFastBGM()
    {
        AudioManager.instance.switchBGM(2);
    }

    public void multipleKills(int multi)
    {
        // Random.Range with ints excludes the upper bound, so the suffix is 1 or 2.
        int ranNum = Random.Range(1, 3);
        string killVoiceAudioName = " ";
        bool hidden = false;
        switch (multi)
        {
            case 1:
                killVoiceAudioName = "001_first_blood_";
                break;
            case 2:
                killVoiceAudioName = "002_double_kill_";
                break;
            case 3:
                killVoiceAudioName = "003_tripple_kill_";
                break;
            case 4:
                killVoiceAudioName = "7_Multikill_1";
                break;
            case 5:
                if (GameController.Instance.MyPlayerMove.Level > 15)
                {
                    killVoiceAudioName = "33_HiptyHopty";
                    hidden = true;
                }
                else
                {
                    killVoiceAudioName = "004_ultra_kill_";
                }
                break;
            case 6:
                killVoiceAudioName = "11_Unbelievable_";
                break;
            case 7:
                killVoiceAudioName = "005_invincible_";
                break;
            // Counts above 7, and 0 or below, use this clip.
            default:
                killVoiceAudioName = "006_total_domination_";
                break;

        }
        string name = killVoiceAudioName + ranNum;
        if (hidden)
        {
            // The level-15 clip is played without a numeric suffix.
            name = killVoiceAudioName;
        }
        AudioManager.instance.playKillVoiceAudioWithName(name);
    }

    public void showCrownCast(string playerName)
    {
        // Repeats for the same player and broadcasts while more than 330 seconds remain are
        // ignored.
        if ((lastCrownCastPlayerName != null && lastCrownCastPlayerName == playerName) || mTime > 330)
            return;

        lastCrownCastPlayerName = playerName;
        // Counts broadcasts still waiting for their hide, so overlapping ones keep the banner up.
        crownCastCount++;

        crownBroadcastText.text = playerName;
        crownBroadcast.SetActive(true);
        Invoke("hideCrownCast", 1.5f);
    }

    public void hideCrownCast()
    {
        // Only the last pending hide closes the banner: broadcasts at 0 s and 1 s decrement at 1.5
        // s and hide at 2.5 s.
        if (crownCastCount <= 1)
        {
            crownBroadcast.SetActive(false);
            crownCastCount = 0;
        }
        else
        {
            crownCastCount--;
        }
    }
}
