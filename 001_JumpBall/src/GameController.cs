/*
 * Runs one match scene of a networked ball game over Photon. Awake wires up sibling components,
 * installs the game logic and subscribes InitGameController to NetworkManager, which later shows
 * either the friends-room lobby or the loading sequence. Room RPCs then deliver colors, map size
 * and tile state, and each one raises a flag on GameLoadingProgressManager. Later RPCs flip and
 * sink tiles after landings, spawn and remove pickups, and move the crown between players. At game
 * over the local player is frozen, and two seconds later the settlement dictionaries stored by
 * RPCRanksCoinsSettlement are read to credit coins and open the result popup with share, rematch
 * and reward-ad actions.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using JumpBall.MasterClientShare;

using com.talrevex.mekuru;
using UnityEngine.Purchasing;

using Honeti;
using Ads;

public class GameController : Photon.PunBehaviour {

	/// <summary>
	/// Assigned in Awake. Many methods here read fields through Instance rather than this, so it
	/// must be set before they run.
	/// </summary>
	public static GameController Instance;
	
	public GameObject PlayerPrefab;

	public GameObject RootPlane;
	public GameObject RootPlaneCenter;
	public GameObject RootPlaneBalls;
	public GameObject RootPlaneTiles;
	public GameObject RootPlaneMisc;
	public GameObject SelfArrow;
	public GameObject Canvas;
    public GameObject CanvasLoadingMain;
    public GameObject CanvasMain;
    public GameObject Canvas_Loading;
    public GameObject Canvas_CreateRoom;
    public GameObject Canvas_UseItem;
    public GameObject Joystick_Canvas;
	public GameObject TopRightAnthor;
	public GameOverPopup mGameOverPopup;
	public GameOverCoinPopup mGameOverCoinPopup;
	public GameObject CloudObj;
	public GameObject CloudStart;
	[SerializeField] private NewGameOverPopup mNewGameOverPopup;

    public GameObject TopCenterAnchor;
    public GameObject LeftTopAnchor;
	public GameObject BallArrowContainer;
	public GameObject BottomCenterAnchor;

	public GameObject SetBtnObj;
	public GameObject NetStatusObj;

	public GameObject groundPreload;

	/// <summary>
	/// Nothing in this class assigns MyPlayer or MyPlayerMove. Game-over, arrow, teammate and
	/// crown-report code dereferences them, so they must be set before those paths run.
	/// </summary>
	public GameObject MyPlayer;
	public PlayerMove MyPlayerMove;

	public GameObject MapObj;
	public MapGenerator MapGenerator;

	AudioSource AudioSource;

	public MapController MapController;
    public GameLoadingController GameLoadingController;
	public GameLoadingProgressManager GameLoadingProgressManager;

	public PositionBitsConverter PositionBitsConverter;

	public EventRepotController mEventRepotController;

	public DebugInfoController DebugInfoController;

	public ParticipantBase biggestBall;

	LoadingPopup mShareLoadingPopup;
	LoadingPopup mShareResultPopup;

    public Borodar.FarlandSkies.CloudyCrownPro.SkyboxController skyBoxController;

	public GameObject MapOverView;
	public Jacovone.PathMagicAnimator pathMagicAnimator;
	public GameObject OverviewCamera;

    public GameObject BiggestBallWin;

	public ReplayUIController ruc;

    /// <summary>
    /// The byte-keyed dictionaries map network player ids to participants. FlipTiles and
    /// RotateTiles look up the killer here, and GetTeammate scans its values. UpdateCrown scans the
    /// name-keyed AllPlayerNameParticipantDict instead, so both maps must hold the same players.
    /// </summary>
    public Dictionary<byte, ParticipantBase> AllPlayerIdParticipantDict = new Dictionary<byte, ParticipantBase>();
    public Dictionary<byte, AIController> AIPlayerIdParticipantDict = new Dictionary<byte, AIController>();
    public Dictionary<byte, PlayerMove> UserPlayerIdParticipantDict = new Dictionary<byte, PlayerMove>();

    public Dictionary<string, ParticipantBase> AllPlayerNameParticipantDict = new Dictionary<string, ParticipantBase>();
    public Dictionary<string, AIController> AIPlayerNameParticipantDict = new Dictionary<string, AIController>();
    public Dictionary<string, PlayerMove> UserPlayerNameParticipantDict = new Dictionary<string, PlayerMove>();



	/// <summary>
	/// Seconds taken by a non-landed tile's 180-degree flip in rotateSingleTile.
	/// </summary>
	public static float TILE_ROTATE_TIME = 0.25f;
	private static int TILE_ROTATE_ANGEL = 180;
	/// <summary>
	/// Duration passed for the landed tile's sink in rotateSingleTile.
	/// </summary>
	private static float TILE_DOWN_TIME;


    /// <summary>
    /// Filled by OnKilledMe with the local player's counters and rank at the moment of death.
    /// </summary>
    private PlayerInGameData mPlayerInGameData = new PlayerInGameData();

    /// <summary>
    /// Whole seconds since the Unix epoch, taken in Awake.
    /// </summary>
    public int mStartSceneTime;
    public GameObject SkillGuide;

    public ARKitManager arKitManager;
	public bool gameOver = false;

    public iPhoneXScreenController ipx;

    private float bgmVolumeUpUnit;
    public GameObject DengLongPrefab;
    private List<GameObject> DenglongList = new List<GameObject>();

    private string _gameId;

    /// <summary>
    /// Static, so it outlives this scene. Start clears it and LocalGameOver sets it.
    /// </summary>
    public static bool sFinishedGame = false;

    public Material skybox;
    public GameObject GroundCube;
    public float UIOriginalScale;

    /// <summary>
    /// Both are set only by RPCRanksCoinsSettlement. OnOfflineOver and OnOnlineOver index them by
    /// the local player id two seconds after game over, so the RPC must have arrived by then, or
    /// the indexer fails.
    /// </summary>
    private Dictionary<byte, int> playerRanksSettlement;
    private Dictionary<byte, int> playerCoinsSettlement;

    public int GameEndTime;
    /// <summary>
    /// Set to true by OnLeaveToMenu when the player leaves on purpose.
    /// </summary>
    public bool leaveNotPopDisconnect;
    private ParticipantBase ownedCrownPlayer;

    /// <summary>
    /// Set by RPCSetGameId.
    /// </summary>
    public string GameId {
        get {
            return _gameId;
        }
    }


    void Awake() {
        // Fetches MapGenerator from MapObj so that a later RPCSetMapSize can call GenerateMap on
        // it.
        InitMapPrefab();

        // The spring UI variant swaps in its own skybox material and refreshes the environment
        // lighting so ambient light matches it.
        if (GameUtils.UIVersion == "spring") {
            RenderSettings.skybox = skybox;
            DynamicGI.UpdateEnvironment();
        }

        Debug.Log ("Game Controller Awake");

        if (NetworkManager.Instance.isARMode)
        {
            CloudObj.SetActive(false);
        }

        // Assigned before UpdateGravity, which reads RootPlaneCenter through Instance in
        // GetScaleRate.
        Instance = this;

		groundPreload.SetActive (true);

        ConfigManager.Instance.updateMapSizeForNonAR();

		InitMode();

		// DebugInfoController is added as a new component. The other three are expected to already
		// sit on this GameObject, and GetComponent gives null if one is missing.
		this.DebugInfoController = this.transform.gameObject.AddComponent<DebugInfoController> ();
		this.GameLoadingController = this.transform.gameObject.GetComponent<GameLoadingController> ();
		this.GameLoadingProgressManager = this.transform.gameObject.GetComponent<GameLoadingProgressManager> ();
		mEventRepotController = this.transform.gameObject.GetComponent<EventRepotController> ();
		mStartSceneTime = getCurrentTimeSecondsUTC ();

		// Gravity scales with the board's local scale, so it must be set after the board objects
		// exist.
		UpdateGravity ();

		// Registers PopupBackToMenu as the close action for this window, so the back action asks
		// before leaving.
		ActiveWindowManager.Instance.registerCloseAction (PopupBackToMenu, true);
		ActiveWindowManager.Instance.isFreezeEscape = true;

        GameLoadingController.SetLoadingPanelVisiblity(true);

		// Paired with the removal in OnDestroy, so the subscription lives exactly as long as this
		// controller.
		NetworkManager.Instance.OnInitGameController += InitGameController;
        SkillGuide.SetActive(false);

        AssetLoader.Instance.UnloadUnusedAssets ();

        // Registers the periodic report callbacks defined at the end of this class.
        injectDrug ();
        DortevoReport.Send (EventTag.GAME_SCENE_LOADED, mEventRepotController.getReportDicBase ());
    }


	/// <summary>
	/// Confirming calls OnLeaveToMenu directly, so unlike LeaveToMenu it still leaves after game
	/// over.
	/// </summary>
	private void PopupBackToMenu() {

		PopupsManager.Instance.OpenAlertPopup (I18N.instance.getValue ("^GAME_CONT_HOME"), I18N.instance.getValue ("^GAME_CONT_BACK_HOME"), null, OnLeaveToMenu);
	}

    void Start() {
        Debug.Log ("Arvin Scene Loaded");
        NetworkManager.Instance.fsmMain.SendEvent("Arvin Scene Loaded");

        if (skyBoxController != null) {
            // Each match starts with a random moon size between 0.2 and 1 and time of day 50.
            // Update then advances the time of day every frame.
            Borodar.FarlandSkies.Core.Helpers.Singleton<Borodar.FarlandSkies.CloudyCrownPro.SkyboxController>.Instance.MoonSize = UnityEngine.Random.Range(0.2f, 1f);
            Borodar.FarlandSkies.Core.Helpers.Singleton<Borodar.FarlandSkies.CloudyCrownPro.SkyboxDayNightCycle>.Instance.TimeOfDay = 50;
        }

        UIOriginalScale = ScreenAutoFit.UIOriginalScale;

        // On devices flagged isIPhoneX, the loading canvas scales by height (1 = height, 0 =
        // width). InitGameController and RPCStartGame repeat this before loading starts.
        if (ConfigManager.Instance.isIPhoneX && Canvas_Loading != null) {
            CanvasScaler tmpCS = Canvas_Loading.GetComponent<CanvasScaler>();
            tmpCS.matchWidthOrHeight = 1f;
            Debug.LogFormat("----------------------------------------loading match height 1");
        }

        // When entering a friends room, the lobby canvases replace the loading panel and a loading
        // popup stays open until InitGameController closes it.
        if (CartoonMenuController.sEnterCreateRoom)
        {
            GameController.Instance.GameLoadingController.SetLoadingPanelVisiblity(false);

            Canvas_CreateRoom.SetActive(true);
            Canvas_UseItem.SetActive(true);

            PopupsManager.Instance.OpenLoadingPopup(string.Empty);
        }
        else {
            Canvas_CreateRoom.SetActive(false);
            Canvas_UseItem.SetActive(false);
        }

        // Resets the static flag so a result from the previous scene doesn't carry over.
        sFinishedGame = false;

        if (NetworkManager.Instance.isARMode) {
            MapStoneController.Instance.Hidden();
        }
	}

	private void PopUpRoomName()
	{
		Debug.LogWarning ("RoomName:" + PhotonNetwork.room.Name);
	}

	void OnDestroy () {
        NetworkManager.Instance.OnInitGameController -= InitGameController;
	}

	/// <summary>
	/// Invoked through NetworkManager.OnInitGameController. In friends-room mode it shows the lobby
	/// with the stored room name; otherwise it shows the game canvas and starts the loading
	/// progress right away.
	/// </summary>
	public void InitGameController()
	{
        gameOver = false;
		if(CartoonMenuController.sEnterCreateRoom)
		{
			Canvas.SetActive (false);
			Canvas_CreateRoom.SetActive (true);

			CreateRoomController.instance.RoomIdTXT.text = CartoonMenuController.sRoomName;

            PopupsManager.Instance.CloseLoadingPopup();
        }
		else{
			Canvas.SetActive (true);
			Canvas_CreateRoom.SetActive (false);
            if (ConfigManager.Instance.isIPhoneX && Canvas_Loading != null) {
                CanvasScaler tmpCS = Canvas_Loading.GetComponent<CanvasScaler>();
                tmpCS.matchWidthOrHeight = 1f;
                Debug.LogFormat("----------------------------------------loading match height 1");
            }
            this.GameLoadingProgressManager.StartLoading ();
		}
	}

    public override void OnJoinedRoom ()
	{
		// AllBufferedViaServer routes the call through the server to every client, the sender
		// included, and keeps it buffered, so players who join later also receive every earlier
		// join.
		photonView.RPC("RPCCreateRoomPlayerJoined",PhotonTargets.AllBufferedViaServer, PhotonNetwork.player.ID, UserDao.Instance.UserId, UserDao.Instance.UserName, CartoonMenuController.sName, UserDao.Instance.AvatarUrl);
	}

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
		// Only acts while the lobby is visible; once the match has started, a departure doesn't
		// touch the saved lobby list.
		if (CreateRoomController.instance != null && CreateRoomController.instance.gameObject.GetActive ()) 
		{
			CreateRoomController.instance.RemovePlayer(otherPlayer.ID);
		}
    }

	[PunRPC]
	public void RPCCreateRoomPlayerJoined(int id, string userId, string name, string nickName, string iconUrl)
	{
		// Buffered calls also arrive here for late joiners, and they are ignored when the lobby
		// isn't active.
		if (CreateRoomController.instance != null && CreateRoomController.instance.gameObject.GetActive ()) 
		{
			var newPlayer = new CreateRoomController.CreateRoomPlayer();
			newPlayer.id = id;
			newPlayer.userId = userId;
			newPlayer.name = name;
			newPlayer.nickName = nickName;
			newPlayer.iconUrl = iconUrl;
			// The entry whose Photon id equals the local player's id becomes the lobby's myPlayer.
			if(id == PhotonNetwork.player.ID)
			{
				CreateRoomController.instance.myPlayer = newPlayer;
			}

			CreateRoomController.instance.AddPlayer(newPlayer);
		}
	}

	public void SendAllPlayerStartGameRPC()
	{
		// Start goes through CommandReceiver as the NamedRoomStartGame command rather than as a
		// direct RPC.
		CommandReceiver.Instance.SendCommand ("NamedRoomStartGame");
    }

	[PunRPC]
	public void RPCStartGame()
	{
		// Does something only in friends-room mode, where loading was held back by
		// InitGameController. It hides the lobby, saves the player list and starts loading.
		if(CartoonMenuController.sEnterCreateRoom)
		{
			Canvas.SetActive (true);
			Canvas_CreateRoom.SetActive (false);
            Canvas_UseItem.SetActive (false);

			CreateRoomController.instance.SkinObj.SetActive(false);

			CreateRoomController.instance.SavePlayerList ();

            if (ConfigManager.Instance.isIPhoneX && Canvas_Loading != null) {
                CanvasScaler tmpCS = Canvas_Loading.GetComponent<CanvasScaler>();
                tmpCS.matchWidthOrHeight = 1f;
                Debug.LogFormat("----------------------------------------loading match height 1");
            }
            this.GameLoadingProgressManager.StartLoading ();
		}
	}

	public void SendNickNameChangedRPC()
	{
		// An empty or null field restores the previous name in the else branch instead of sending
		// it.
		if (CreateRoomController.instance.NickTF.text != null && CreateRoomController.instance.NickTF.text != string.Empty) {

			// For the China build or Simplified Chinese, a name rejected by PingBi.IsPingbi clears
			// the field and returns without saving or broadcasting.
			if (ChinaPublish.IsChinaPublish || LangController.Instance.getLangCode () == LanguageCode.SC) {
				if (PingBi.IsPingbi (CreateRoomController.instance.NickTF.text)) {
					PopupsManager.Instance.OpenOneAlertTitlePopup ("名称非法", null);
					CreateRoomController.instance.NickTF.text = string.Empty;
					return;
				}

			}

			CartoonMenuController.sName = CreateRoomController.instance.NickTF.text;
			UserManager.Instance.saveLocalInputName (CartoonMenuController.sName);
			// Saved locally, then broadcast buffered under the user id. Late joiners replay every
			// change in order, so the last one wins.
			photonView.RPC ("RPCNickNameChanged", PhotonTargets.AllBufferedViaServer, UserDao.Instance.UserId, CreateRoomController.instance.NickTF.text);
		} else {
			CreateRoomController.instance.NickTF.text = CartoonMenuController.sName;
		}
	}

	[PunRPC]
	public void RPCNickNameChanged(string userId, string nickName)
	{
		if (CreateRoomController.instance != null && CreateRoomController.instance.gameObject.GetActive ()) 
		{
			CreateRoomController.instance.UpdateNickName (userId, nickName);
		}
	}

	public void SendColorChangedRPC(byte colorByte)
	{
		// Buffered like the nickname change, so late joiners see the current color.
		photonView.RPC("RPCColorChanged", PhotonTargets.AllBufferedViaServer, UserDao.Instance.UserId, colorByte);
	}

	[PunRPC]
	public void RPCColorChanged(string userId, byte colorByte)
	{
		if (CreateRoomController.instance != null && CreateRoomController.instance.gameObject.GetActive ()) 
		{
			CreateRoomController.instance.UpdateColorUI (userId, colorByte);
		}
	}

	[PunRPC]
	public void PlayFireworks()
	{
		fireworks.Instance.PlayFireworks();
	}

	public float GetScaleRate()
	{
		Vector3 scale = Instance.RootPlaneCenter.transform.localScale;
		// Mean of the board's x and z scale. For example, a scale of (2, 1, 4) gives 3.
		float rate = (scale.x + scale.z) / 2;

		return rate;
	}

	public void UpdateGravity()
	{
		// Gravity grows with the board scale. A rate of 0.5 gives -10 on y, so falls keep pace
		// with a smaller board.
		Physics.gravity = new Vector3 (0, -20 * GetScaleRate (), 0);
	}

	public int getCurrentTimeSecondsUTC()
	{
		// Seconds since the Unix epoch in UTC, truncated to int.
		DateTime startTimeBase = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		TimeSpan tSpan = DateTime.UtcNow - startTimeBase;
		return (int)tSpan.TotalSeconds;
	}

	private Dictionary<byte, string> _colorsDict;
	private Dictionary<byte, Color> _unityColorsDict;

	public Dictionary<byte, string> ColorsDict
	{
		get {
			return _colorsDict;
		}
	}

	public Dictionary<byte, Color> UnityColorsDict
	{
		get {
			return _unityColorsDict;
		}
	}

	public bool IsInitFinished = false;

    /// <summary>
    /// colors and colorIndex are parallel arrays. A duplicate index makes Dictionary.Add throw, and
    /// a colorIndex shorter than colors fails on indexing.
    /// </summary>
    [PunRPC]
    public void RPCReceiveAllColors(string[] colors, byte[] colorIndex)
    {
		PopUpRoomName();
		
		_colorsDict = new Dictionary<byte, string>();
		_unityColorsDict = new Dictionary<byte, Color> ();
		for (var i = 0; i < colors.Length;i++)
		{
			_colorsDict.Add(colorIndex[i], colors[i]);

			Color color;
			// Colors arrive as hex without a leading '#', so one is prepended for parsing. For
			// example, "FF0000" becomes red.
			ColorUtility.TryParseHtmlString ("#"+colors[i], out color);
			_unityColorsDict.Add(colorIndex[i], color);
		}


		// One of the flags GameLoadingProgressManager waits on before the game can start.
		this.GameLoadingProgressManager.IsReceiveAllColors = true;
    }

    [PunRPC]
    public void RPCUpdateTilesInfo(byte[] colors, byte[] skinIds, int[] pickUpsValue, byte[] tilesOwnerPlayerid)
    {
        // Every array is read by the position of the tile in MapController.getTiles(), so the
        // sender must use the same tile order and send at least one entry per tile.
        List<TileController> tiles = MapController.getTiles();
        for (int i = 0; i < tiles.Count; i++)
        {
            TileController tc = tiles[i];
            TileController t = tc;
            t.OwnerPlayerId = tilesOwnerPlayerid[i];
            t.tileSkinId = skinIds[i].ToString();
            t.setTileColor(colors[i]);

            // Init PickUps
            if (pickUpsValue[i] >= -0.001)

            {
                t.producePickUp(tc.transform.localPosition, pickUpsValue[i]);
            }
            else
            {
                t.removePickUp();
            }
        }

		GameLoadingProgressManager.IsReceiveTilesColor = true;
    }


    [PunRPC]
    void RPCSetGameId(string gameId)
    {
        _gameId = gameId;
    }

	[PunRPC]
	void RPCSetMapSize(Vector2 mapSize)
	{
        // Clears tiles from any earlier map so that a repeated size RPC doesn't stack a second
        // board.
        if (null != MapController)
        {
            MapController.DeleteAllTiles();
        }

		// MapGenerator and MapController must agree on the size before GenerateMap builds the
		// tiles.
		this.MapGenerator.MapSize = mapSize;
		MapController.MapSize = mapSize;

		this.MapGenerator.GenerateMap (this);
		// The converter takes the size truncated to ints. For example, (20.0, 20.0) becomes 20 by
		// 20.
		PositionBitsConverter = new JumpBall.MasterClientShare.PositionBitsConverter ((int)mapSize.x, (int)mapSize.y);

        GameLoadingProgressManager.IsReceiveMapSize = true;

        // The Denglong objects are placed around the new board only when a prefab is assigned.
        if (DengLongPrefab != null) CreateDenglong();
    }

	/// <summary>
	/// Returns every participant that has the local player's color, except the local player. The
	/// list is empty when nobody shares it.
	/// </summary>
	public List<ParticipantBase> GetTeammate()
	{
		List<ParticipantBase> allParticipant = Instance.AllPlayerIdParticipantDict.Values.ToList ();
		List<ParticipantBase> teammate = new List<ParticipantBase> ();
		byte myColor = Instance.MyPlayerMove.MyColor;

		for (int i = 0; i < allParticipant.Count; i++) 
		{
			ParticipantBase pb = allParticipant [i];
			if (pb.MyColor == myColor && pb.PlayerId != Instance.MyPlayerMove.PlayerId) {
				teammate.Add (pb);
			}
		}

		return teammate;
	}

	public GameLogicBase gameLogic;

	public void InitMode()
	{
        // GameLogicEndless is the only game logic installed here.
        gameLogic = this.gameObject.AddComponent<GameLogicEndless> ();
	}

	public Material ARArrowMaterial;

	public void SetSelfArrow()
	{
        // In AR mode the arrow gets the AR material before it is shown.
        if (NetworkManager.Instance.isARMode) {            
            //original model prefab could change to centric blue color(here we does not use it)
            Renderer render = SelfArrow.GetComponentInChildren<Renderer>();
            render.material = ARArrowMaterial;
        }

        // The arrow is parented to the local ball's model, 2.5 units above it, so it follows the
        // ball.
        SelfArrow.transform.SetParent (MyPlayerMove.mModel.transform);
        SelfArrow.transform.localPosition = new Vector3 (0f, 2.5f, 0f);
        SelfArrow.transform.localScale = new Vector3 (1f, 1f, 1f);
		SelfArrow.SetActive (true);

        if (!CartoonMenuController.sARMode) {
            // Outside AR the arrow hides after three seconds. Invoke finds the method by name, so
            // renaming HideSelfArrow breaks this.
            Invoke ("HideSelfArrow", 3f);
        }
    }

	public void HideSelfArrow()
	{
		SelfArrow.SetActive (false);
	}

	public void FSMStart()
	{
		// Only the master client marks itself in the debug overlay.
		if (PhotonNetwork.isMasterClient) {
			masterInit();
		}
	}

	void masterInit()
	{
        DebugInfoController.setMaster(true);
	}


	void FixedUpdate()
	{

	}

	void Update() {
        if (null != skyBoxController) {
            // Adds 100 time-of-day units every 185 seconds. For example, a 0.0185 s frame adds
            // 0.01.
            Borodar.FarlandSkies.Core.Helpers.Singleton<Borodar.FarlandSkies.CloudyCrownPro.SkyboxDayNightCycle>.Instance.TimeOfDay += Time.deltaTime / 185f * 100f;
            float time = Borodar.FarlandSkies.Core.Helpers.Singleton<Borodar.FarlandSkies.CloudyCrownPro.SkyboxDayNightCycle>.Instance.TimeOfDay;

            // The moon light is turned off on every frame.
            Borodar.FarlandSkies.Core.Helpers.Singleton<Borodar.FarlandSkies.CloudyCrownPro.SkyboxController>.Instance.MoonLight.enabled = false;
        }

        // In AR the arrow is rescaled each frame by 0.35 divided by the player's scale. For
        // example, a player scale of 0.7 gives 0.5, so the arrow shrinks as the ball grows.
        if (NetworkManager.Instance.isARMode && SelfArrow.GetActive()) {

			float scale = 0.35f / MyPlayer.transform.localScale.x;
			SelfArrow.transform.localScale = new Vector3 (scale, scale, scale);
			SelfArrow.transform.localPosition = new Vector3 (0f, 1.5f, 0f);
		}
	}

    public void InitMapPrefab() {
        Quaternion q = new Quaternion(0, 0, 0, 0);

			// Only fetches the generator component. The map itself is built later in
			// RPCSetMapSize.
			this.MapGenerator = MapObj.GetComponent<MapGenerator> ();
    }

	/// <summary>
	/// Asks MapController for the tiles around v3 within the bounds in v4, clipped to
	/// TEN_WORD_SHAPE. RotateTiles treats the first tile returned as the attack center.
	/// </summary>
	List<TileController> getNeedRotateTiles(Vector3 v3, Vector4 v4) {
		return MapController.getUpdateCoordinates (v3, v4, MapController.CLIP_SHAPE.TEN_WORD_SHAPE);
	}

	TileController getFalledTile(Vector3 v3) {
		return MapController.getFalledTileWithCoordinate (v3);
	}

    [PunRPC]
    void FlipTiles(byte killerId, Vector2 firstV2, Vector2 secondV2, Vector3 v) {
		// Landings that arrive before the local player is ready to start are dropped entirely, so
		// no tile changes owner.
		if (!this.GameLoadingProgressManager.IsPlayerReadyToStartGame) {
			return;
		}

        // When the local player is the attacker, the attack range (firstV2.x) and level are
        // reported.
        if (killerId == MyPlayerMove.PlayerId) {
            Dictionary<string, object> tmp = mEventRepotController.getReportDicBase();
            tmp ["R"] = (int)firstV2.x;
            tmp ["L"] = MyPlayerMove.Level;
            DortevoReport.Send (EventTag.FALL_ATTACK_RANAGE, tmp);
        }

		RotateTiles (getNeedRotateTiles (v, new Vector4(firstV2.x, firstV2.y, secondV2.x, secondV2.y)), getFalledTile(v),killerId);
		ParticipantBase killerPb = null;
		AllPlayerIdParticipantDict.TryGetValue (killerId, out killerPb);

		// Only a crowned killer above level 15 shakes the camera.
		if (killerPb != null && killerPb.Level > 15 && killerPb.crownModel.GetActive ()) {
			shakeCamera (firstV2.x);
		}
    }

	void RotateTiles(List<TileController> neededUpdateTiles, TileController falledTile,byte killerId) {
		ParticipantBase killerPb = null;
		// An unknown killer id means no tile changes at all.
		if (!AllPlayerIdParticipantDict.TryGetValue(killerId, out killerPb)) {
			return;
		}

		TileController centerTile = null;// the tile where attack center
		for(int i=0;i < neededUpdateTiles.Count;i++)
		{
			TileController tc;
			float time = 0;
			// The first tile changes at once. Every other tile waits a delay that grows with its
			// distance from that center, so the flip spreads outward as a wave.
			if(i == 0)
			{
				centerTile = neededUpdateTiles[i];
				rotateSingleTile(centerTile, killerPb,falledTile);
			}else
			{
				if(centerTile != null)
				{
					tc = neededUpdateTiles[i];
					Vector3 distance = tc.transform.localPosition - centerTile.transform.localPosition;
					// Distance in tile widths. Below 6 the delay is 0.00139·d³, for example d = 5
					// gives about 0.174 s. From 6 on it is 0.00556·d² + 0.03333·d, for example d =
					// 6 gives about 0.400 s and d = 10 about 0.889 s.
					float diyalZahl = distance.magnitude / tc.transform.localScale.x;
					if(diyalZahl < 6f)
					{
						time = 0.00139f * diyalZahl * diyalZahl * diyalZahl;
					}else
					{
						time = 0.00556f * diyalZahl *diyalZahl + 0.03333f* diyalZahl;
					}

					StartCoroutine(executeTileRotateAfterTime(time,tc,killerPb,falledTile));		
				}


			}
		}
	}

	/// <summary>
	/// Waits the computed delay, then applies the same change as the center tile unless the killer
	/// reference is null by then.
	/// </summary>
	IEnumerator executeTileRotateAfterTime(float time, TileController tc,ParticipantBase killerPb, TileController falledTile)
	{
		yield return new WaitForSeconds(time);
		if(null != killerPb)
		rotateSingleTile(tc,killerPb,falledTile);
	}

	private void rotateSingleTile(TileController tc,ParticipantBase killerPb, TileController falledTile)
	{
		// Ownership and color always pass to the killer, whether the tile sinks or flips.
		tc.OwnerPlayerId = killerPb.PlayerId;
		tc.setTileColor(killerPb.MyColor);
		
		// num is the ball radius at which a sphere resting on a tile of half-width TILE_WIDTH/2
		// sags exactly TILE_HEIGHT_SCALE into it, that is (a² + h²) / 2h. num2 is the killer's
		// radius, taken as half its x scale.
		float num = (Mathf.Pow(MapGenerator.TILE_WIDTH / 2f, 2f) + Mathf.Pow(MapGenerator.TILE_HEIGHT_SCALE, 2f)) / (2f * MapGenerator.TILE_HEIGHT_SCALE) ;
		float num2 = killerPb.transform.localScale.x / 2f;
		if (falledTile == tc) {
			float num3 = MapGenerator.TILE_HEIGHT_SCALE;
			// Balls up to that radius sink the tile the full TILE_HEIGHT_SCALE. Larger ones use
			// the smaller root r − √(r² − a²). For example, with a = 0.5 and h = 0.25, num is
			// 0.625, and a radius of 1 gives about 0.134.
			if (num2 <= num) {
				num3 = MapGenerator.TILE_HEIGHT_SCALE;
			} else {
				float num4 = 4f * Mathf.Pow (num2, 2f) - 4f * Mathf.Pow (MapGenerator.TILE_WIDTH / 2f, 2f) ;
				num3 = Mathf.Min ((2f * num2 + Mathf.Sqrt (num4)) / 2f, (2f * num2 - Mathf.Sqrt (num4)) / 2f);
			}

			// Recovery rate grows with the killer's level. For example, level 5 gives 1.0.
			float downRate = 0.5f + killerPb.Level * 0.1f;
			tc.chageYPositionWithRecovery (num3, TILE_DOWN_TIME, downRate);
		} else {
			// Every other tile flips 180 degrees about its own rotate axis over TILE_ROTATE_TIME.
			tc.onRotate (TILE_ROTATE_ANGEL, tc.getRotateAxis (), TILE_ROTATE_TIME);
		}


    }

	[PunRPC]
	public void RPCRanksCoinsSettlement(Dictionary<byte, int> playerRanks, Dictionary<byte, int> playerCoins)
	{
		// Kept until the over handlers read them two seconds after LocalGameOver.
		playerRanksSettlement = playerRanks;
		playerCoinsSettlement = playerCoins;
	}

    [PunRPC]
    public void RPCGameOver() {
		// Runs the same local shutdown as LocalGameOver, then also sends the PLAY_AGAIN report.
		LocalGameOver ();
		DortevoReport.Send (EventTag.PLAY_AGAIN, mEventRepotController.getReportDicBase ());
    }

	public void LocalGameOver() {
		// Local multiplay stops beacon scanning and clears its flag, so the next game doesn't keep
		// it on.
		if (NetworkManager.Instance.isLocalMultiPlay) {
			NetworkManager.Instance.iBeaconManager.StopScanIBeacon ();
			NetworkManager.Instance.isLocalMultiPlay = false;
		}

		RankController.Instance.StopUpdateUI ();

        // From here on KilledMe and LeaveToMenu do nothing, and DisconnectFromServer is ignored
        // unless a rematch has started.
        gameOver = true;

        MyPlayerMove.Fsm.SendEvent("ToStop");
		MyPlayerMove.StopCamera ();
		MyPlayerMove.ShowGameOverCrownAnimation ();

		CameraController tmpCamera = Camera.main.GetComponent<CameraController>();
		tmpCamera.showEndAnimation = true;

        if (skyBoxController != null) {
            skyBoxController.CloudsOffset = 0.45f;
        }

		MoveBtController.Instance.gameObject.SetActive (false);
		JumpBtController.Instance.gameObject.SetActive (false);


		int rank = RankController.Instance.GetMyRank ();
		int pickUpCount = MyPlayerMove.pickUpCount;
		int killCount = MyPlayerMove.KilledCount;
		int deadCount = MyPlayerMove.DiedCount;

        AudioManager.instance.playGameAudioWithName("20_end", true);
        AudioManager.instance.StopSlowdown ();

		// The coin result comes two seconds later, from a handler chosen by Photon offline mode.
		// Invoke finds it by name.
		if (PhotonNetwork.offlineMode) {
			Invoke ("OnOfflineOver", 2f);
		} else {
			Invoke ("OnOnlineOver", 2f);
		}

		sFinishedGame = true;

		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["T"] = mEventRepotController.getGameRunTime ();
		DortevoReport.Send (EventTag.GAME_TIME, tmpDic);
    }

	/// <summary>
	/// Credits the settled coins and the daily counter unless today's cap is reached. In that case
	/// -1 goes to the popup in place of a coin amount.
	/// </summary>
	void OnOfflineOver() {
		int rank = playerRanksSettlement [MyPlayerMove.PlayerId];
		int coins = playerCoinsSettlement [MyPlayerMove.PlayerId];

		if (!UserDao.Instance.IsUserReachTodayMaxCoins) {
			UserDao.Instance.MoneyInt = UserDao.Instance.MoneyInt + coins;
			UserDao.Instance.LimitingCoinsGainedLastDay = UserDao.Instance.LimitingCoinsGainedLastDay + coins;
			openGameOverPopup (coins, rank);
		} else {
			openGameOverPopup (-1, rank);
		}
	}

	void OnOnlineOver() {
		// Requests the last game's coin result first, then credits the same way as offline mode.
		UserManager.Instance.GetLastGameCoin(OnOfflinePlayDelegate);

		int rank = playerRanksSettlement [MyPlayerMove.PlayerId];
		int coins = playerCoinsSettlement [MyPlayerMove.PlayerId];

        // AR matches credit nothing and show 0 coins.
        if (!NetworkManager.Instance.isARMode) {
			if (!UserDao.Instance.IsUserReachTodayMaxCoins) {
				UserDao.Instance.MoneyInt = UserDao.Instance.MoneyInt + coins;
				UserDao.Instance.LimitingCoinsGainedLastDay = UserDao.Instance.LimitingCoinsGainedLastDay + coins;
				openGameOverPopup (coins, rank);
			} else {
				openGameOverPopup (-1, rank);
			}
        } else {
            // display only
            openGameOverPopup (0, rank);                    
        }
	}

	private void OnOfflinePlayDelegate(bool isOK, int gotCoins)
	{

	}

	void openGameOverPopup(int coins, int rank) {
		// This hides the controls and resets the canvas scaler to width. The device check below
		// then sets it back to height, so these two steps must stay in this order.
		setControllAreaVisiblity (false);

        if (ConfigManager.Instance.isIPhoneX) {
            CanvasScaler tmpCS = Canvas.GetComponent<CanvasScaler>();
            tmpCS.matchWidthOrHeight = 1f;
            Debug.LogFormat("----------------------------------------match height 1");
            if (ipx != null) {
                ipx.removeBottomMargin();
            }
        }

		int pickUpCount = MyPlayerMove.pickUpCount;
		int killCount = MyPlayerMove.KilledCount;
		int deadCount = MyPlayerMove.DiedCount;
		

            // The coin value is passed twice, and the Share, Rematch and ILikeAds handlers become
            // the popup's buttons.
            mNewGameOverPopup.OpenWithData (rank, coins, coins, this.OnShare, this.Rematch, this.ILikeAds);

            UserManager.Instance.updateRateConditionForGameResult (rank, killCount);

            AudioManager.instance.playGameAudioWithName ("21_win", false);

            // A winner hears a random voice line. Random.Range(1, 5) on ints gives 1 to 4, and 4
            // falls to the default line.
            if (rank == 1) {
                int ran = UnityEngine.Random.Range (1, 5);
                string tmpLang = " ";
                switch (ran) {
                case 1:
                    tmpLang = "18_YouWin_2";
                    break;
                case 2:
                    tmpLang = "19_Victory_1";
                    break;
                case 3:
                    tmpLang = "20_Victory_2";
                    break;
                default:
                    tmpLang = "17_YouWin_1";
                    break;
                }
                AudioManager.instance.playGameAudioWithName (tmpLang, false);
            }

		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic ["R"] = rank;
		tmpDic ["V"] = pickUpCount;
		tmpDic ["K"] = killCount;
		tmpDic ["D"] = deadCount;
		tmpDic ["A"] = MapController.Instance.getMyTilesCount (MyPlayerMove.MyColor);
		tmpDic ["C"] = coins;

        // Mode code: 1 offline, 4 AR, 3 friends room, otherwise 2. The checks run in that order,
        // so the first match wins.
        if (NetworkManager.Instance.isOfflineMode()) {
            tmpDic ["M"] = 1;
		} else if (NetworkManager.Instance.isARMode) {
			tmpDic ["M"] = 4;
		} else if (CartoonMenuController.sEnterCreateRoom) {
			tmpDic ["M"] = 3;
		} else {
			tmpDic ["M"] = 2;
		}

		// Crown time is divided by 1000 for the report.
		tmpDic ["H"] = MyPlayerMove.TotalKeepCrownTime / 1000;

		DortevoReport.Send (EventTag.MATCH_OVER, tmpDic);
    }

    private void bgmBackToNoraml() {
    }

    private void bgmVolumeUp() {
    }


	private bool startRematch = false;
	private void Rematch(int coins) {
		// Lets DisconnectFromServer show its popup again even though gameOver is set.
		startRematch = true;
		// In a friends room the flags switch from create to enter, and the main state machine
		// jumps back to InitialEndless so the same room is rejoined. Otherwise it leaves to the
		// menu.
		if (CartoonMenuController.sEnterCreateRoom) {
			CartoonMenuController.sCreateNamedRoom = false;
			CartoonMenuController.sEnterNamedRoom = true;
			NetworkManager.Instance.fsmMain.SetState ("InitialEndless");

			AudioManager.instance.switchBGM (0);
        } else {
			OnLeaveToMenu ();
		}
    }

    private void iTweenCameraGameOver() {
		// Moves the main camera up 1.5 and back 1.5 along a linear path over 2 seconds.
		Hashtable hashtable = new Hashtable ();
		hashtable.Add ("easetype", "linear");
		hashtable.Add ("position", new Vector3 (Camera.main.transform.localPosition.x, Camera.main.transform.localPosition.y + 1.5f, Camera.main.transform.localPosition.z - 1.5f));
		hashtable.Add ("time", 2f);

		iTween.MoveTo (Camera.main.gameObject, hashtable);
	}

	/// <summary>
	/// Start-time variant: it also toggles the top-right and left-top anchors and only disables the
	/// arrow renderers, leaving the arrow container active.
	/// </summary>
	public void setControllAreaVisiblityInStart(bool visible)
	{
		MyPlayerMove.NameText.text = MyPlayerMove.PlayerName;

		TopCenterAnchor.SetActive (visible);
		TopRightAnthor.SetActive (visible);
		LeftTopAnchor.SetActive (visible);
		SetBtnObj.SetActive (visible);
		NetStatusObj.SetActive (visible);

		Renderer[] arrowRenderers = BallArrowContainer.gameObject.GetComponentsInChildren<Renderer> ();
		foreach (Renderer arrowRenderer in arrowRenderers) {
			arrowRenderer.enabled = visible;
		}

		BottomCenterAnchor.SetActive (visible);
		Joystick_Canvas.SetActive (visible);
		Debug.LogFormat ("setControllAreaVisiblityInStart,{0}", visible);
    }

	/// <summary>
	/// Game-over variant: it also hides the level UI and the reborn UI, deactivates the whole arrow
	/// container, and sets the canvas scaler back to width.
	/// </summary>
	void setControllAreaVisiblity(bool visible) {
		GameTopUIController.Instance.levelUI.SetActive (visible);
		MyPlayerMove.NameText.text = MyPlayerMove.PlayerName;

		TopCenterAnchor.SetActive (visible);

        SetBtnObj.SetActive(visible);
		NetStatusObj.SetActive (visible);
		BallArrowContainer.SetActive (visible);

		BottomCenterAnchor.SetActive (visible);
		Joystick_Canvas.SetActive (visible);

        GameRebornUIController.Instance.gameObject.SetActive (false);

        CanvasScaler tmpCS = Canvas.GetComponent<CanvasScaler>();
        tmpCS.matchWidthOrHeight = 0f;
        Debug.LogFormat("----------------------------------------match height 0");
    }

    public void OnKilledMe() {
		// Snapshots the counters and rank at the moment of death, before the delayed reborn
		// screen.
		mPlayerInGameData.diedCount = MyPlayerMove.DiedCount;
		mPlayerInGameData.killedCount = MyPlayerMove.KilledCount;
		mPlayerInGameData.pickUpCount = MyPlayerMove.pickUpCount;
		mPlayerInGameData.myGameRank = RankController.Instance.GetMyRank ();

		// The reborn UI appears 1.5 seconds after death, and only if the game hasn't ended in the
		// meantime.
		Invoke ("KilledMe",1.5f);
	}

	public void KilledMe()
	{
        if (gameOver) return;       
        showGameReviveStoreAd();
		// Shows who killed the local player, read from MyPlayerMove.killer.
		GameRebornUIController.Instance.ShowRebornUI (MyPlayerMove.killer.PlayerName);
    }

    /// <summary>
    /// AR takes precedence, then friends room, then offline versus online.
    /// </summary>
    public ADSABController.MODEL_AD_MAP getGameAdModel() {

		if (NetworkManager.Instance.isARMode) {
			return ADSABController.MODEL_AD_MAP.AR;
		}

		if (CartoonMenuController.sEnterCreateRoom) {
			return ADSABController.MODEL_AD_MAP.VS_FRIENDS;
		}

        return NetworkManager.Instance.isOfflineMode() ? ADSABController.MODEL_AD_MAP.OFFLINE : ADSABController.MODEL_AD_MAP.ONLINE;
    }

    public void showGameReviveStoreAd() {
        // The revive interstitial is considered only after the beginner phase is done, only in
        // offline mode, and only when ADSABController allows it. The callbacks are attached before
        // showing.
        if (UserManager.Instance.CheckIfBeginnersFinshed()) {
            if (getGameAdModel() == ADSABController.MODEL_AD_MAP.OFFLINE) {
                if (ADSABController.getInstance ().shouldShowGameOfflineRebornAd ()) {
                    Ads.ADSHelper.getInstance().addAvidlyInterstitialDidShowCallback(avidlyOfflineRebornDidOpenCallback).addAvidlyInterstitialDidCloseCallback(avidlyOfflineRebornDidCloseCallback).showInterstitialAd(EventTag.OFFLINE_GAME_REBORN, ADSABController.GAME_OFFLINE_REBORN_AD_CD_TIME);
                }
            }
        }
    }

	public void ILikeAds(int coins)
	{
		// The reward-ad callbacks are chained before showRewardAd, so they are in place when the
		// ad reports back. The AD_SHOW report carries S = 3 and the offered coins.
		ADSHelper.getInstance().addAvidlyRewardDidOpenCallback(avidlyRewardDidOpenCallback).addAvidlyRewardDidCloseCallback(avidlyRewardDidCloseCallback).addAvidlyRewardDidAbandonCallback(avidlyRewardDidAbandonCallback).addAvidlyRewardDidGivenCallback(avidlyBnousRewardDidGivenCallback).showRewardAd (EventTag.BNOUS_REWARD_AD, string.Empty);
		Dictionary<string, object> tmp = mEventRepotController.getReportDicBase ();
		tmp["S"] = 3;
		tmp["R"] = coins;
		DortevoReport.Send (EventTag.AD_SHOW, tmp);
	}

    public void avidlyOfflineRebornDidOpenCallback(string id, string msg) {
        AudioManager.instance.StopBGM();
        // Counts offline revive ad plays in PlayerPrefs, starting from 0 when the key is absent.
        int offlineRebornAdPlayTime = PlayerPrefs.GetInt(ADSABController.GAME_OFFLINE_REBORN_AD_PLAY_TIME, 0) + 1;
        PlayerPrefs.SetInt(ADSABController.GAME_OFFLINE_REBORN_AD_PLAY_TIME, offlineRebornAdPlayTime);
    }

    public void avidlyOfflineRebornDidCloseCallback(string id, string msg) {
        CartoonMenuController.instance.setupSound();
    }

	public void avidlyRewardDidOpenCallback(string id, string msg)
	{
        AudioManager.instance.StopBGM();
    }

	public void avidlyRewardDidCloseCallback(string id, string msg)
	{
        CartoonMenuController.instance.setupSound();
    }

	public void avidlyRewardDidAbandonCallback(string id, string msg)
	{
		CartoonMenuController.instance.setupSound();
    }

	public void avidlyBnousRewardDidGivenCallback(string id, string msg)
	{
		// Counts rewarded plays, then asks the server for the reward behind a wait popup.
		int checkingAdPlayTime = PlayerPrefs.GetInt (ADSABController.CHECKING_AD_PLAY_TIME, 0) + 1;
		PlayerPrefs.SetInt (ADSABController.CHECKING_AD_PLAY_TIME, checkingAdPlayTime);
        CartoonMenuController.instance.setupSound();

        PopupsManager.Instance.OpenLoadingPopup(Honeti.I18N.instance.getValue ("^POPS_PLS_WAIT"));
        UserManager.Instance.AdGameView(OnViewAdGameCompleteDelegate);
    }

    private void OnViewAdGameCompleteDelegate(bool isOK, int gotCoins)
    {
        PopupsManager.Instance.CloseLoadingPopup();
        // The result popup is updated in both cases, and a network error alert follows a failure.
        mNewGameOverPopup.updateDataAfterGivenCoins(gotCoins, isOK);

        if (isOK)
        {

        }
        else
        {
            PopupsManager.Instance.OpenOneAlertTitlePopup(Honeti.I18N.instance.getValue("^MSG_NET_ERR"), null);
        }
    }

    public void OnShare ()
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		// When logged in to Facebook, the result is posted as a feed share behind a loading popup,
		// and success and failure both go to OnShareCallBack.
		if (SocialPlugin.Facebook.FBHelper.getInstance ().isFBLogin ()) {

			mShareLoadingPopup = PopupsManager.Instance.OpenNewLoadingPopup (I18N.instance.getValue ("^CREATE_ROOM_SHARING"));
			SocialPlugin.Facebook.FBFeedShareEntry entry = new SocialPlugin.Facebook.FBFeedShareEntry (
				                                               SocialPlugin.Facebook.FBHelper.getInstance ().getLocalUID (), 
				                                               new System.Uri (GlobalConfigManager.Instance.EndGameShareUrl), 
				                                               "JumpBall.io",
				                                               string.Empty, 
				                                               getShareText (),
				                                               new System.Uri ("https://share.example/resources/share.jpg"),
				                                               "https://share.example/resources/share.jpg");

			SocialPlugin.Facebook.FBHelper.getInstance ().onFeedShare (entry, OnShareCallBack, OnShareCallBack);
			tmpDic["O"] = 1;

		} else {
			
			// Otherwise the end-of-match screenshot goes to the native share sheet. In the Japan
			// region it goes without text or link.
			if (GameUtils.UserRegion == GameUtils.UserRegionEnum.Japan) {
				NativeShare.Share (string.Empty, EndMatchScreenCap.END_CAPTURE_PATH, null, string.Empty, "image/*", true, "Select sharing app");
			} else {
				NativeShare.Share (getShareText(), EndMatchScreenCap.END_CAPTURE_PATH, GlobalConfigManager.Instance.EndGameShareUrl, string.Empty, "image/*", true, "Select sharing app");
			}
			tmpDic["O"] = 0;
		}

		DortevoReport.Send (EventTag.SHARE, tmpDic);
	}

    /// <summary>
    /// GRANTED uploads the photo, and ERROR closes the loading popup and shows an auth error. Any
    /// other state requests publish permission, whose success re-enters here as GRANTED.
    /// </summary>
    public void checkSharePermissionCallback(SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState res)
    {
		if (res == SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.GRANTED) 
		{
            SocialPlugin.Facebook.FBHelper.getInstance().onUploadPhoto(OnUploadPhotoCallBack, "https://share.example/resources/share.jpg");
		}
		else if(res == SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.ERROR)
		{
			mShareLoadingPopup.CloseThisPopup();
			PopupsManager.Instance.OpenOneAlertPopup(string.Empty, Honeti.I18N.instance.getValue("^MENU_AUTH_ERR"), null);
		}
		else
		{ //can only be "SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.NEED_REQUEST"
			SocialPlugin.Facebook.FBHelper.getInstance().onRequestPermission(new List<string>() { "publish_actions" }, OnRequestPublishPermissionCallBack);
		}

    }

    public void OnRequestPublishPermissionCallBack(Facebook.Unity.ILoginResult res)
    {
        // A null result, an error or a cancel all count as denial.
        if (res == null || res.Error != null || res.Cancelled) 
		{
			mShareLoadingPopup.CloseThisPopup();
			PopupsManager.Instance.OpenOneAlertPopup(string.Empty, Honeti.I18N.instance.getValue("^GAME_CONT_FB_PER_DENIED"), null);
		}
		else
		{
			checkSharePermissionCallback(SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.GRANTED);
		}
    }

	private string getShareText()
	{
		StringBuilder sb = new StringBuilder ();
		sb	.Append(Honeti.I18N.instance.getValue ("^SHARE_RES_1")).Append("\n")
			.Append(Honeti.I18N.instance.getValue ("^SHARE_RES_2")).Append(" ").Append(RankController.Instance.GetMyRank()).Append(", ")
			.Append(Honeti.I18N.instance.getValue ("^SHARE_RES_3")).Append(" ").Append(MyPlayerMove.KilledCount).Append(", ")
				.Append(Honeti.I18N.instance.getValue ("^SHARE_RES_4")).Append(" ").Append(MyPlayerMove.pickUpCount).Append("\n");
		
		return sb.ToString ();
	}

	public void OnUploadPhotoCallBack(Facebook.Unity.IGraphResult res)
	{
		if(res == null || res.Error != null || res.Cancelled)
		{
			mShareLoadingPopup.CloseThisPopup();

			ShowShareResultPopup(I18N.instance.getValue("^SHARE_FAILED"));
		}else{

			// A missing "id" in the upload result gives an empty photo id, and the feed share
			// still goes ahead.
			Dictionary<string, object> dict = res.ResultDictionary as Dictionary<string, object>;
			string photoID = dict.ContainsKey("id") ? dict["id"] as string : string.Empty;
			
			SocialPlugin.Facebook.FBFeedShareEntry entry = new SocialPlugin.Facebook.FBFeedShareEntry (SocialPlugin.Facebook.FBHelper.getInstance().getLocalUID(), 
			                                                       new System.Uri ("http://share.example"), 
			                                                       string.Empty, 
			                                                       string.Empty, 
			                                                       getShareText(),
			                                                       null,
			                                                       photoID);



			SocialPlugin.Facebook.FBHelper.getInstance().onFeedShare (entry, OnShareCallBack, OnShareCallBack);
		}
	}

	public void OnShareCallBack(Facebook.Unity.IResult res)
	{
		string text;
		if(res == null || res.Error != null || res.Cancelled)
		{
			text = I18N.instance.getValue("^SHARE_FAILED");
		}else{
			text = I18N.instance.getValue("^SHARE_SUCCESS");
		}

		// Only closes the loading popup, and only when one was opened.
		if (mShareLoadingPopup != null) {
			mShareLoadingPopup.CloseThisPopup();
		}
	}

	private void ShowShareResultPopup(string text)
	{
		mShareResultPopup = PopupsManager.Instance.OpenNewLoadingPopup (Honeti.I18N.instance.getValue ("^SHARE_MSG_TIL"), text, true, true, true, false);
		// The result popup closes itself after 1.5 seconds. CloseShareResultPopup returns early if
		// it is already gone or inactive.
		Invoke ("CloseShareResultPopup", 1.5f);
	}

	private void CloseShareResultPopup()
	{
		if (mShareResultPopup == null || !mShareResultPopup.gameObject.GetActive ()) {
			return;
		}			
		mShareResultPopup.CloseThisPopup();
	}

	public void OnReborn() {
		// Respawn is requested with the local player id as a command, not applied locally.
		CommandReceiver.Instance.SendCommand("RequireReborn", MyPlayerMove.PlayerId);
		DortevoReport.Send (EventTag.DEAD_RESPAWN, mEventRepotController.getReportDicBase ());
	}

	public void endGame() {
		// Confirming goes through LeaveToMenu, so after game over the confirm does nothing.
		PopupsManager.Instance.OpenAlertPopup(Honeti.I18N.instance.getValue("^GAME_CONT_HOME"), Honeti.I18N.instance.getValue("^GAME_CONT_BACK_HOME"), null, this.LeaveToMenu);
	}

	public void DisconnectFromServer () {
		// After game over a disconnect is ignored unless Rematch has set startRematch.
		if (gameOver && !startRematch) {
			return;
		}
		PopupsManager.Instance.OpenDisNetworkPopup (this.LeaveToMenu);
		PopupsManager.Instance.CloseLoadingPopup ();
		Debug.LogFormat("GameController: DisconnectFromServer");
	}

    public void LeaveToMenu() {
        // Returns early after game over; OnLeaveToMenu leaves unconditionally.
        if (gameOver) {
            Debug.Log("+++++++++++++++++++LeaveToMenu: gameover return");
            return;
        }
        Debug.Log("+++++++++++++++++++LeaveToMenu: on");
        OnLeaveToMenu();

    }

	public void OnLeaveToMenu() {
		// Marks the exit as deliberate before the state machine goes back to start.
		leaveNotPopDisconnect = true;

		ActiveWindowManager.Instance.PopDelegate ();
		NetworkManager.Instance.fsmMain.SendEvent("BackToStart");
		AudioManager.instance.playGameAudioWithName("13.MenuBack", true);
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["T"] = mEventRepotController.getGameRunTime ();
		DortevoReport.Send (EventTag.GAME_TIME, tmpDic);
		DortevoReport.Send (EventTag.QUIT_GAME_BUTTON, mEventRepotController.getReportDicBase ());
		// Leaving during beginner phase 0 sets backFromFirstGame.
		if (UserManager.Instance.GetBeginnersCurrentPhase () == 0) {
			UserManager.Instance.backFromFirstGame = true;
		}

        Debug.Log("+++++++++++++++++++OnLeaveToMenu: finish");
    }

	/// <summary>
	/// Gives the first of five named states the animator is in, or "Other". It is used only in the
	/// crown log lines.
	/// </summary>
	private string GetAnimatorStateName(AnimatorStateInfo info)
	{
		string[] check = {"Hide", "ShowCrown", "GameOver", "Owned", "Hiding"};
		string animatorStateName = "Other";
		foreach(string stateName in check)
		{
			if(info.IsName(stateName))
			{
				animatorStateName = stateName;
				break;
			}
		}



		return animatorStateName;
	}

    /// <summary>
    /// The holder whose id matches gets the crown model, trigger 1 and biggestBall. Every other
    /// participant gets trigger 2. If no id matches, all get 2 and biggestBall keeps its old value.
    /// </summary>
    public void UpdateCrown(byte playerId) {
        ICollection<ParticipantBase> pbVals = AllPlayerNameParticipantDict.Values;
        foreach (ParticipantBase pb in pbVals)
        {
            if(null != pb)
            {
                if (playerId == pb.PlayerId)
                {
					// CrownIsMine makes the GET_CROWN and LOSE_CROWN reports and sounds fire only
					// when the local player's ownership actually changes, not on every call.
					if (!mEventRepotController.CrownIsMine && pb.isMine) {
						mEventRepotController.CrownIsMine = true;
						DortevoReport.Send (EventTag.GET_CROWN, mEventRepotController.getReportDicBase ());
                        AudioManager.instance.playGameAudioWithName("16_crown", true);
					}

                    pb.crownModel.SetActive(true);
					Debug.LogFormat ("{0} get Crown, current State:{1}", pb.name, GetAnimatorStateName(pb.crownAnimator.GetCurrentAnimatorStateInfo(0)));
					pb.crownAnimator.SetInteger("Trigger", 1);

                    biggestBall = pb;
                }
                else
                {                    
					Debug.LogFormat ("{0} lost Crown, current State:{1}", pb.name, GetAnimatorStateName (pb.crownAnimator.GetCurrentAnimatorStateInfo (0)));
					pb.crownAnimator.SetInteger("Trigger", 2);

					if (mEventRepotController.CrownIsMine && pb.isMine) {
						mEventRepotController.CrownIsMine = false;
						DortevoReport.Send (EventTag.LOSE_CROWN, mEventRepotController.getReportDicBase ());
                        AudioManager.instance.playGameAudioWithName("17_crownlost", true);
					}
                    
                }
            }
        }
    }      

	[PunRPC]
	public void RPCGeneratePickUp(Vector3 position, int value) {
		// Pickup RPCs are ignored until IsInitFinished is set.
		if (!IsInitFinished) {
			return;
		}

		TileController proTile = this.MapController.getFalledTileWithCoordinate (position);
		proTile.producePickUp (position, value);
	}

	[PunRPC]
	public void RPCRemovePickUp(Vector2 position) {
		if (!IsInitFinished) {
			return;
		}

		// The 2D position is read as (x, z) on the board at y = 0.
		TileController proTile = this.MapController.getFalledTileWithCoordinate (new Vector3(position.x, 0, position.y));
		proTile.removePickUp ();
	}

	public void shakeCamera(float x) {
		CameraController tmpCamera = Camera.main.GetComponent<CameraController>();
		if (tmpCamera == null) {
			return;
		}
		// Sets the shake duration to 0.5 and the amount to 0.2. The x argument isn't used here.
		tmpCamera.shake = 0.5f;

		tmpCamera.shakeAmount = 0.2f;

        AudioManager.instance.playGameAudioWithName("Shockwave_7", true);

		// MAP_SHAKE is reported once, guarded by ReportedMapShake.
		if (!mEventRepotController.ReportedMapShake) {
			mEventRepotController.ReportedMapShake = true;
			DortevoReport.Send (EventTag.MAP_SHAKE, mEventRepotController.getReportDicBase ());
		}
	}

	public string getCurUserName()
	{
		return CartoonMenuController.sName;
	}

	/// <summary>
	/// Registers each report callback with mEventRepotController with an interval value of 30, or
	/// 60 for the move-onto-other-area report.
	/// </summary>
	private void injectDrug()
	{
		mEventRepotController.inject (DrugMineEatPickup,30);
		mEventRepotController.inject (DrugMineProducePickup,30);
		mEventRepotController.inject (DrugMineJump,30);
		mEventRepotController.inject (DrugMineMo9ve2Other,60);
		mEventRepotController.inject (DrugMineGetKilled,30);
		mEventRepotController.inject (DrugMineGetAttacked,30);
		mEventRepotController.inject (DrugMineAttackOther,30);
		mEventRepotController.inject (DrugMineKillOther,30);
	}

	/// <summary>
	/// Each callback of this kind sends the counter gathered since the last send, then zeroes it so
	/// each report covers one interval.
	/// </summary>
	private void DrugMineEatPickup(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["C"] = mEventRepotController.MineEatPickupInterval;
		DortevoReport.Send (EventTag.EAT_PICKUP_RATE, tmpDic);

		mEventRepotController.MineEatPickupInterval = 0;
	}

	private void DrugMineProducePickup(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["C"] = mEventRepotController.MineProducePickupInterval;
		DortevoReport.Send (EventTag.PRODUCE_PICKUP_RATE, tmpDic);

		mEventRepotController.MineProducePickupInterval = 0;
	}

	private void DrugMineJump(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["T"] = mEventRepotController.MineJumpInterval;
		DortevoReport.Send (EventTag.JUMP_FREQUENCY, tmpDic);

		mEventRepotController.MineJumpInterval = 0;
	}

	private void DrugMineMo9ve2Other(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		tmpDic["N"] = mEventRepotController.MineMove2OtherInterval;
		DortevoReport.Send (EventTag.MOVE_ONTO_OTHER_AREA, tmpDic);

		mEventRepotController.MineMove2OtherInterval = 0;
	}

	/// <summary>
	/// The dictionary variants copy every key/value into the base report, then clear the source so
	/// the next interval starts empty.
	/// </summary>
	private void DrugMineGetKilled(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		foreach(KeyValuePair<string, int> item in mEventRepotController.MineGetKilledDicInterval)
		{
			tmpDic[item.Key] = item.Value;
		}

		DortevoReport.Send (EventTag.GET_KILLED, tmpDic);

		mEventRepotController.MineGetKilledDicInterval.Clear ();
	}

	private void DrugMineGetAttacked(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		foreach(KeyValuePair<string, int> item in mEventRepotController.MineGetAttackedDicInterval)
		{
			tmpDic[item.Key] = item.Value;
		}

		DortevoReport.Send (EventTag.GET_ATTACKED, tmpDic);

		mEventRepotController.MineGetAttackedDicInterval.Clear ();
	}

	private void DrugMineAttackOther(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		foreach(KeyValuePair<string, int> item in mEventRepotController.MineAttackOtherDicInterval)
		{
			tmpDic[item.Key] = item.Value;
		}

		DortevoReport.Send (EventTag.ATTACKED_OTHERS, tmpDic);

		mEventRepotController.MineAttackOtherDicInterval.Clear ();
	}

	private void DrugMineKillOther(int timeInterval)
	{
		Dictionary<string, object> tmpDic = mEventRepotController.getReportDicBase ();
		foreach(KeyValuePair<string, int> item in mEventRepotController.MineKillOtherDicInterval)
		{
			tmpDic[item.Key] = item.Value;
		}

		DortevoReport.Send (EventTag.KILLED_OTHERS, tmpDic);

		mEventRepotController.MineKillOtherDicInterval.Clear ();
	}

    public void CreateDenglong() {
        Vector2 size = MapController.MapSize;
        // Positions sit one unit outside each half of the board. For example, a 10-wide board
        // gives floatX = 6 and just the four corners, as AR always does.
        float floatX = (size.x / 2f) + 1f;
        float floatY = (size.y / 2f) + 1f;

        float mid = floatX / 2f;
        if (floatX <= 6.99f || NetworkManager.Instance.isARMode) {
            CreateSingleDenglong(-floatX, -floatY);
            CreateSingleDenglong(floatX, -floatY);
            CreateSingleDenglong(-floatX, floatY);
            CreateSingleDenglong(floatX, floatY);
        } else if (floatX <= 12.99f) {
            CreateSingleDenglong(-floatX, -floatY);
            CreateSingleDenglong(floatX, -floatY);
            CreateSingleDenglong(-floatX / 2f, floatY);
            CreateSingleDenglong(0.0f, floatY);
            CreateSingleDenglong(floatX / 2f, floatY);
        } else {
            // Larger boards step by floatX/2 from -floatX while the value is at most -1. For
            // example, floatX 16 gives 8-unit steps at -16 and -8, each mirrored to +x along
            // +floatY.
            for (float bottomX = -floatX; bottomX <= -1f; bottomX += mid) {
                Debug.LogFormat("Denglong PosX={0}", bottomX);
                CreateSingleDenglong(-bottomX, floatY);
                CreateSingleDenglong(bottomX, floatY);
            }

            // Then two corners at -floatY, one midpoint on each side at y = 0, and one at the
            // centre of the +floatY edge.
            CreateSingleDenglong(-floatX, -floatY);
            CreateSingleDenglong(floatX, -floatY);
            CreateSingleDenglong(-floatX, 0.0f);
            CreateSingleDenglong(floatX, 0.0f);
            CreateSingleDenglong(0.0f, floatY);
        }

    }

    private void CreateSingleDenglong(float x, float y) {
        // Parented under RootPlaneMisc at local height 2 and kept in DenglongList.
        GameObject tmp = (GameObject)Instantiate(DengLongPrefab, Instance.RootPlaneMisc.transform);
        tmp.transform.localPosition = new Vector3(x, 2f, y);
        DenglongList.Add(tmp);
    }
}
