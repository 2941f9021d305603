// Stand-in for Photon PUN classic's PhotonView, [PunRPC], Photon.MonoBehaviour/PunBehaviour and its extensions; RPC delivery is described in PhotonNetwork.cs.
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public class PhotonView : UnityEngine.MonoBehaviour
{
    [SerializeField] private int viewIdField;
    public int ownerId;                  // actor number of the owner; 0 for scene objects (the master's)
    public object[] instantiationData;   // the data given to PhotonNetwork.Instantiate(SceneObject)
    private bool didAwake;
    internal bool networkRemoved;        // PhotonNetwork.Destroy took it out; the object goes at the frame's end

    /// A view is found by its id once it woke with one, or when its id is set after it woke.
    public int viewID
    {
        get { return viewIdField; }
        set { viewIdField = value; if (didAwake) PhotonNetwork.Register(this); }
    }
    internal void SetId(int id) { viewIdField = id; }

    public int OwnerActorNr { get { return ownerId; } }
    public bool isMine { get { return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient); } }

    void Awake()
    {
        didAwake = true;
        PhotonNetwork.Register(this);
    }

    void OnDestroy() { PhotonNetwork.Unregister(this); }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.Rpc(this, methodName, target, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        PhotonNetwork.Rpc(this, methodName, targetPlayer, parameters);
    }

    public static PhotonView Find(int viewID)
    {
        var views = PhotonNetwork.Views(viewID);
        return views.Length > 0 ? views[0] : null;
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        private PhotonView pvCache;
        public PhotonView photonView
        {
            get { if (pvCache == null) pvCache = GetComponent<PhotonView>(); return pvCache; }
        }
    }

    /// PUN's callbacks that the game overrides; the others reach any MonoBehaviour declaring them by name.
    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}

public static class GameObjectExtensions
{
    public static bool GetActive(this GameObject target) { return target.activeInHierarchy; }
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }

    public static bool AlmostEquals(this Vector2 target, Vector2 second, float sqrMagnitudePrecision)
    {
        return (target - second).sqrMagnitude < sqrMagnitudePrecision;
    }
}
