/*
 * Drives the Photon connection flow for the menu and the game. It picks a game server region,
 * turns a room name into a server domain, and passes the result to PlayMaker state machines
 * through FSM variables and events. Region lookup posts to a per-region REST endpoint. In auto
 * mode several lookups race, and a flag in a shared dictionary lets only the first successful
 * reply reach the callback. Generated room names end in a digit that encodes their region, so a
 * joiner can route to the same server from the name alone. The code also elects a lower-ping
 * master client from players' custom ping properties, shows connection popups per active scene,
 * and offers coroutine timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Honeti;
using JumpBall.MasterClientShare;
using LitJson;
using com.talrevex.mekuru;
using Photon;
using RestApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The first instance to wake becomes Instance. Awake and Start read the PhotonView on the same
/// GameObject and the FSM references without checks, so these must be present and assigned.
/// </summary>
public class NetworkManager : PunBehaviour
{

    //====static member=====
    public static NetworkManager Instance;

    //======private or public==========

    public static string OREGON_ELB_ADDRESS = "us-west-2-wssapi.example";
    public static string SINGAPORE_ELB_ADDRESS = "ap-southeast-1-wssapi.example";
    public static string IRELAND_ELB_ADDRESS = "eu-west-1-wssapi.example";

    /// <summary>
    /// PlayerPrefs key that holds the region choice, one of the five constants below. An unset key
    /// reads as 0, which selects Beijing.
    /// </summary>
    private const string SERVER_SELECTION_STATE = "SERVER_SELECTION_STATE";
    private const int SERVER_SELECTION_STATE_BEIJING = 0;
    private const int SERVER_SELECTION_STATE_AUTO = 1;
    private const int SERVER_SELECTION_STATE_SINGAPORE = 2;
    private const int SERVER_SELECTION_STATE_OREGON = 3;
    private const int SERVER_SELECTION_STATE_IRELAND = 4;

    //PlayMaker
    public PlayMakerFSM fsmMain;
	public PlayMakerFSM fsmCalcAvg;
	public PlayMakerFSM fsmDisconnected;
	public PlayMakerFSM fsmState;
	public PlayMakerFSM fsmConnect;

	public string MyColor = "";

    private PhotonView myPhotonView;

	public bool startCheckDisconnect = false;

	//game mode logic
	public TeamLogic teamLogic = new TeamLogic ();
	public EndlessLogic endlessLogic = new EndlessLogic();

	/// <summary>
	/// Master-switch thresholds in ms. No switch is considered while the master's average ping is
	/// at or below masterThreshPingMS. A candidate must also beat the master by more than
	/// masterThreshSubPingMs.
	/// </summary>
	public float masterThreshPingMS = 30f;
	public float masterThreshSubPingMs = 20f;

    /// <summary>
    /// Freshness window in seconds for players' published ping data. Awake sets it to the averaging
    /// countdown plus 0.3 s.
    /// </summary>
    private float timeInterval;

    public UnityEngine.UI.Button buttonEndless;
    public UnityEngine.UI.Button buttonTeam;
    public UnityEngine.UI.Button buttonShowdown;

    public bool isARMode = false;

    public bool isLocalMultiPlay = false;

    public IBeaconManager iBeaconManager;

	/// <summary>
	/// Milliseconds since app start at which Start ran, truncated to int.
	/// </summary>
	public static int startTickCount = 0;

    private MyIAPManager myIAPManager;

    public CartoonMenuController.MODE GameMode;

    /// <summary>
    /// Bound in Start to the connect FSM's OfflineMode variable. isOfflineMode reads it live, so it
    /// is null until Start has run.
    /// </summary>
    HutongGames.PlayMaker.FsmBool OfflineMode;


    public delegate void OnInitGameControllerDelegate();
    public delegate void OnSelectRegionDelegate(ServerRegion selectedRegion, string selectedDomain);

    public event OnInitGameControllerDelegate OnInitGameController;

    private int _serverState;


    /// <summary>
    /// Answers the main FSM through events: YES when AR mode is on, otherwise NO.
    /// </summary>
    public void IsAR()
    {
        if(isAR()) {
            fsmMain.SendEvent("YES");
        } else {
            fsmMain.SendEvent("NO");
        }
        
    }

    public void ShowSearchingARPartyPanel()
    {
    }

    public void ShowSearchingARPartyPanelFound()
    {
    }

    public void ShowSearchingARPartyPanelNotFound()
    {
    }

    public void CloseSearchingARPartyPanelNotFound()
    {
    }



    //---------------------------------------

    // AR

    public override void OnCreatedRoom()
    {
        // Host side of the AR enter-game report, tagged R=0.
        if (isARMode && PhotonNetwork.isMasterClient)
        {
			Dictionary<string, object> repotDic = EventRepotController.getUnRelateGameReportDicBase();
			repotDic["R"] = 0;
			DortevoReport.Send(EventTag.ENTER_GAME, repotDic);
		}
    }

    public override void OnJoinedRoom()
    {
        // Joiner side, tagged R=1. The master check keeps the room creator, which also receives
        // OnJoinedRoom, from reporting twice.
        if (isARMode && !PhotonNetwork.isMasterClient)
        {
			Dictionary<string, object> repotDic = EventRepotController.getUnRelateGameReportDicBase();
			repotDic["R"] = 1;
			DortevoReport.Send(EventTag.ENTER_GAME, repotDic);
		}
    }



    //-------------------------------------

    public void DebugLog(string text)
    {
        Debug.Log(text);
    }

    public void InitGameController()
    {
        // Raises the event only when it has subscribers, since invoking a null event would throw.
        if (this.OnInitGameController != null)
        {
            this.OnInitGameController();
        }
    }

    // Use this for initialization
    void Start() {

        NetworkManager.startTickCount= (int)(Time.realtimeSinceStartup * 1000);

        // Exposes the server version to the main FSM with a -PROD suffix.
        fsmMain.FsmVariables.GetFsmString("ServerVersionEnvironment").Value = ParametersManager.ServerVersion + "-PROD";

        OfflineMode = this.fsmConnect.FsmVariables.GetFsmBool("OfflineMode");

    }

    void Awake () {
        // Later instances leave Instance unchanged but still configure their own PhotonView below.
        if (Instance == null)
            Instance = this;

        myPhotonView = GetComponent<PhotonView>();
		// A fixed view ID, identical on every client running this code, lets Photon match this
		// view across the network.
		myPhotonView.viewID = 10;
        // Clients follow the master client's level loads.
        PhotonNetwork.automaticallySyncScene = true;

		// Example: a countdown of 5 gives a 5.3 s window.
		timeInterval = fsmCalcAvg.FsmVariables.FindFsmFloat("Avg Time Calc Count Down").Value + 0.3f;


	}

	
	[SerializeField]
	public float calcAvgPingIntervalSeconds = 5f;
	[SerializeField]
	public float calcPingIntervalSeconds = 1f;

	private bool isAR()
	{
        if(isARMode)
        {
			return true;
		}
		return false;
	}


	/// <summary>
	/// Resolves a region domain and reports it through onSelectRegionDelegate. Every request
	/// started here shares one dictionary: callback holds the delegate, and the first successful
	/// reply flips selected. In auto mode the fastest region therefore wins and later replies are
	/// dropped. If every request fails, the delegate is never called.
	/// </summary>
	public void SelectRegion(OnSelectRegionDelegate onSelectRegionDelegate) {
        var parameterPass = new Dictionary<string, object>
        {
            {"callback", onSelectRegionDelegate},
            {"selected", false}
        };
        switch (serverState) {
            
            // The order of these calls does not decide the winner; the order of the replies does.
            case SERVER_SELECTION_STATE_AUTO: {
                GetSingaporeIp(parameterPass);
                GetOregonIp(parameterPass);
                GetIrelandIp(parameterPass);
                GetBeijingIp(parameterPass);
                break;
            }
            case SERVER_SELECTION_STATE_SINGAPORE: {
                GetSingaporeIp(parameterPass);
                break;
            }
            case SERVER_SELECTION_STATE_OREGON: {
                GetOregonIp(parameterPass);
                break;
            }
            case SERVER_SELECTION_STATE_IRELAND: {
                GetIrelandIp(parameterPass);
                break;
            }
            // State 0 and any unknown stored value both fall back to Beijing.
            case SERVER_SELECTION_STATE_BEIJING:
            default: {
                GetBeijingIp(parameterPass);
                break;
            }
        }
    }

	// select server ip
	public void SelectIP() {
        // There are three paths. Entering a named room routes by the room's suffix. Creating an
        // unnamed room first picks a region, then generates a name. Otherwise only a region domain
        // is chosen and sent to the connect FSM.
        if (CartoonMenuController.sEnterCreateRoom)
        {
            if (CartoonMenuController.sEnterNamedRoom)
            {
                GetRoomIpAndConnect(CartoonMenuController.sRoomName);
            }
            else
            {
                SelectRegion(delegate (ServerRegion selectedRegion, string domain) {
                    var sb = new StringBuilder();
			
                    // 32 symbols, so each of the 5 random characters has 32 equally likely
                    // choices.
                    string stringChars = "QWERTYUPASDFGHJKLZXCVBNM23456789";
                    char[] charsArray = stringChars.ToCharArray();
			
                    for (int i = 0; i < 5; i++) {
                        int r = UnityEngine.Random.Range(0, charsArray.Length);
                        sb.Append(charsArray[r]);
                    }

                    // The final digit encodes the region, and GetRoomIpAndConnect later reads it
                    // back. For example, random part K7QZ9 resolved via Oregon gives K7QZ94.
                    switch (selectedRegion)
                    {
                        case ServerRegion.Singapore:
                            {
                                sb.Append("3");
                                break;
                            }
                        case ServerRegion.Oregon:
                            {
                                sb.Append("4");
                                break;
                            }
                        case ServerRegion.Ireland:
                            {
                                sb.Append("5");
                                break;
                            }
                        case ServerRegion.Beijing:
                            {
                                sb.Append("6");
                                break;
                            }
                        case ServerRegion.None:
                        default:
                            {

                                // Suffix 2 makes GetRoomIpAndConnect use Photon's configured
                                // server address instead of a REST lookup.
                                sb.Append("2");
                                break;
                            }
                    }

                    var generatedRoomName = sb.ToString();
                    // The name is stored both statically and in the main FSM before connecting, so
                    // the menu code and the FSM see the same name.
                    CartoonMenuController.sRoomName = generatedRoomName;
                    fsmMain.FsmVariables.FindFsmString("Room Name").Value = generatedRoomName;
                    GetRoomIpAndConnect(CartoonMenuController.sRoomName);
                });    
            }
            
        }
        else
        {
            SelectRegion(delegate (ServerRegion selectedRegion, string domain) {
                // On the non-create path, the winning domain goes straight to the connect FSM.
                fsmConnect.FsmVariables.GetFsmString("SelectedIP").Value = domain;
                fsmConnect.SendEvent("IPSelected");
            });
            
            
        }
		
	}

    public void OnConnectingToMasterServer()
    {
    }

    private void GetSingaporeIp(Dictionary<string, object> parameterPass)
    {
        // Posts an empty body to the path for the current server version. The reply handler
        // receives the same parameterPass dictionary.
        RestApi.RestApi.SingaporeInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion, true, string.Empty, OnReceiveSingaporeIp, parameterPass);
    }

    private void GetOregonIp(Dictionary<string, object> parameterPass)
    {
        RestApi.RestApi.OregonInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion, true, string.Empty, OnReceiveOregonIp, parameterPass);
    }

    private void GetIrelandIp(Dictionary<string, object> parameterPass)
    {
        RestApi.RestApi.IrelandInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion, true, string.Empty, OnReceiveIrelandIp, parameterPass);
    }
    
    private void GetBeijingIp(Dictionary<string, object> parameterPass)
    {
        RestApi.RestApi.BeijingInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion, true, string.Empty, OnReceiveBeijingIp, parameterPass);
    }

    private void OnReceiveSingaporeIp(bool isOK, JsonData data, Dictionary<string, object> parameterPass)
    {
        // Failed replies are ignored here, which leaves the race to the other regions.
        if (isOK)
        {
            Debug.Log("on receive SingaporeIp in select ip state");
            // Another region already answered, so this reply is discarded.
            if ((bool)parameterPass["selected"])
            {
                return;
            }

            (parameterPass["callback"] as OnSelectRegionDelegate)(ServerRegion.Singapore, data.ValueAsObject()["domain"].ValueAsString());
            // Setting the flag on the shared dictionary makes every other region's handler return
            // early.
            parameterPass["selected"] = true;
        }
    }

    /// <summary>
    /// Same first-reply-wins flow as OnReceiveSingaporeIp, reporting ServerRegion.Oregon.
    /// </summary>
    private void OnReceiveOregonIp(bool isOK, JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            Debug.Log("on receive OregonIp in select ip state");
            if ((bool)parameterPass["selected"])
            {
                return;
            }

            (parameterPass["callback"] as OnSelectRegionDelegate)(ServerRegion.Oregon, data.ValueAsObject()["domain"].ValueAsString());
            parameterPass["selected"] = true;
        }
    }

    /// <summary>
    /// Same first-reply-wins flow, reporting ServerRegion.Ireland.
    /// </summary>
    private void OnReceiveIrelandIp(bool isOK, JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            Debug.Log("on receive IrelandIp in select ip state");
            if ((bool)parameterPass["selected"])
            {
                return;
            }

            (parameterPass["callback"] as OnSelectRegionDelegate)(ServerRegion.Ireland, data.ValueAsObject()["domain"].ValueAsString());
            parameterPass["selected"] = true;
        }
    }

    /// <summary>
    /// Same first-reply-wins flow, reporting ServerRegion.Beijing.
    /// </summary>
    private void OnReceiveBeijingIp(bool isOK, JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            Debug.Log("on receive Beijing in select ip state");
            if ((bool)parameterPass["selected"])
            {
                return;
            }

            (parameterPass["callback"] as OnSelectRegionDelegate)(ServerRegion.Beijing, data.ValueAsObject()["domain"].ValueAsString());
            parameterPass["selected"] = true;
        }
    }

    // room related

    private void GetRoomIpAndConnect(string roomName)
    {
        Debug.LogFormat("get room : {0} ip", roomName);

        // Only the last character is checked, so digits inside the random part do not matter. A
        // suffix outside 2–6 starts no request and sends no FSM event.
        if (roomName.EndsWith("2"))
        {
            fsmConnect.FsmVariables.GetFsmString("SelectedIP").Value = PhotonNetwork.PhotonServerSettings.ServerAddress;
            fsmConnect.SendEvent("IPSelected");
        }
        else if (roomName.EndsWith("3"))
        {
            // The region is attached in parameterPass, but OnReceiveRoomIp reads only the reply's
            // domain.
            RestApi.RestApi.SingaporeInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion + "/named-rooms/" + roomName, true, string.Empty, OnReceiveRoomIp, new Dictionary<string, object> { { "region", ServerRegion.Singapore } });
        }
        else if (roomName.EndsWith("4"))
        {
            RestApi.RestApi.OregonInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion + "/named-rooms/" + roomName, true, string.Empty, OnReceiveRoomIp, new Dictionary<string, object> { { "region", ServerRegion.Oregon } });
        }
        else if (roomName.EndsWith("5"))
        {
            RestApi.RestApi.IrelandInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion + "/named-rooms/" + roomName, true, string.Empty, OnReceiveRoomIp, new Dictionary<string, object> { { "region", ServerRegion.Ireland } });
        }
        else if (roomName.EndsWith("6"))
        {
            RestApi.RestApi.BeijingInstance.Request(HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion + "/named-rooms/" + roomName, true, string.Empty, OnReceiveRoomIp, new Dictionary<string, object> { { "region", ServerRegion.Beijing } });
        }
    }

    /// <summary>
    /// On success, hands the room's domain to the connect FSM. On failure, shows the disconnected
    /// popup for the current scene.
    /// </summary>
    private void OnReceiveRoomIp(bool isOK, JsonData data, Dictionary<string, object> parameterPass)
    {
        if (isOK)
        {
            fsmConnect.FsmVariables.GetFsmString("SelectedIP").Value = data.ValueAsObject()["domain"].ValueAsString();
            fsmConnect.SendEvent("IPSelected");
        }
        else
        {
            UpdateDisconnectedPop();
        }
    }

    //--------------------------------------


    public void ShowDisconnectDialog()
    {        
        PlatformDialog.Show("Network Disconnected. Reconnecting...", PlatformDialog.Type.SubmitOnly, null, null);
    }

    /// <summary>
    /// Returns to the menu scene and opens the room-full alert 0.5 s later via Invoke on this
    /// component.
    /// </summary>
    public void RoomIsFull()
    {
        SceneManager.LoadScene("CartoonMenu");
        Invoke("PopRoomFull", 0.5f);
    }

    private void PopRoomFull()
    {
        PopupsManager.Instance.OpenOneAlertPopup(I18N.instance.getValue("^NET_M_SORY"), I18N.instance.getValue("^NET_M_ROM_FULL"));
    }

    public void GetPlayersCountInRoom() {
        // Leaves the FSM count unchanged when not in a room.
        if (PhotonNetwork.room != null) {
            int count = PhotonNetwork.room.PlayerCount;
            fsmMain.FsmVariables.FindFsmInt("Players Count in Room").Value  = count;
        }
    }

	//获取master客户端的ping数据
	private float GetMasterAvgPing() {
		PhotonPlayer masterPhotonPlayer = PhotonNetwork.masterClient;
		return GetPlayerAvgPing(masterPhotonPlayer);
	}

	/// <summary>
	/// Returns the player's published PingAvg only when PingLastTime is within timeInterval of the
	/// current Photon time. Missing or stale data yields 1e8 as an out-of-range marker. For
	/// example, with timeInterval 5.3 and a last update 6 s ago, the result is 1e8. The cast
	/// requires PingAvg to be stored as a float.
	/// </summary>
	private float GetPlayerAvgPing(PhotonPlayer player) {
        float nowTime = (float)PhotonNetwork.time;
        ExitGames.Client.Photon.Hashtable hashtable = player.CustomProperties;
        if (hashtable.ContainsKey("PingLastTime"))
        {
            float lastTime = float.Parse(hashtable["PingLastTime"].ToString());
            if (Mathf.Abs(lastTime - nowTime) < timeInterval && hashtable.ContainsKey("PingAvg"))
            {
                float playerAvgPing = (float)hashtable["PingAvg"];
                return playerAvgPing;
            }
        }
        return 1e8f;
	}

	//遍历room中的玩家，获取各个玩家的ping均值
	public void GetAllPlayersPing() {
		// Every exit sends either SwitchMaster or DonotSwitchMaster, so the averaging FSM always
		// gets an answer.
		if (PhotonNetwork.room == null) {
			fsmCalcAvg.SendEvent ("DonotSwitchMaster");
			return;
		}
		if (PhotonNetwork.isMasterClient) {
			fsmCalcAvg.SendEvent ("DonotSwitchMaster");
			return;
		}
		float masterAvgPing = GetMasterAvgPing ();
		// No switch when the master is already fast or its data is missing; the 1e8 marker is
		// above the 1e7 cutoff.
		if (masterAvgPing <= masterThreshPingMS || masterAvgPing >= 1e7f) {
			fsmCalcAvg.SendEvent ("DonotSwitchMaster");
			return;
		}

		PhotonPlayer[] playerList = PhotonNetwork.playerList;
		if (playerList.Length <= 1) {
			//只有一个client，不需要切换。
			fsmCalcAvg.SendEvent ("DonotSwitchMaster");
			return;
		}

		//寻找pingavg最小的，并切换master
		float minPlayerPingAvg = 1e8f;
		PhotonPlayer minPlayer = null;
		for (int i = 0; i < playerList.Length; i++) {
			PhotonPlayer player = playerList[i];
			if (player == PhotonNetwork.masterClient) {
				continue;
			}
			float playerAvgPing = GetPlayerAvgPing(player);
			// With a master at 80 ms and masterThreshSubPingMs at 20, a player qualifies only
			// below 60 ms, and the lowest qualifier wins. Stale players report 1e8 and never
			// qualify.
			if (playerAvgPing < minPlayerPingAvg && playerAvgPing < masterAvgPing - masterThreshSubPingMs) {
				minPlayerPingAvg = playerAvgPing;
				minPlayer = player;
			}
		}
		// Every non-master client runs the same election on the shared properties, but only the
		// client that finds itself the winner asks to switch.
		if (minPlayer != null && minPlayer == PhotonNetwork.player) {
			Debug.LogFormat("minPlayer name is {0}, minPingAvg is {1}, masterAvgPing is {2}", minPlayer.NickName, minPlayerPingAvg, masterAvgPing);
            Debug.LogWarningFormat("minPlayer name is {0}, minPingAvg is {1}, masterAvgPing is {2}", minPlayer.NickName, minPlayerPingAvg, masterAvgPing);
			fsmCalcAvg.SendEvent ("SwitchMaster");
        } else {
            fsmCalcAvg.SendEvent("DonotSwitchMaster");
        }

	}

	/// <summary>
	/// The dialog appears as soon as the request is sent, not when Photon confirms the new master.
	/// </summary>
	public void SwitchMaster() {
		//发送切换master请求
		PhotonNetwork.SetMasterClient(PhotonNetwork.player);

        PlatformDialog.Show("Master switch to me", PlatformDialog.Type.SubmitOnly, null, null);
	}

	private void OnApplicationFocus(bool hasFocus)
	{
		// Gaining focus notifies the main FSM; losing it notifies the disconnected FSM.
		if (hasFocus) {
			fsmMain.SendEvent("ApplicationFocus");
		} else 
            fsmDisconnected.SendEvent("ApplicationLoseFocus");
	}

	public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
	}

   public bool isOfflineMode()
    {
        return OfflineMode.Value;
    }


    public void UpdateWaitConnectPop()
    {
        // Closes the loading popup only after UserManager reports its requests finished.
        if (UserManager.Instance != null && UserManager.Instance.userManagerRequestCompleted )
        {
            PopupsManager.Instance.CloseLoadingPopup();
        }
    }

    public void UpdateConnectingPop()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;

        // Shows the connecting popup only in the menu scene, and only while the scene-switch
        // animation has not played.
        if (currentSceneName == "CartoonMenu")
        {
            if (CartoonMenuCanvasUIController.instance.DidPlaySwithSenceAnimation == false)
                PopupsManager.Instance.OpenLoadingPopup(I18N.instance.getValue("^NET_M_CONNECTING"));
        }

        
    }
    public void UpdateConnectedPop()
    {
        PopupsManager.Instance.CloseLoadingPopup();
    }

    public void UpdateDisconnectedPop()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;

        // In the game scene, GameController handles the disconnect unless it was told to leave
        // quietly. Elsewhere the loading popup is swapped for the disconnect popup, with
        // arBackToMenu as its callback in AR mode.
        if (currentSceneName == "Arvin")
        {
            if (GameController.Instance != null && !GameController.Instance.leaveNotPopDisconnect)
            {
                GameController.Instance.DisconnectFromServer();
            }
        }
        else
        {
            // AR local
            if (isARMode)
            {
                PopupsManager.Instance.CloseLoadingPopup();
                PopupsManager.Instance.OpenDisNetworkPopup(arBackToMenu);
                Debug.LogFormat("ARNetworkManager: UpdateDisconnectedPop");
            }
            else
            {
              
                PopupsManager.Instance.CloseLoadingPopup();
                PopupsManager.Instance.OpenDisNetworkPopup(null);
                Debug.LogFormat("NetworkManager: UpdateDisconnectedPop");

                // Replays the menu's move-in animation if the switch animation had already run.
                if (CartoonMenuCanvasUIController.instance.DidPlaySwithSenceAnimation)
                    CartoonMenuCanvasUIController.instance.PlayMoveInAnimation();                
            }
        }
        
    }

    /// <summary>
    /// Acts only in local multiplayer. It stops iBeacon broadcast and scanning, hides the pairing
    /// and AR menus, and restores the main menu elements.
    /// </summary>
    void arBackToMenu()
    {
        if (isLocalMultiPlay)
        {
            iBeaconManager.StopBroadcastIBeacon();
            iBeaconManager.StopScanIBeacon();

            if (LocalMultiPlayPair.Instance != null)
            {
                LocalMultiPlayPair.Instance.gameObject.SetActive(false);
            }

            if (ARMenu.Instance != null)
            {
                ARMenu.Instance.gameObject.SetActive(false);
                ARMenu.Instance.ToggleMainMenuUIElements(true);
            }

        }
    }

    /// <summary>
    /// Read from PlayerPrefs on every access, so a changed stored choice applies to the next
    /// SelectRegion. _serverState only caches the last read.
    /// </summary>
    public int serverState {
        get {
            _serverState = PlayerPrefs.GetInt(SERVER_SELECTION_STATE);
            return _serverState;
        }
    }

    /// <summary>
    /// Timers are coroutines on this component, returned as object; pass the handle to StopTimer.
    /// They stop when this component's GameObject is destroyed or deactivated.
    /// </summary>
    public object CreateOneTimeTimer(Action callback, float dueTimeSecond) {
        return StartCoroutine(OneTimeTimerIEnumerator(callback, dueTimeSecond));
    }

    public object CreateTimer(Action callback, float dueTimeSecond, float intervalSecond) {
        return StartCoroutine(TimerIEnumerator(callback, dueTimeSecond, intervalSecond));
    }

    public void StopTimer(object timer) {
        if (timer == null) {
            return;
        }
        // The handle must be a Coroutine from CreateOneTimeTimer or CreateTimer; any other object
        // makes this cast throw.
        StopCoroutine((Coroutine)timer);
    }

    private IEnumerator OneTimeTimerIEnumerator(Action callback, float dueTimeSecond) {
        yield return new WaitForSeconds(dueTimeSecond);
        callback();
    }

    /// <summary>
    /// Fires first after dueTimeSecond, then every intervalSecond until stopped. For example, due 2
    /// and interval 1 fire at 2, 3 and 4 s.
    /// </summary>
    private IEnumerator TimerIEnumerator(Action callback, float dueTimeSecond, float intervalSecond) {
        yield return new WaitForSeconds(dueTimeSecond);
        while (true) {
            callback();
            yield return new WaitForSeconds(intervalSecond);
        }
    }



    /// <summary>
    /// Set after the first asset-loader load, so later calls use a plain scene load.
    /// </summary>
    private bool isArvinSceneLoaded = false;

    public void LoadArvinScene()
    {
        // In SceneLoaderLocalMode the flag is never set, so every call loads the scene directly.
        if (!isArvinSceneLoaded && !GameUtils.SceneLoaderLocalMode)
        {
            StartCoroutine(AssetLoader.Instance.LoadArvin());
            isArvinSceneLoaded = true;
        }
        else
        {
            SceneManager.LoadScene("Arvin");
        }
    }


}
