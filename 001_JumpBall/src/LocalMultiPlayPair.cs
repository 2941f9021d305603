/*
 * Pairs nearby devices for a local multiplayer game. InitLocalMultiPlay turns on Bluetooth, asks
 * NetworkManager to pick a server region, starts scanning for iBeacons and starts a countdown.
 * Once a region is chosen, OnSelectRegion broadcasts a beacon whose minor value ends in a region
 * digit. When the countdown ends, room names are built from the device's own beacon and the
 * beacons it received, grouped by region, and posted to each region's server. OnReceiveRoomName
 * keeps the room with the earliest create_time and, after the last reply, stores that name, adopts
 * its beacon and starts an endless game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Honeti;
using JumpBall.MasterClientShare;
using UnityEngine.UI;
using LitJson;

public class LocalMultiPlayPair : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the instance that woke most recently is the one referenced.
	/// </summary>
	public static LocalMultiPlayPair Instance = null;

	[HideInInspector]
	int requestRoomRegionCount = 0;

	[HideInInspector]
	public GameObject obj1;
	[HideInInspector]
	public GameObject obj2;
	[HideInInspector]
	public GameObject obj3;
	[HideInInspector]
	public GameObject obj4;
	[HideInInspector]
	public GameObject obj5;
	[HideInInspector]
	public GameObject obj6;
	[HideInInspector]
	public GameObject obj7;
	[HideInInspector]
	public GameObject obj8;
	[HideInInspector]
	public GameObject obj9;

	/// <summary>
	/// Passes through to the iBeacon manager held by NetworkManager.Instance.
	/// </summary>
	IBeaconManager iBeaconManager {
		get {
			return NetworkManager.Instance.iBeaconManager;
		}
	}

	void Awake(){
		Instance = this;
	}

	void Start () {
	}

	void Update () {
	}



	[HideInInspector]
	public Text textCountDown;
	[HideInInspector]
	public Text textStatus;
	int countDownSeconds = 5;

	public void InitLocalMultiPlay(){
		BluetoothState.Init (true);
		textStatus.text = I18N.instance.getValue ("^AR_SEARCH_GAME"); 
		NetworkManager.Instance.SelectRegion (OnSelectRegion);
		iBeaconManager.ScanIBeacon ();
		StartCoroutine (CountDown ());
	}

	void OnSelectRegion(ServerRegion selectedRegion, string selectedDomain){
		
		// The major is random, and the minor is random apart from its last decimal digit, which is
		// replaced by a region code.
		int major = Random.Range(0, 65536);
		int minor = Random.Range (0, 65536);
		// Zeroes the last digit, e.g. 12347 becomes 12340; a Singapore region then gives 12343.
		minor = minor - minor % 10;
		Debug.LogFormat("major : {0}, minor : {1}",major, minor);
		switch(selectedRegion){
		case ServerRegion.Singapore:
			minor += 3;
			break;
		case ServerRegion.Oregon:
			minor += 4;
			break;
		case ServerRegion.Ireland:
			minor += 5;
			break;
		case ServerRegion.Beijing:
			minor += 6;
			break;
		case ServerRegion.None:
			minor += 2;
			break;
		}

		// This name is only logged; the room names that are sent to the server are built in
		// CountDown.
		string roomName = "AR_" + major.ToString() + minor.ToString();
		Debug.LogFormat ("AR room name : {0}", roomName);

		iBeaconManager.BroadcastIBeacon (major, minor);
	}

	IEnumerator CountDown(){
		requestRoomRegionCount = 0;
		networkErrorCount = 0;
		countDownSeconds = 5;
		// Shows 5, 4, 3, 2, 1, 0 for one second each, which gives scanning about six seconds.
		while (countDownSeconds >= 0) {
			textCountDown.text = countDownSeconds.ToString ();
			countDownSeconds--;
			yield return new WaitForSeconds (1);
		}

		List<string> room_names = new List<string> ();
		List<string> oregon_room_names = new List<string> ();
		List<string> singapore_room_names = new List<string> ();
		List<string> ireland_room_names = new List<string> ();
		List<string> beijing_room_names = new List<string> ();

		if (iBeaconManager.MyBeacon != null) {
			room_names.Add ("AR_" +iBeaconManager.MyBeacon.major + "_" + iBeaconManager.MyBeacon.minor);
		}

		// Each beacon name ends with its minor value, so its last character carries the region
		// digit set in OnSelectRegion.
		for(int i =0; i<iBeaconManager.ReceivedBeacons.Count;i++){
			room_names.Add ("AR_" +iBeaconManager.ReceivedBeacons [i].major + "_" + iBeaconManager.ReceivedBeacons [i].minor);
		}

		for (int i = 0; i < room_names.Count; i++) {
			// A 2 (no region) goes to Singapore, which matches the endpoint RequestRoomName uses
			// for ServerRegion.None. Names ending in any other digit are dropped.
			if (room_names [i].EndsWith ("3") || room_names [i].EndsWith ("2")) {
				singapore_room_names.Add (room_names[i]);
			} else if (room_names [i].EndsWith ("4")) {
				oregon_room_names.Add (room_names[i]);
			} else if (room_names [i].EndsWith ("5")) {
				ireland_room_names.Add (room_names[i]);
			} else if (room_names [i].EndsWith ("6")) {
				beijing_room_names.Add (room_names[i]);
			}
		}

		iBeaconManager.StopScanIBeacon ();

		OldestRoomName = null;

		// Each request raises both counters before it is sent. In OnReceiveRoomName,
		// requestRoomRegionCount counts outstanding replies, and networkErrorCount ends up as the
		// number of successful replies.
		if(singapore_room_names.Count > 0){
			requestRoomRegionCount++;
			networkErrorCount++;
			RequestRoomName (singapore_room_names, ServerRegion.Singapore);
		}
		if(oregon_room_names.Count > 0){
			requestRoomRegionCount++;
			networkErrorCount++;
			RequestRoomName (oregon_room_names, ServerRegion.Oregon);
		}
		if(ireland_room_names.Count > 0){
			requestRoomRegionCount++;
			networkErrorCount++;
			RequestRoomName (ireland_room_names, ServerRegion.Ireland);
		}

		if(beijing_room_names.Count > 0){
			requestRoomRegionCount++;
			networkErrorCount++;
			RequestRoomName (beijing_room_names, ServerRegion.Beijing);
		}


		// No beacon fell into a known region, so no reply will arrive to finish pairing.
		if (requestRoomRegionCount == 0) {
			Debug.LogError ("requestRoomRegionCount==0");
			OnDisconnectAlert();
		}

		textStatus.text = I18N.instance.getValue ("^GAME_LOADING"); 
	}

	string OldestRoomName;
	long OldestRoomNameCreateTime;
	void RequestRoomName(List<string> room_names, ServerRegion region){
		Debug.LogFormat ("RequestRoomName requestRoomRegionCount {0}", requestRoomRegionCount);
		// The body has the form {"room_names": [...]}.
		JsonData bodyData = new LitJson.JsonData ();
		JsonData roomNamesData = new LitJson.JsonData();
		for (int i = 0; i < room_names.Count; i++) {
			roomNamesData.Add (room_names [i]);
		}
		bodyData ["room_names"] = roomNamesData;
		string bodyStr = bodyData.ToJson ();
		Debug.LogFormat ("RequestRoomName bodyStr {0}", bodyStr);
		RestApi.RestApi restApi = null;
		switch(region){
		case ServerRegion.None:
		case ServerRegion.Singapore:
			restApi = RestApi.RestApi.SingaporeInstance;
			break;
		case ServerRegion.Oregon:
			restApi = RestApi.RestApi.OregonInstance;
			break;
		case ServerRegion.Ireland:
			restApi = RestApi.RestApi.IrelandInstance;
			break;
		case ServerRegion.Beijing:
			restApi = RestApi.RestApi.BeijingInstance;
			break;
		}
		// The region and the names are passed back to OnReceiveRoomName through the parameter
		// dictionary.
		restApi.Request (BestHTTP.HTTPMethods.Post, "/photon-server/" + ParametersManager.ServerVersion + "/ar-named-rooms", true, bodyStr, OnReceiveRoomName, new Dictionary<string, object> (){ {"region", region}, {"room_names", room_names} }, 10);
	}

	void OnReceiveRoomName(bool isOK, JsonData data, Dictionary<string, object> parameterPass){
		requestRoomRegionCount--;
		if (isOK) {
			Debug.LogFormat ("OnReceiveRoomName requestRoomRegionCount {0}", requestRoomRegionCount);
			string room_name = data.ValueAsObject() ["room_name"].ValueAsString();
			long create_time = data.ValueAsObject() ["create_time"].ValueAsLong ();
			// Keeps the earliest-created room across every region reply, so all devices that
			// receive the same rooms should choose the same one.
			if (OldestRoomName == null || create_time < OldestRoomNameCreateTime) {
				OldestRoomName = room_name;
				OldestRoomNameCreateTime = create_time;
			}
		}else{
			// A failed reply cancels its earlier increment. With two requests and one failure, the
			// count goes from 2 to 1 and pairing goes ahead with the room that succeeded.
			networkErrorCount--;
		}

		if (requestRoomRegionCount == 0) {
			// Every request failed.
			if (networkErrorCount == 0) {
				OnDisconnectAlert ();
				return;
			}
			CartoonMenuController.sRoomName = OldestRoomName;

			NetworkManager.Instance.fsmMain.FsmVariables.FindFsmString("Room Name").Value = OldestRoomName;
			Debug.Log ("Found Local Game, Create One, name=" + OldestRoomName);
			if (iBeaconManager.MyBeacon == null) {
				// Splitting the name "AR_major_minor" gives the parts "AR", major and minor, so
				// the device rebroadcasts the chosen room's beacon.
				string[] values = OldestRoomName.Split ('_');
				iBeaconManager.BroadcastIBeacon (int.Parse (values [1]), int.Parse (values [2]));
			} else {
				// The beacon is only rebroadcast when the chosen room is not already this device's
				// own.
				if (!OldestRoomName.Equals ("AR_" + iBeaconManager.MyBeacon.major + "_" + iBeaconManager.MyBeacon.minor)) {
					string[] values = OldestRoomName.Split ('_');
					iBeaconManager.BroadcastIBeacon (int.Parse (values [1]), int.Parse (values [2]));
				}
			}

			CartoonMenuController.instance.HeroDidPick (GameMode.Endless);
		}
	}

	int networkErrorCount = 0;
	void OnDisconnectAlert () {
		PopupsManager.Instance.CloseLoadingPopup ();
		// Dismissing the popup calls OnBack.
		PopupsManager.Instance.OpenDisNetworkPopup (OnBack);
	}

	void OnBack(){
		// Hides this pairing object and brings back the main menu elements.
		this.gameObject.SetActive (false);
		ToggleMainMenuUIElements (true);
		AudioManager.instance.playGameAudioWithName ("13.MenuBack", true);
	}

	public void ToggleMainMenuUIElements(bool active)
	{
		// Slots left unassigned are skipped by ToggleUIElement.
		ToggleUIElement (obj1, active);
		ToggleUIElement (obj2, active);
		ToggleUIElement (obj3, active);
		ToggleUIElement (obj4, active);
		ToggleUIElement (obj5, active);
		ToggleUIElement (obj6, active);
		ToggleUIElement (obj7, active);
		ToggleUIElement (obj8, active);
		ToggleUIElement (obj9, active);
	}

	void ToggleUIElement(GameObject obj, bool active)
	{
		if (obj != null) {
			obj.SetActive (active);
		}
	}



}
