// Stand-in for Photon PUN classic (PhotonNetwork): a local room on this machine; this client is its only player and the master.
//
// No game server is rebuilt. Connecting, creating or joining succeed at once and fire PUN's callbacks in the call:
// a join finds no other machine's room, so every join opens the room here (OnCreatedRoom then OnJoinedRoom), as
// PUN's offline mode does. Callbacks reach every active MonoBehaviour that declares the method (Photon.PunBehaviour's
// virtuals included), through SendMessage as PUN does.
// RPC timing: targets All, AllBuffered, MasterClient and a PhotonPlayer that is this client run the handlers at once,
// inside PhotonView.RPC (as PUN runs local RPCs), so an RPC sent from a handler nests like a method call, and an
// exception in a handler reaches the sender. ...ViaServer targets wait for the "server's" echo: they run in the next
// frame's Update of a "PhotonMono" object, in the order they were sent. Others and OthersBuffered reach nobody.
// A buffered RPC that finds no view with its id on this machine is kept and runs in the frame after a view with that
// id registers (wakes, or gets the id).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllBufferedViaServer }

public enum ReceiverGroup : byte { Others = 0, All = 1 }

public class ServerSettings
{
    public string ServerAddress = "127.0.0.1";
}

public class RoomOptions
{
    public Hashtable CustomRoomProperties;
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; set; } = "";
    public Hashtable CustomProperties { get; } = new Hashtable();

    internal PhotonPlayer(int id) { ID = id; }

    /// Merges the keys in (a null value removes its key), then OnPhotonPlayerPropertiesChanged(object[] { player, props }).
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        PhotonNetwork.SendMonoMessage("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
    }

    public override string ToString() { return "#" + ID.ToString("00"); }
}

public class Room
{
    public string Name { get; private set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public int PlayerCount { get { return PhotonNetwork.playerList.Length; } }

    internal Room(string name, Hashtable properties) { Name = name; PhotonNetwork.Merge(CustomProperties, properties); }

    /// Merges the keys in (a null value removes its key), then OnPhotonCustomRoomPropertiesChanged(props).
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonNetwork.Merge(CustomProperties, propertiesToSet);
        PhotonNetwork.SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", propertiesToSet);
    }
}

public static class PhotonNetwork
{
    public static ServerSettings PhotonServerSettings = new ServerSettings();
    public static bool automaticallySyncScene;

    static bool s_Connected, s_Offline;
    static int s_LastSubId, s_LastSceneSubId;
    static readonly List<PhotonView> s_Views = new List<PhotonView>();
    static readonly List<GameObject> s_Instantiated = new List<GameObject>();
    static readonly List<Action> s_Incoming = new List<Action>();
    static readonly List<KeyValuePair<int, Action>> s_Pending = new List<KeyValuePair<int, Action>>();
    static readonly Dictionary<Type, MethodInfo[]> s_RpcMethods = new Dictionary<Type, MethodInfo[]>();
    static PhotonHandler s_Handler;

    public static PhotonPlayer player { get; } = new PhotonPlayer(-1);
    public static Room room { get; private set; }
    public static PhotonPlayer masterClient { get { return s_Offline || room != null ? player : null; } }
    public static bool isMasterClient { get { return masterClient == player; } }
    public static PhotonPlayer[] playerList { get { return room != null ? new[] { player } : new PhotonPlayer[0]; } }

    /// Milliseconds of simulated (unscaled) time; `time` is the same clock in seconds.
    public static int ServerTimestamp { get { return (int)Math.Round(Time.unscaledTime * 1000.0); } }
    public static double time { get { return (uint)ServerTimestamp / 1000.0; } }

    /// Setting true "connects" at once (OnConnectedToMaster); false drops the offline room without callbacks.
    public static bool offlineMode
    {
        get { return s_Offline; }
        set
        {
            if (value == s_Offline) return;
            if (value && s_Connected) { Debug.LogError("Can't start OFFLINE mode while connected!"); return; }
            ClearRoom();
            s_Offline = s_Connected = value;
            if (value) SendMonoMessage("OnConnectedToMaster");
        }
    }

