/*
 * Runs the client's game-loading sequence and drives the loading bar held by
 * GameLoadingController. Outside AR mode it first waits until ten seconds have passed since
 * NetworkManager.startTickCount, filling the first half of the bar, then sends the user-info and
 * all-colors requests. Setting IsReceiveAllColors creates the map, requests map info, spawns the
 * networked player and, 0.1 s later, sends the player's skin, item, tile and merged skill buffs.
 * The map-size and player-init setters fill the second half; when both are set the player reports
 * ready, possibly after a guide video. StartGame later finishes setup and hides the panel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;

public class GameLoadingProgressManager : MonoBehaviour
{
    //load status flag
    private bool _isReceiveMapSize;
    /// <summary>
    /// The public setters below ignore false, so each of these flags only changes from false to
    /// true and then stays set.
    /// </summary>
    private bool _isReceiveTilesColor;
    private bool _isPlayerInitFinished;
	private bool _isReceiveAllColors;

    /// <summary>
    /// Milliseconds, compared against differences of the engine's real-time clock.
    /// </summary>
    const int waitTime = 10000;
    /// <summary>
    /// The remaining wait measured when StartLoading ran; WaitForStart divides by it to turn the
    /// shrinking remainder into a 0-to-1 fraction.
    /// </summary>
    int startNeedTime;

    public bool IsPlayerReadyToStartGame = false;
    /// <summary>
    /// Guards PlayerReadyToStartGame so the ready command is sent once, since both guide-popup
    /// callbacks and repeated readiness checks can reach it.
    /// </summary>
    bool isPlayerReadyToStartGameCalled = false;
    /// <summary>
    /// Set when the panel is hidden early for the guide video; from then on HideLoadingPanel does
    /// nothing, so StartGame's later hide does not repeat the frame-rate and canvas changes.
    /// </summary>
    bool forceHidden = false;

    public bool IsReceiveMapSize
    {
        set
        {
            Debug.Log("IsReceiveMapSize");

            if (value == false)
                return;

            _isReceiveMapSize = true;
            // This setter and IsPlayerInitFinished are the two that re-run the readiness check.
            CheckIfCanStartGame();
        }
    }

    public bool IsReceiveTilesColor
    {
        get { return _isReceiveTilesColor; }

        set
        {
            Debug.Log("IsReceiveTilesColor");

            if (value == false)
                return;

            // Unlike the other setters, this one starts no follow-up step.
            _isReceiveTilesColor = true;
        }
    }

    bool IsMapInitFinished
    {
        // Map init counts as finished as soon as the map size has arrived.
        get { return _isReceiveMapSize; }
    }

    public bool IsPlayerInitFinished
    {
        set
        {
            Debug.Log("IsPlayerInitFinished");

            if (value == false)
                return;

            _isPlayerInitFinished = true;
            CheckIfCanStartGame();
        }
    }

    public bool IsReceiveAllColors
    {
        set
        {
            Debug.Log("IsReceiveAllColors");

            if (value == false)
                return;

            // Receiving all colors is what moves loading on to map creation and player spawning.
            _isReceiveAllColors = true;

            //it must be after all init ready
            StartRequestMasterForInit();
        }
    }

    public void StartLoading()
    {
        if (!NetworkManager.Instance.isARMode)
        {
            GameController.Instance.GameLoadingController.SetLoadingPanelVisiblity(true);
            //start loading and waiting prev load 10s
            int currentTicks = (int)(Time.realtimeSinceStartup * 1000);
            // Example: if 3000 ms have passed since startTickCount, startNeedTime is 7000 and the
            // bar covers the remaining 7 s; after 10 s or more it is zero or negative and
            // WaitForStart moves on at once.
            int waitStartTime = currentTicks - NetworkManager.startTickCount;
            startNeedTime = waitTime - waitStartTime;
            Debug.LogWarningFormat("startNeedTime!!!!!!!!!!!!!!!!!!!!!!!!!!:{0}", startNeedTime);
            WaitForStart();
        }
        else
        {
            // In AR mode there is no wait or bar; the panel is hidden through HideLoadingPanel and
            // the AR manager is activated.
            Invoke("HideLoadingPanel", 0f);
            GameController.Instance.arKitManager.gameObject.SetActive(true);
        }
    }

    void WaitForStart()
    {
        int currentTicks = (int)(Time.realtimeSinceStartup * 1000);
        int waitStartTime = currentTicks - NetworkManager.startTickCount;
        int needWaitTime = waitTime - waitStartTime;
        // Elapsed time only grows, so needWaitTime cannot exceed startNeedTime; when startNeedTime
        // is zero or negative this branch is taken and the division below is not reached.
        if (needWaitTime <= 0)
        {
            Debug.Log("waitStartTime<=0");

            GameController.Instance.GameLoadingController.FillProgress(0.5f);
            InitStart();
        }
        else
        {
            // Waiting fills the first half of the bar: with startNeedTime 7000 and 3500 ms left,
            // needWaitPercent is 0.5 and the fill is 0.25.
            float needWaitPercent = 1 - (float)needWaitTime / (float)startNeedTime;
            Debug.LogFormat("needWaitPercent={0}", needWaitPercent);
            GameController.Instance.GameLoadingController.FillProgress(needWaitPercent / 2);
            // Polls every 0.05 s until the wait has elapsed.
            Invoke("WaitForStart", 0.05f);
        }
    }

    void InitStart()
    {
        // Both requests are scheduled through Invoke with no delay instead of being sent inline.
        Invoke("InitUserInfo", 0f);
        Invoke("StartRequestAllColors", 0f);
    }

    public void InitUserInfo()
    {
        Debug.Log("InitUserInfo");
        CommandReceiver.Instance.SendCommand("InitUserInfo", new object[] { PhotonNetwork.player.ID, UserDao.Instance.UserId });
    }

    public void StartRequestAllColors()
    {
        Debug.Log("StartRequestAllColors");

        //Request AI/Object colors
        CommandReceiver.Instance.SendCommand("RequestAllColors", new object[] { PhotonNetwork.player.ID });
    }


    private void StartRequestMasterForInit()
    {
        Debug.Log("StartRequestMasterForInit");

        //create map perfab
        GameController.Instance.InitMapPrefab();

        // In AR mode the map dimensions come from ConfigManager; otherwise 0 by 0 is sent.
        if (NetworkManager.Instance.isARMode)
        {
            Vector2 mapSize = ConfigManager.Instance.MapSize;
            int mapWidth = (int)mapSize.x;
            int mapHeight = (int)mapSize.y;
            CommandReceiver.Instance.SendCommand("RequestMapInfo", new object[] { PhotonNetwork.player.ID, mapWidth, mapHeight });
        }
        else
        {
            CommandReceiver.Instance.SendCommand("RequestMapInfo", new object[] { PhotonNetwork.player.ID, 0, 0 });
        }

        // The player is created through PhotonNetwork so it exists on other clients, then
        // deactivated locally.
        GameObject playerObj = ((GameObject)PhotonNetwork.Instantiate(GameController.Instance.PlayerPrefab.name, Vector3.zero, new Quaternion(0f, 0f, 0f, 0f), 0));
        playerObj.SetActive(false);
        
        // Delayed 0.1 s; the property request reads MyPlayerMove's photonView, which must be
        // available by then.
        Invoke("SendCommandRequestPlayerProperty", 0.1f);
    }

    void SendCommandRequestPlayerProperty()
    {
        Debug.LogFormat("CartoonMenuController.sName={0}", CartoonMenuController.sName);
        Debug.LogFormat("GameController.Instance.MyPlayerMove={0}", GameController.Instance.MyPlayerMove == null);
        Debug.LogFormat("GameController.Instance.MyPlayerMove.photonView={0}", GameController.Instance.MyPlayerMove.photonView == null);
        Debug.LogFormat("GameController.Instance.MyPlayerMove.photonView.viewID={0}", GameController.Instance.MyPlayerMove.photonView.viewID);
        Dictionary<string, double> skillFunctionBuff = new Dictionary<string, double>();
        List<string> skillIds = new List<string>();
        string skinId = string.Empty;
        skinId = PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY);
        SkinEntry skin = SkinDao.Instance.GetSkinEntry(skinId);
        // The base skin's first skill is added before any child skin is picked, so the buff comes
        // from the base skin while the id sent may be a randomly chosen child.
        AddSkill(skillFunctionBuff, skillIds, skin.Skills[0]);
        if (skin.ChildSkins != null && skin.ChildSkins.Length > 0)
        {
            int childIdx = UnityEngine.Random.Range(0, skin.ChildSkins.Length);
            skinId = skin.ChildSkins[childIdx];
            skin = SkinDao.Instance.GetSkinEntry(skinId);
        }
        string itemId = CanvasUseItemController.instance.GetSaveSelectedItemId();
        ItemEntry itemEntry = SkinDao.Instance.GetItemEntry(itemId);
        // The power value is the item id's offset from 2000, so "2003" gives 3; id "2000" skips
        // item use, and an item with no stock sends 0 and adds no skill.
        int isUsePower = int.Parse(itemId) - 2000;
        if (itemId != "2000")
        {
            if (UserDao.Instance.getItemCount(itemId) > 0)
            {
                // Consumes one of the item before adding its skill.
                UserManager.Instance.UseItem(itemId, 1, null);
                AddSkill(skillFunctionBuff, skillIds, itemEntry.Skills[0]);
            }
            else
            {
                isUsePower = 0;
            }
        }

        string tileId = string.Empty;
        tileId = PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_TILE_KEY);
        TileEntry tileEntry = SkinDao.Instance.GetTileSkinEntry(tileId);
        AddSkill(skillFunctionBuff, skillIds, tileEntry.Skills[0]);

        // Sends view id, name, power offset as a byte, skin id, tile id, merged buffs and distinct
        // skill ids, in that order.
        CommandReceiver.Instance.SendCommand("RequestPlayerProperty",
                new object[] {
                    GameController.Instance.MyPlayerMove.photonView.viewID,
                    CartoonMenuController.sName,
                    (byte)isUsePower,
                    skinId,
                    tileEntry.Id,
                    skillFunctionBuff,
                    skillIds.ToArray()
                });
    }

    /// <summary>
    /// Merges one skill into the buff table keyed by function id and records its skill id once.
    /// </summary>
    void AddSkill(Dictionary<string, double> skillFunctionBuff, List<string> skillIds, SkillEntry skill)
    {
        if (skillFunctionBuff.ContainsKey(skill.FunctionId))
        {
            switch (skill.FunctionId)
            {
                case "5":
                case "6":
                case "104":
                case "2":
                case "101":
                    // Listed function ids compound multiplicatively: an existing 0.1 plus a new
                    // 0.2 gives 1.2 × 1.1 − 1 = 0.32.
                    skillFunctionBuff[skill.FunctionId] = (1 + skill.Buff) * (skillFunctionBuff[skill.FunctionId] + 1) - 1;
                    break;
                default:
                    // Other function ids simply add, so 0.1 and 0.2 give 0.3.
                    skillFunctionBuff[skill.FunctionId] += skill.Buff;
                    break;
            }
        }
        else
        {
            skillFunctionBuff.Add(skill.FunctionId, skill.Buff);
        }

        if (!skillIds.Contains(skill.Id))
        {
            skillIds.Add(skill.Id);
        }
    }

    void CheckIfCanStartGame()
    {
        // The second half of the bar reflects the two flags: neither set gives 0.5, one gives
        // 0.75, both give 1.0.
        float totalProgress = 1f;
        float half = 0.5f;
        bool isInitFinished = true;
        if (!IsMapInitFinished)
        {
            isInitFinished = false;
            totalProgress -= half;
        }
        if (!_isPlayerInitFinished)
        {
            isInitFinished = false;
            totalProgress -= half;
        }
        GameController.Instance.GameLoadingController.FillProgress(totalProgress / 2 + 0.5f);

        if (isInitFinished)
        {
            // Phases 0 and 2 show a guide video first: the panel is hidden and forceHidden set,
            // and both popup callbacks lead to PlayerReadyToStartGame; phase 0 passes 0 and 4 to
            // the popup, phase 2 passes 4 and 5.
            if (UserManager.Instance.GetBeginnersCurrentPhase() == 0 || UserManager.Instance.GetBeginnersCurrentPhase() == 2) //need show guide video
            {
                HideLoadingPanel();
                forceHidden = true;
                if (UserManager.Instance.GetBeginnersCurrentPhase() == 0)
                {
                    PopupsManager.Instance.OpenGuideVideoPopup(PlayerReadyToStartGame, PlayerReadyToStartGame, 0, 4);
                }
                else if (UserManager.Instance.GetBeginnersCurrentPhase() == 2)
                {
                    PopupsManager.Instance.OpenGuideVideoPopup(PlayerReadyToStartGame, PlayerReadyToStartGame, 4, 5);
                }
            }
            else
            {
                // Any other phase reports ready straight away.
                PlayerReadyToStartGame();
            }
        }
    }

    void PlayerReadyToStartGame()
    {
        if (isPlayerReadyToStartGameCalled)
        {
            return;
        }
        isPlayerReadyToStartGameCalled = true;

        Debug.Log("PlayerReadyToStartGame");
        IsPlayerReadyToStartGame = true;

        //notify server i am ready
        CommandReceiver.Instance.SendCommand("PlayerReadyToStartGame",
                new object[] {
                    GameController.Instance.MyPlayerMove.PlayerId
                });
        // A phase-2 player is moved to the next beginner phase once ready has been sent.
        if (UserManager.Instance.GetBeginnersCurrentPhase() == 2)
        {
            UserManager.Instance.PushBeginnersToNextPhase();
        }
    }

    public void StartGame()
    {
        foreach (var participant in GameController.Instance.AllPlayerIdParticipantDict.Values)
        {
            // Participants already playing on other clients are initialised before the game is
            // marked as loaded; the local one is skipped.
            if (participant.IsPlayerStartPlay && !participant.isMine)
            {
                Debug.Log("initPlayerBeforeStartGame before me is " + (participant is PlayerMove ? "user" : "ai"));
                participant.InitPlayerBeforeStartGame();
            }
        }

        //mark game init finished
        GameController.Instance.IsInitFinished = true;

        //tell the guide that the game is loaded
        if (GuideController.NeedGuide)
        {
            GuideController.Instance.Fsm.SendEvent("ArvinDidLoad");
        }

        if (NetworkManager.Instance.isARMode)
        {
            AudioManager.instance.switchBGM(1);
        }

        EnableDebug();

        // The panel is hidden through a deferred Invoke rather than directly.
        Invoke("HideLoadingPanel", 0f);
    }

    void HideLoadingPanel()
    {
        if (!forceHidden)
        {
            // Sets the frame rate from GetTargetFrameRate; matchWidthOrHeight 1 makes the
            // CanvasScaler scale the UI by screen height.
            Application.targetFrameRate = GetTargetFrameRate();
            Store.StoreSkinController.Instance.gameObject.SetActive(false);
            GameController.Instance.GameLoadingController.SetLoadingPanelVisiblity(false);
            CanvasScaler canvasScaler = GameController.Instance.Canvas.GetComponent<CanvasScaler>();
            canvasScaler.matchWidthOrHeight = 1;
            Debug.LogFormat("----------------------------------------match height 1");
            ActiveWindowManager.Instance.isFreezeEscape = false;
        }
    }

    private void EnableDebug()
    {
        // Debug builds get a text overlay on the tagged canvas that a DebugAIDifficult component
        // fills in.
        if (CartoonMenuController.isDebugEnable)
        {
            //Debug show AI difficult
            GameObject canvasObj = GameObject.FindWithTag("Canvas");
            if (canvasObj != null)
            {
                GameObject textObj = new GameObject("DebugAIDifficultText");
                textObj.transform.SetParent(canvasObj.transform);
                Text debugText = textObj.AddComponent<Text>();
                DebugAIDifficult debugAI = textObj.AddComponent<DebugAIDifficult>();
                debugAI.debugText = debugText;
                debugText.fontSize = 30;
                debugText.rectTransform.sizeDelta = new Vector2(200, 80);
                debugText.rectTransform.localPosition = new Vector3(0, 0, 0);
                debugText.font = (Font)Resources.GetBuiltinResource(typeof(Font), "Arial.ttf");
                debugText.color = Color.black;
            }
        }
    }

    private int GetTargetFrameRate()
    {
        return 30;
    }
}
