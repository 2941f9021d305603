/*
 * First game-over screen. It records personal bests in PlayerPrefs, fills the stat texts and marks
 * new records. It also tints the tile materials in the player's colour and, outside AR mode,
 * awards a crown trophy by rank. It keeps the coin amounts and callbacks so that outAction can
 * open the given GameOverCoinPopup with them. outAction runs 0.4 seconds after CancelWithThis
 * sends the move-out FSM events. While needInAction is set, Update runs inAction once the child
 * FSM at index 2 reports "idle".
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Ads;
using Debug = UnityEngine.Debug;

public class GameOverPopup : CustomPopup
{
    public GameObject BRank;
    public GameObject Weight;
    public GameObject Kill;
    public GameObject Die;
    public GameObject territoryProportion;
    public GameObject totalKeepCrownTime;
    public Image payerApperance;
    public GameObject playerName;
    public GameObject[] tiles;
    public GameObject player;
    public GameObject crown;

    public GameObject newRocordRank;
    public GameObject newRocordWeight;
    public GameObject newRocordKill;

	public GameObject mConfettiObj;
    public GameObject playerModelAnchor;
    public GameObject playerModel;
    public Camera playerCamera3D;
    public Text mLogText;
    public Image trophy;

    System.Action mShareAction;
    private System.Action<int> mPlayAgainAction;
    private System.Action<int> mILikeAdsAction;
    /// <summary>
    /// PlayerPrefs keys for the personal bests; a stored -1 (the default) means no best has been
    /// saved yet.
    /// </summary>
    public static string KEY_BEST_RANK = "p_bset_rank";
    public static string KEY_BEST_WEIGHT = "p_bset_weight";
    public static string KEY_BEST_KILL = "p_bset_kill";
    private GameOverCoinPopup mGameOverCoinPopup;
    private int mWinCoins;
    private int mAdsCoins;
    
    /// <summary>
    /// This overload passes no coin popup, so outAction only hides this screen.
    /// </summary>
    public void OpenWithData(Color color, string playerNameStr, Texture2D playerApperanceTexture, int rank, int weight, int kill, int die, string territoryProportionStr, string totalKeepCrownTimeStr, int winCoins, int adsCoins, System.Action shareAction, System.Action<int> playagainAction, System.Action<int> ilikeAdsAction)
    {
        OpenWithData(color, playerNameStr, playerApperanceTexture, rank, weight, kill, die, territoryProportionStr, totalKeepCrownTimeStr, winCoins, adsCoins, shareAction, playagainAction, ilikeAdsAction, null);    
    }

    public void OpenWithData(Color color, string playerNameStr, Texture2D playerApperanceTexture, int rank, int weight, int kill, int die, string territoryProportionStr, string totalKeepCrownTimeStr, int winCoins, int adsCoins, System.Action shareAction, System.Action<int> playagainAction, System.Action<int> ilikeAdsAction, GameOverCoinPopup popup)
    {
         // The bests are read before any write, so the new-record flags below compare against the
         // earlier values, not the ones just saved.
         int bestRank = PlayerPrefs.GetInt(KEY_BEST_RANK, -1);
         int bestWeight = PlayerPrefs.GetInt(KEY_BEST_WEIGHT, -1);
         int bestKill = PlayerPrefs.GetInt(KEY_BEST_KILL, -1);


        // A lower rank is better: with a stored best of 3, rank 2 is saved and rank 5 is not.
        if (bestRank == -1 || rank < bestRank) {
                  PlayerPrefs.SetInt(KEY_BEST_RANK, rank);
        }
        // For weight and kills, a higher value is a new best.
        if (bestWeight == -1 || weight > bestWeight) {
                  PlayerPrefs.SetInt(KEY_BEST_WEIGHT, weight);

        }

         if (bestKill == -1 || kill > bestKill) {
             PlayerPrefs.SetInt(KEY_BEST_KILL, kill);
             
         }

        // The crown shows only for first place.
        if (rank == 1) {
            crown.SetActive(true);
        } else {
            crown.SetActive(false);
        } 
        

        Text rankText = BRank.GetComponent<Text>();
        Text weightText = Weight.GetComponent<Text>();
        Text killText = Kill.GetComponent<Text>();
        Text dieText = Die.GetComponent<Text>();

        Text territoryProText = territoryProportion.GetComponent<Text>();
        Text totalKeepCrownTimeText = totalKeepCrownTime.GetComponent<Text>();



        Text playerNameText = playerName.GetComponent<Text>();

        // For example, rank 4 is shown as "No.4".
        rankText.text = "No."+ rank.ToString();
        weightText.text = weight.ToString();
        dieText.text = die.ToString();
        killText.text = kill.ToString();

        territoryProText.text = territoryProportionStr;
        totalKeepCrownTimeText.text = totalKeepCrownTimeStr;

        playerNameText.text = playerNameStr;

       
        // These use the same tests as the saves above, so the first recorded game marks all three
        // stats as new records.
        newRocordRank.SetActive(bestRank == -1 || rank < bestRank);
        newRocordWeight.SetActive(bestWeight == -1 || weight > bestWeight);
        newRocordKill.SetActive(bestKill == -1 || kill > bestKill);

        mShareAction = shareAction;
        mPlayAgainAction = playagainAction;
        mILikeAdsAction = ilikeAdsAction;
        mWinCoins = winCoins;
        mAdsCoins = adsCoins;
        mGameOverCoinPopup = popup;

        for (int i = 0; i < tiles.Length;i++ )
        {
            tiles[i].GetComponent<Renderer>().material.color = color;
        }

        // Ranks up to 3 earn Gold, 4 to 8 Silver, and 9 or more Bronze; for example, rank 6 gives
        // Silver.
        CrownType type = CrownType.Gold;
        if(rank <= 3){
            type = CrownType.Gold;
        }else if(rank <= 8){
            type = CrownType.Silver;
        }else{
            type = CrownType.Bronze;
        }
        // Days since the Unix epoch; Convert.ToInt32 rounds the fractional day count to the
        // nearest whole number rather than truncating it.
        System.TimeSpan diff = System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
        // In AR mode AddCrown is never called and the trophy is hidden; otherwise the trophy
        // sprite, chosen by the crown type's integer value, is shown only when AddCrown returns
        // true.
        if(!NetworkManager.Instance.isARMode && CrownAndTreasureManager.Instance.AddCrown(new CrownEntry(type, System.Convert.ToInt32(diff.TotalDays), CrownMode.defualt, 0, true))){
            trophy.sprite = AssetLoader.Instance.GetSprite("UISprites/crown/gameover_trophy_" + (int)type);
        }else{
            trophy.gameObject.SetActive(false);
        }
        gameObject.SetActive(true);
    }

    public void OnShare()
    {
        mShareAction();
    }

    private string getPMSState()
    {
        if (getPMS() != null && getPMS().Length > 0)
        {
            // The state of the child FSM at index 2 decides when Update calls inAction.
            return getPMS()[2].ActiveStateName;
        }

        return "PMS 0 no state";
    }

    public void CancelWithThis()
    {
        // AR mode goes straight back to the menu and skips the coin popup.
        if(NetworkManager.Instance.isARMode){
            GameController.Instance.OnLeaveToMenu();
        }else{
            for (int i = 0; i < getPMS().Length; i++)
            {
                getPMS()[i].SendEvent("GameOverPopup.UI_MOVEOUT");
            }
            // The 0.4 second delay lets the move-out animation play before outAction hides the
            // screen.
            Invoke("outAction", 0.4F);
        }
    }

    public void inAction()
    {
        for (int i = 0; i < getPMS().Length; i++)
        {
            getPMS()[i].SendEvent("GameOverPopup.UI_MOVEIN");
        }

        needInAction = false;
    }
    public void outAction()
    {
        gameObject.SetActive(false);
        if (mGameOverCoinPopup != null)
        {
            mGameOverCoinPopup.OpenWithData(mWinCoins, mAdsCoins, mPlayAgainAction, mILikeAdsAction);            
        }
    }

    void Update()
    {
        if (needInAction && getPMSState() == "idle")
        {
            inAction();
        }
    }

    private PlayMakerFSM[] pms;
    /// <summary>
    /// Public, and OpenWithData does not set it, so the move-in waits until other code sets it.
    /// </summary>
    public bool needInAction = false;

    private PlayMakerFSM[] getPMS()
    {
        if (pms == null || pms.Length == 0)
        {
            pms = GetComponentsInChildren<PlayMakerFSM>();
        }
        return pms;
    }

}