    // Host-facing: what the PlayMaker graphs did -------------------------------------------------------
    public static bool ConnectUsingSettings(string gameVersion) { return Connect(); }
    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion) { return Connect(); }

    static bool Connect()
    {
        if (s_Connected && !s_Offline) { Debug.LogWarning("PhotonNetwork: already connected"); return false; }
        if (s_Offline) { Debug.LogWarning("Connecting disabled the offline mode. No longer offline."); ClearRoom(); s_Offline = false; }
        s_Connected = true;
        SendMonoMessage("OnConnectedToMaster");
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions = null) { return EnterRoom(roomName, roomOptions); }
    public static bool JoinRoom(string roomName) { return EnterRoom(roomName, null); }
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions = null) { return EnterRoom(roomName, roomOptions); }

    static bool EnterRoom(string roomName, RoomOptions options)
    {
        if (!s_Connected) { Debug.LogError("Joining a room failed: the client is not connected. Connect first (OnConnectedToMaster)."); return false; }
        if (room != null) { Debug.LogError("Joining a room failed: the client is already in room " + room.Name + "."); return false; }
        room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, options == null ? null : options.CustomRoomProperties);
        player.ID = 1;
        SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
        return true;
    }

    /// Destroys what this client instantiated over the network (PUN's autoCleanUpPlayerObjects), then OnLeftRoom.
    public static bool LeaveRoom()
    {
        if (room == null) { Debug.LogWarning("PhotonNetwork.LeaveRoom() called while not in a room"); return false; }
        foreach (var go in s_Instantiated.ToArray()) if (go != null) RemoveInstantiated(go);
        ClearRoom();
        SendMonoMessage("OnLeftRoom");
        return true;
    }

    public static void Disconnect()
    {
        if (room != null) LeaveRoom();
        bool was = s_Connected;
        s_Connected = s_Offline = false;
        if (was) SendMonoMessage("OnDisconnectedFromPhoton");
    }

    static void ClearRoom()
    {
        room = null;
        player.ID = -1;
        s_Instantiated.Clear(); s_Incoming.Clear(); s_Pending.Clear();
        s_LastSubId = s_LastSceneSubId = 0;
    }

    // Calls from the game --------------------------------------------------------------------------------
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (room == null || masterClientPlayer != player)
        {
            Debug.LogWarning("SetMasterClient: " + masterClientPlayer + " is not in this room; the master stays " + masterClient);
            return false;
        }
        return true;   // already the master
    }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data = null)
    {
        if (room == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room."); return null; }
        return Spawn(prefabName, position, rotation, player.ID, data);
    }

    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (room == null || !isMasterClient) { Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the master in a room."); return null; }
        return Spawn(prefabName, position, rotation, 0, data);
    }

    // The ids and owner are set on the prefab's views for the copy (so they hold in Awake), then put back; the data is
    // set on the copy's views after (Instantiate doesn't copy an object[]), so it is not there yet in Awake.
    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int owner, object[] data)
    {
        GameObject prefab = Builders.Prefab(prefabName);
        if (prefab == null) { Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". No prefab of that name is registered."); return null; }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0) { Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component: " + prefabName); return null; }
        var saved = new Tuple<int, int>[views.Length];
        for (int i = 0; i < views.Length; i++)
        {
            saved[i] = Tuple.Create(views[i].viewID, views[i].ownerId);
            views[i].SetId(AllocateViewID(owner));
            views[i].ownerId = owner;
        }
        GameObject go;
        try { go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation); }
        finally
        {
            for (int i = 0; i < views.Length; i++) { views[i].SetId(saved[i].Item1); views[i].ownerId = saved[i].Item2; }
        }
        foreach (var v in go.GetComponentsInChildren<PhotonView>(true)) { v.instantiationData = data; Register(v); }
        s_Instantiated.Add(go);
        return go;
    }

    static int AllocateViewID(int owner)
    {
        for (int i = 0; i < 999; i++)
        {
            int sub = (owner == 0 ? s_LastSceneSubId : s_LastSubId) % 999 + 1;
            if (owner == 0) s_LastSceneSubId = sub; else s_LastSubId = sub;
            int id = owner * 1000 + sub;
            if (PhotonView.Find(id) == null) return id;
        }
        throw new InvalidOperationException("AllocateViewID() failed: out of view ids for owner " + owner);
    }

    /// Network-destroys an object this client instantiated through PhotonNetwork: its views are gone at once, the object at the frame's end.
    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null) { Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null."); return; }
        GameObject go = targetView.gameObject;
        if (!s_Instantiated.Contains(go)) { Debug.LogError("Failed to 'network-remove' GameObject " + go.name + ": it was not instantiated through PhotonNetwork."); return; }
        RemoveInstantiated(go);
    }

    static void RemoveInstantiated(GameObject go)
    {
        foreach (var v in go.GetComponentsInChildren<PhotonView>(true))
        {
            v.networkRemoved = true;
            s_Views.Remove(v);
            s_Pending.RemoveAll(p => p.Key == v.viewID);
        }
        s_Instantiated.Remove(go);
        UnityEngine.Object.Destroy(go);
    }

    // Views and RPCs ------------------------------------------------------------------------------------
    internal static void Register(PhotonView view)
    {
        if (view.viewID == 0 || view.networkRemoved || s_Views.Contains(view)) return;
        s_Views.Add(view);
        foreach (var p in s_Pending.ToArray())
            if (p.Key == view.viewID && s_Pending.Remove(p)) Queue(p.Value);
    }
    internal static void Unregister(PhotonView view) { s_Views.Remove(view); }

    internal static PhotonView[] Views(int viewID)
    {
        s_Views.RemoveAll(v => v == null);
        var found = s_Views.FindAll(v => v.viewID == viewID);
        if (found.Count == 0 && viewID != 0)   // a view in the scene that hasn't woken yet (e.g. asked for from a sibling's Awake)
            foreach (var v in UnityEngine.Object.FindObjectsOfType<PhotonView>())
                if (v.viewID == viewID && !v.networkRemoved) { Register(v); found.Add(v); }
        return found.ToArray();
    }

    internal static void Rpc(PhotonView view, string methodName, PhotonTargets target, object[] args)
    {
        if (!InRoomFor(methodName)) return;
        int id = view.viewID;
        args = args ?? new object[0];
        bool buffered = target == PhotonTargets.AllBuffered || target == PhotonTargets.AllBufferedViaServer;
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
            case PhotonTargets.MasterClient:   // this client is the master
                Deliver(id, methodName, args, buffered);
                break;
            case PhotonTargets.AllBufferedViaServer:
                Queue(() => Deliver(id, methodName, args, buffered));
                break;
            default:   // Others, OthersBuffered: there is no other player
                break;
        }
    }

    internal static void Rpc(PhotonView view, string methodName, PhotonPlayer targetPlayer, object[] args)
    {
        if (!InRoomFor(methodName)) return;
        if (targetPlayer == null) { Debug.LogError("RPC \"" + methodName + "\" failed: the target player is null."); return; }
        if (targetPlayer == player) Deliver(view.viewID, methodName, args ?? new object[0], false);
    }

    static bool InRoomFor(string methodName)
    {
        if (room != null) return true;
        Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" was not sent.");
        return false;
    }

    static void Queue(Action a)
    {
        s_Incoming.Add(a);
        if (s_Handler != null) return;
        var go = new GameObject("PhotonMono");
        UnityEngine.Object.DontDestroyOnLoad(go);
        s_Handler = go.AddComponent<PhotonHandler>();
    }

    internal static void DispatchIncoming()
    {
        var batch = s_Incoming.ToArray();
        s_Incoming.Clear();
        foreach (var a in batch)
            try { a(); } catch (Exception e) { Debug.LogException(e); }
    }

    static void Deliver(int viewID, string methodName, object[] args, bool keepIfMissing)
    {
        var views = Views(viewID);
        if (views.Length == 0)
        {
            if (keepIfMissing) s_Pending.Add(new KeyValuePair<int, Action>(viewID, () => Deliver(viewID, methodName, args, false)));
            else Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewID + " but this PhotonView does not exist!");
            return;
        }
        bool found = false, nameFound = false;
        foreach (var view in views)
            foreach (var mb in view.GetComponents<UnityEngine.MonoBehaviour>())
                foreach (var m in RpcMethods(mb.GetType()))
                {
                    if (m.Name != methodName) continue;
                    nameFound = true;
                    if (!Matches(m, args)) continue;
                    found = true;
                    try { m.Invoke(mb, args); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
                }
        if (!found)
        {
            var types = new List<string>();
            foreach (var a in args) types.Add(a == null ? "null" : a.GetType().Name);
            Debug.LogError(nameFound
                ? "PhotonView with ID " + viewID + " has no method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + string.Join(",", types)
                : "PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] property! Args: " + string.Join(",", types));
        }
    }

    static bool Matches(MethodInfo m, object[] args)
    {
        var ps = m.GetParameters();
        if (ps.Length != args.Length) return false;
        for (int i = 0; i < ps.Length; i++)
        {
            Type t = ps[i].ParameterType;
            if (args[i] == null ? t.IsValueType && Nullable.GetUnderlyingType(t) == null : !t.IsInstanceOfType(args[i])) return false;
        }
        return true;
    }

    // [PunRPC] methods of a type, private and inherited ones too; an override counts once.
    static MethodInfo[] RpcMethods(Type type)
    {
        MethodInfo[] r;
        if (s_RpcMethods.TryGetValue(type, out r)) return r;
        var list = new List<MethodInfo>();
        var seen = new HashSet<MethodInfo>();
        for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (m.IsDefined(typeof(PunRPC), true) && seen.Add(m.GetBaseDefinition())) list.Add(m);
        return s_RpcMethods[type] = list.ToArray();
    }

    // Callbacks ------------------------------------------------------------------------------------------
    internal static void SendMonoMessage(string methodName, object arg = null)
    {
        var targets = new List<GameObject>();
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
            if (!targets.Contains(mb.gameObject)) targets.Add(mb.gameObject);
        foreach (var go in targets)
            if (go != null) go.SendMessage(methodName, arg, SendMessageOptions.DontRequireReceiver);
    }

    internal static void Merge(Hashtable into, Hashtable from)
    {
        if (from == null) return;
        foreach (var pair in (Dictionary<object, object>)from)
            if (pair.Value == null) into.Remove(pair.Key); else into[pair.Key] = pair.Value;
    }
}

/// Stands for the server's echo: runs the ...ViaServer RPCs once a frame.
class PhotonHandler : UnityEngine.MonoBehaviour
{
    void Update() { PhotonNetwork.DispatchIncoming(); }
}
