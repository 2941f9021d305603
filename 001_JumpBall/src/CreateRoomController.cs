/*
 * Runs the custom-room lobby screen. It keeps the players now in the room and a grey list of "last
 * players" taken from CreateRoomManager. Their cards are laid out in a two-column scroll grid with
 * one add/share slot after them, and the room count and play button are refreshed as players join
 * or leave. Incoming nickname and colour updates are applied by userId. Sharing goes through the
 * native share sheet or a Facebook feed post, with loading and result popups, and the start button
 * sends the start RPC and an enter-game report.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Store;
using com.talrevex.mekuru;

public class CreateRoomController : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the controller that woke last is the one other code reaches.
	/// </summary>
	public static CreateRoomController instance;
	public CreateRoomPlayer myPlayer;
	public GameObject ScrollViewContent;
	public GameObject CreateRoomPlayerPrefab;
	public GameObject CreateRoomPlayerPrefab_global;
	public GameObject CreateRoomAddPrefab;
	public GameObject CreateRoomAddPrefab_global;
	public Text RoomNameTXT;
	public InputField NickTF;
	public Text RoomIdTXT;
	public Button PlayBt;
	public Image SkinImg;
	public GameObject SkinObj;
	public My2DModelController modelController;
	
	/// <summary>
	/// Players from CreateRoomManager's saved list who are shown greyed after the current players.
	/// An entry is dropped again when a player with the same userId joins.
	/// </summary>
	private List<CreateRoomPlayer> lastPlayers = new List<CreateRoomPlayer>();
	private List<CreateRoomPlayer> players = new List<CreateRoomPlayer>();
    private LoadingPopup mShareLoadingPopup = null;
    private LoadingPopup mShareResultPopup = null;
	private GameObject myAddObj = null;
	/// <summary>
	/// SkinBtDidClicked compares against this and ignores taps made within one second of Start.
	/// </summary>
	private float sceneInitTime;
	
	void Awake() {
		instance = this;
	}
	
	// Use this for initialization
	void Start() {
		sceneInitTime = Time.time;

		NickTF.text = CartoonMenuController.sName;

		// An empty or missing preference falls back to skin "0".
		string selectedSkinKey = PlayerPrefs.GetString(CartoonMenuController.PREFS_MYC_SKIN_KEY);

		if(selectedSkinKey != null && selectedSkinKey != string.Empty){
			setSkin (selectedSkinKey);
		}else{
			setSkin ("0");
		}
	}

	// Update is called once per frame
	void Update() {
	
	}

	public void ExitBtDidClicked() {
		GameController.Instance.leaveNotPopDisconnect = true;
        NetworkManager.Instance.fsmMain.SendEvent("BackToStart");
        AudioManager.instance.playGameAudioWithName("13.MenuBack", true);
	}
	public void CopyBtDidClicked() {
		// The shared link and text are both built from the room id in RoomIdTXT, and the image
		// comes from the streaming assets folder.
		NativeShare.Share(getShareText(), Application.streamingAssetsPath + "/jumpballshare.jpg", getShareUrl());

		Dictionary<string, object> parameters = EventRepotController.getUnRelateGameReportDicBase();
		parameters["P"] = 1; // POPUP: 1-RoomId分享详情
		DortevoReport.Send(EventTag.SHARE_ROOM, parameters);
	}

	public void StartBtDidClicked() {

		Dictionary<string, object> parameters = EventRepotController.getUnRelateGameReportDicBase();
		
		// The start RPC is sent first. The report then records mode 3, the model's ball, colour
		// and tile, and the current player count.
		GameController.Instance.SendAllPlayerStartGameRPC();

		parameters["M"] = 3; // MODE: 3-CUSTOM
		parameters["S"] = modelController.ball; // SKIN
		parameters["C"] = modelController.color; // COLOR
		parameters["P"] = modelController.tile; // TILE
		parameters["H"] = players.Count; // TEAMSIZE
		DortevoReport.Send(EventTag.ENTER_GAME, parameters);
	}

	public void SavePlayerList() {
		CreateRoomManager.instance.UpdateCreateRoomPlayerList (players);
	}

	public void SkinBtDidClicked() {
		if(Time.time - sceneInitTime < 1f) {
			return;
		}
		CreateRoomCanvasUIController.instance.PlayCreateRoomMoveOutAnimation();
		CreateRoomCanvasUIController.instance.SkinStorePlayMoveInAnimation();
		// The store opens one second later, after the move animations. The callback opens it only
		// if this object is still active.
		Invoke("AnimationDoneToOpenSkinStore", 1f);
	}
	
	public void ItemBtDidClicked() {
        CanvasUseItemController.instance.Show(null, false, ItemDidSelected);
	}

	public void ItemDidSelected() {
		string itemId = CanvasUseItemController.instance.selectedItem.itemId;
		// The item id minus 2000 gives the colour byte, so item "2005" sends 5. UpdateColorUI
		// later maps byte n to ColorArray[n-1]. int.Parse throws if the id is not numeric.
		int colorByte = int.Parse(itemId)-2000;
		if (colorByte < 17 || colorByte > 1) {
			GameController.Instance.SendColorChangedRPC((byte)colorByte);
		}
	}
    
	void AnimationDoneToOpenSkinStore() {
		if(this.gameObject.GetActive()) {
			SkinObj.GetComponent<StoreSkinController>().onOpen();
			//EventReport
			Dictionary<string, object> parameters = GameController.Instance.mEventRepotController.getReportDicBase();
			parameters["S"] = 1; // ENTERSTORE - 1-CUSTOM
			DortevoReport.Send (EventTag.ENTER_STORE, parameters);
		}
	}

	void UpdateRoomCountUI() {
		// With 3 players this shows the localized label followed by " 3/15". The 15 appears only
		// in the text.
		RoomNameTXT.text = string.Format(Honeti.I18N.instance.getValue("^CREATE_ROOM_GAME_ROOM")+" {0}/15", players.Count);
	}

	void UpdatePlayButton() {
		if(myPlayer == null) {
			return;
		}
		// Only the player at index 0, who is also the one given the owner badge in
		// UpdatePlayerUIPosition, sees the play button.
		if(myPlayer.index == 0) {
			PlayBt.gameObject.SetActive(true);
		} else {
			PlayBt.gameObject.SetActive(false);
		}
	}
	
	void UpdateScrollViewContentHeight() {
		RectTransform rectT = ScrollViewContent.GetComponent<RectTransform>();
		// Height for rows of two cells, 112 tall with 15 gaps, counting the extra add slot, a half
		// row rounded up; e.g. 2 players plus 0 last gives 3 cells, 2 rows, 2*112+1*15 = 239.
		rectT.sizeDelta = new Vector2(rectT.sizeDelta.x, ((players.Count+lastPlayers.Count+2)/2)*112+((players.Count+lastPlayers.Count+2)/2-1)*15);
	}

	/// <summary>
	/// Renumbers the players in list order and places each in a grid with columns 345 apart and
	/// rows 127 apart. For example, index 3 sits at x = 162.5 + 345 = 507.5 and y = -58 - 127 =
	/// -185. The owner badge is switched on for index 0 only.
	/// </summary>
	void UpdatePlayerUIPosition() {
		for(int i=0;i<players.Count;i++) {
			CreateRoomPlayer player = players[i];
			player.index = i;
			RectTransform rectT = player.UI.GetComponent<RectTransform>();
			rectT.anchoredPosition = new Vector2(162.5f+(i%2)*345, -58-(i/2)*127);
			if(i == 0) {
				CreateRoomPlayerUIController playerUIController = player.UI.GetComponent<CreateRoomPlayerUIController>();
				playerUIController.UpdateOwnerUI(true);
			}
		}
		
		// The loop runs once past the end of lastPlayers. That extra pass rebuilds the add slot
		// after every card. Last players are offset by players.Count, so with 2 players and 1 last
		// player the last player takes slot 2 and the add slot takes slot 3.
		for(int i=0;i<lastPlayers.Count+1;i++) {
			if(i == lastPlayers.Count) {
				if(myAddObj != null) {
					// The previous add slot is destroyed before a new one is made, so only one
					// exists and its click listener is attached only once.
					Destroy(myAddObj);
				}
				GameObject obj;
				// "spring" selects CreateRoomAddPrefab. Any other UI version uses the _global
				// prefab.
				if(!GameUtils.UIVersion.Equals("spring")) {
					obj = GameObject.Instantiate(CreateRoomAddPrefab_global) as GameObject;
				} else {
					obj = GameObject.Instantiate(CreateRoomAddPrefab) as GameObject;
				}
				
				obj.transform.SetParent(ScrollViewContent.transform, false);
				RectTransform rectT = obj.GetComponent<RectTransform>();
				rectT.sizeDelta = new Vector2(325, 112);
				rectT.anchoredPosition = new Vector2(162.5f+((i+players.Count)%2)*345, -58-((i+players.Count)/2)*127);
				CreateRoomAddUIController addUIController = obj.GetComponent<CreateRoomAddUIController>();
				if(addUIController != null && addUIController.AddBtn != null) {
					addUIController.AddBtn.onClick.AddListener(() => CopyBtDidClicked());
				}
				myAddObj = obj;
			} else {
				CreateRoomPlayer player = lastPlayers[i];
				player.index = i;
				RectTransform rectT = player.UI.GetComponent<RectTransform>();
				rectT.anchoredPosition = new Vector2(162.5f+((player.index+players.Count)%2)*345, -58-((player.index+players.Count)/2)*127);
			}
		}
		
	}

	/// <summary>
	/// Copies the manager's list, builds the grey cards, then clears the manager's list. Because of
	/// this, only the next AddPlayer that finds a non-empty list pulls them in.
	/// </summary>
	private void AddLastPlayers() {
		lastPlayers = new List<CreateRoomPlayer>(CreateRoomManager.instance.lastPlayers);
		for(int i=0;i<lastPlayers.Count;i++) {
			CreateRoomPlayer player = lastPlayers[i];
			CreateLastPlayerUI(player);
		}
		CreateRoomManager.instance.CleanCreateRoomPlayerList();
	}
	
	void RemoveLastPlayer(CreateRoomPlayer player) {
		for(int i=0;i<lastPlayers.Count;i++) {
			CreateRoomPlayer tmpPlayer = lastPlayers[i];
			// Players are matched by userId. Only the first match is removed, and the loop breaks
			// right after the list is changed.
			if(tmpPlayer.userId == player.userId) {
				lastPlayers.Remove(tmpPlayer);
				Destroy(tmpPlayer.UI);
				break;
			}
		}
	}

	public void AddPlayer(CreateRoomPlayer player) {
		players.Add(player);
		// The index must be set before CreatePlayerUI, which positions the card from it.
		player.index = players.Count-1;
		
		// When this object is inactive the player is still added to the list, but no card is built
		// and no layout is done.
		if(gameObject.GetActive()) {
			CreatePlayerUI(player);
		}

		if(CreateRoomManager.instance.lastPlayers.Count > 0) {
			AddLastPlayers();
		}
		// A player who rejoins is taken out of the grey list so the same person is not shown
		// twice.
		RemoveLastPlayer(player);
		
		if(gameObject.GetActive()) {
			UpdatePlayerUIPosition();
			UpdateScrollViewContentHeight();
			UpdateRoomCountUI();
			UpdatePlayButton();
		}
	}

	/// <summary>
	/// Players are matched by id rather than userId. After removal the remaining cards are packed
	/// again and the add slot moves up.
	/// </summary>
	public void RemovePlayer(int photonId) {
		CreateRoomPlayer removePlayer = null;
		for(int i=0;i<players.Count;i++) {
			CreateRoomPlayer player = players[i];
			if(player.id == photonId) {
				removePlayer = player;
				break;
			}
		}
		players.Remove(removePlayer);
		Destroy(removePlayer.UI);
		
		UpdatePlayerUIPosition();
		UpdateScrollViewContentHeight();
		UpdateRoomCountUI();
		UpdatePlayButton();
	}

	void CreatePlayerUI(CreateRoomPlayer player) {
		GameObject obj;
		if(!GameUtils.UIVersion.Equals("spring")) {
			obj = GameObject.Instantiate(CreateRoomPlayerPrefab_global) as GameObject;
		} else {
			obj = GameObject.Instantiate(CreateRoomPlayerPrefab) as GameObject;
		}
		CreateRoomPlayerUIController playerUIController = obj.GetComponent<CreateRoomPlayerUIController>();
		playerUIController.UserName.text = player.name;
		playerUIController.NickName.text = player.nickName;
		// The icon loads asynchronously and the card is shown before it arrives.
		StartCoroutine(LoadIconImage(player.iconUrl, playerUIController.IconImage));

		obj.transform.SetParent(ScrollViewContent.transform, false);
		RectTransform rectT = obj.GetComponent<RectTransform>();
		rectT.sizeDelta = new Vector2(325, 112);
		rectT.anchoredPosition = new Vector2(162.5f+player.index%2*345, -56-(player.index/2)*127);
		player.UI = obj;
		
		// Only for the local user: a stored colour item other than the default "2000" is re-sent
		// if it is still owned. If it is no longer owned, the preference is reset to "2000".
		if(player.userId == UserDao.Instance.UserId) {
			// 這是自己
            string selectedItemId = PlayerPrefs.GetString("useItem_selectedItemId", "2000");
			if(selectedItemId != "2000") {
				if(UserDao.Instance.getItemCount(selectedItemId) > 0) {
					int colorByte = int.Parse(selectedItemId)-2000;
					if (colorByte < 17 || colorByte > 1) {
						GameController.Instance.SendColorChangedRPC((byte)colorByte);
					}
				} else {
					PlayerPrefs.SetString("useItem_selectedItemId", "2000");
				}
			}
		}
	}
	void CreateLastPlayerUI(CreateRoomPlayer player) {
		GameObject obj;
		if(!GameUtils.UIVersion.Equals("spring")) {
			obj = GameObject.Instantiate(CreateRoomPlayerPrefab_global) as GameObject;
		} else {
			obj = GameObject.Instantiate(CreateRoomPlayerPrefab) as GameObject;
		}
		CreateRoomPlayerUIController playerUIController = obj.GetComponent<CreateRoomPlayerUIController>();
		playerUIController.UserName.text = player.name;
		playerUIController.NickName.text = player.nickName;
		StartCoroutine(LoadIconImage(player.iconUrl, playerUIController.IconImage));

		obj.transform.SetParent(ScrollViewContent.transform, false);
		RectTransform rectT = obj.GetComponent<RectTransform>();
		rectT.sizeDelta = new Vector2(325, 112);
		rectT.anchoredPosition = new Vector2(162.5f+(player.index+players.Count)%2*345, -58-((player.index+players.Count)/2)*127);
		
		Image img = obj.GetComponent<Image>();
		// The grey background is what marks a card as a last player.
		img.color = Color.gray;
		player.UI = obj;
	}

	/// <summary>
	/// An empty URL is skipped. After the download, the sprite is set only if the image is still
	/// active and there was no error. The pivot is (0,0), the bottom-left corner.
	/// </summary>
	IEnumerator LoadIconImage(string url, Image playerImageObj) {
		if (url.Length > 0) {
			WWW www = new WWW(url); //go to this url
			yield return www;
			if(playerImageObj.IsActive()) {
				if (www.error == null || www.error == string.Empty) {
					playerImageObj.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2());
				}
			}
		}
	}
	
	public void setSkin(string id) {
		// For example, id "3" loads "UISprites/skins/skin3".
		SkinImg.sprite = AssetLoader.Instance.GetSprite("UISprites/skins/skin"+id);
	}

	public void UpdateNickName(string userId, string nickName) {
		
		CreateRoomPlayer updatePlayer = null;
		for(int i=0;i<players.Count;i++) {
			CreateRoomPlayer player = players[i];
			if(player.userId == userId) {
				updatePlayer = player;
				break;
			}
		}

		// The userId must belong to a current player with a card. Otherwise updatePlayer is still
		// null at this line and the lookup throws.
		CreateRoomPlayerUIController playerUIController = updatePlayer.UI.GetComponent<CreateRoomPlayerUIController>();
		playerUIController.NickName.text = nickName;

		updatePlayer.nickName = nickName;

	}
	
	public void UpdateColorUI(string userId, byte colorByte) {
		
		CreateRoomPlayer updatePlayer = null;
		for(int i=0;i<players.Count;i++) {
			CreateRoomPlayer player = players[i];
			if(player.userId == userId) {
				updatePlayer = player;
				break;
			}
		}

		CreateRoomPlayerUIController playerUIController = updatePlayer.UI.GetComponent<CreateRoomPlayerUIController>();
		// Byte 0 clears the swatch. Byte n reads ColorArray[n-1] as hex without the '#', which is
		// added here. The result of TryParseHtmlString is not checked.
		if(colorByte > 0) {
			string color = ParticipantBase.ColorArray[colorByte-1];
			Color newColor ;
			ColorUtility.TryParseHtmlString("#"+color, out newColor );
			playerUIController.UpdateColorUI(newColor);
		} else {
			playerUIController.UpdateColorUI(Color.clear);
		}
	}


	#region FB Social
	/// <summary>
	/// share to Facebook.
	/// </summary>

	public void OnShare()
	{
		// The loading popup stays open until OnShareCallBack or the permission callback closes it.
		// Both the success and the failure paths of the feed share go to OnShareCallBack.
		mShareLoadingPopup = PopupsManager.Instance.OpenNewLoadingPopup(Honeti.I18N.instance.getValue("^CREATE_ROOM_SHARING"));
		
		SocialPlugin.Facebook.FBFeedShareEntry entry = new SocialPlugin.Facebook.FBFeedShareEntry(
			SocialPlugin.Facebook.FBHelper.getInstance().getLocalUID()
			, new System.Uri(getShareUrl())
			, "JumpBall.io"
			, ""
			, getShareText()
			, new System.Uri("https://game.example/resources/share.jpg")
			, "https://game.example/resources/share.jpg"
        );
		
		SocialPlugin.Facebook.FBHelper.getInstance().onFeedShare(entry, this.OnShareCallBack, this.OnShareCallBack);

	}

    public string getShareText() {
        return string.Format(Honeti.I18N.instance.getValue("^SHARE_RC_1"), (object)RoomIdTXT.text);
    }

	public string getShareUrl() {
		return string.Format("https://game.example/room?code={0}", RoomIdTXT.text);
	}

	public void checkSharePermissionCallback(SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState res)
	{
		// When permission is granted, a text-only entry is posted and the same text is also copied
		// to the clipboard.
		if (SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.GRANTED == res)
		{
			string value = getShareText();

			SocialPlugin.Facebook.FBFeedShareEntry entry = new SocialPlugin.Facebook.FBFeedShareEntry(
				SocialPlugin.Facebook.FBHelper.getInstance().getLocalUID()
				, null
				, ""
				, ""
				, value
				, null
				, ""
				);
			
			GUIUtility.systemCopyBuffer = value;
			
			SocialPlugin.Facebook.FBHelper.getInstance().onFeedShare(entry, this.OnShareCallBack, this.OnShareCallBack);
		}
		else if (SocialPlugin.Facebook.CheckPermissionAction.CheckPermissionState.ERROR == res)
		{
			mShareLoadingPopup.CloseThisPopup();
			PopupsManager.Instance.OpenOneAlertPopup("", Honeti.I18N.instance.getValue("^MENU_AUTH_ERR"), null);
		}
		else
		{
			mShareLoadingPopup.CloseThisPopup();
			// Any state other than GRANTED or ERROR asks for the publish permission again.
			SocialPlugin.Facebook.FBJSBus.OnFBJSRequestPermission("publish_actions");
		}
	}
	
	public void OnShareCallBack(Facebook.Unity.IResult res)
	{
		string msg;
		// A null result, an error or a cancel all count as a failure.
		if (null == res || null != res.Error || res.Cancelled)
		{
			msg = Honeti.I18N.instance.getValue("^SHARE_FAILED");
		}
		else
		{
			msg = Honeti.I18N.instance.getValue("^SHARE_SUCCESS");
		}
		
		if (null != mShareLoadingPopup)
			mShareLoadingPopup.CloseThisPopup();

		ShowShareResultPopup(msg);
	}
	private void ShowShareResultPopup(string text) {
		mShareResultPopup = PopupsManager.Instance.OpenNewLoadingPopup(Honeti.I18N.instance.getValue("^SHARE_MSG_TIL"), text, true, true, true, false);
		// The result popup closes itself after 1.5 s. CloseShareResultPopup does nothing if the
		// popup is already gone or inactive.
		Invoke ("CloseShareResultPopup", 1.5f);
	}
	
	private void CloseShareResultPopup() {
		if(mShareResultPopup == null || !mShareResultPopup.gameObject.GetActive()) {
			return;
		}
		mShareResultPopup.CloseThisPopup ();
	}
    
    /// <summary>
    /// id is matched by RemovePlayer and userId by the other lookups. index is the grid slot and is
    /// rewritten on every layout, and UI is the card object built for the player.
    /// </summary>
    public class CreateRoomPlayer {
        public string name;
        public string nickName;
        public string userId;
        public int id;
        public int index;
        public GameObject UI;
        public string iconUrl;
    }
	#endregion
}
