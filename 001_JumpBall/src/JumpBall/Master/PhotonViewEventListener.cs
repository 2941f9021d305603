/*
 * A PUN behaviour on networked objects that registers each one with the ServerPlugin when it wakes
 * and unregisters it when destroyed, only on the master client in offline mode. Awake ignores view
 * ids of 1000 or less; above that, it finds the owning User by actor number, creates a
 * ClientPhotonView with syncing on and wraps it in a ClientUserParticipant. OnDestroy calls
 * Destory on the registered view.
 */
using UnityEngine;
using JumpBall.Master;
using Photon;

namespace JumpBall.Master
{
    class PhotonViewEventListener : Photon.PunBehaviour
    {
        private GameObject _serverPluginGameObject;
        private ServerPlugin _plugin;

        private ServerPlugin Plugin
        {
            get
            {
                // Finds the plugin by tag on first use; while no object has the tag it returns
                // null without caching, so later calls search again.
                if (_plugin == null)
                {
                    _serverPluginGameObject = GameObject.FindGameObjectWithTag("ServerPlugin");
                    if (_serverPluginGameObject == null)
                    {
                        return null;
                    }
                    _plugin = _serverPluginGameObject.GetComponent<ServerPlugin>();
                }
                return _plugin;
            }
        }

        private void Awake()
        {
            // Continues only when both hold: this is the master client and offline mode is on.
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                return;
            }
            if (photonView.viewID > 1000)
            {
                Debug.LogFormat("photonView.OwnerActorNr={0}", photonView.OwnerActorNr);
                User user = Plugin.ServerUserManager.ActorIdUsersDict[photonView.OwnerActorNr];
                ClientPhotonView one = new ClientPhotonView(Plugin, photonView.viewID, true, ClientPhotonTransformViewPositionModel.InterpolateOptions.SynchronizeValues, 
                    ClientPhotonTransformViewPositionModel.ExtrapolateOptions.SynchronizeValues);
                // The participant is not stored here; its constructor links it to the User
                // instead.
                var Ball = new ClientUserParticipant(user, Plugin, one);
            }
        }

     

        private void OnDestroy()
        {
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                return;
            }
            // The plugin may already be gone during teardown, so it is checked before use.
            if (Plugin == null)
            {
                return;
            }
            // The Views indexer throws if this id was never registered, for example a view id of
            // 1000 or less.
            Plugin.Views[photonView.viewID].Destory();
        }
       
    }
}
