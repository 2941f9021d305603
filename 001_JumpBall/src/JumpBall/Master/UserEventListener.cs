/*
 * Feeds Photon room events into the ServerPlugin found on ServerPluginGameObject, acting only when
 * this client is the master and in offline mode. Creating the room initialises the plugin and
 * registers the creator. Later joins and leaves add or remove the player in both ServerUserManager
 * and ActorIdPhotonPlayersDict.
 */
using UnityEngine;

namespace JumpBall.Master
{
    class UserEventListener : Photon.PunBehaviour
    {

        public GameObject ServerPluginGameObject;

        private ServerPlugin _plugin;

        private ServerPlugin Plugin
        {
            get
            {
                // Looked up once and then cached; ServerPluginGameObject must be assigned and
                // carry a ServerPlugin.
                if (_plugin == null)
                {
                    _plugin = ServerPluginGameObject.GetComponent<ServerPlugin>();
                }
                return _plugin;
            }
        }

        public override void OnCreatedRoom()
        {
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                //只要服务端执行就行
                return;
            }

            //当自己建立房间时，只有自己执行！ 不会调用其他方法触发

            base.OnCreatedRoom();

            // InitPlugin must run first, because it creates the ServerUserManager used on the next
            // line.
            Plugin.InitPlugin();
            Plugin.ServerUserManager.OnPhotonPlayerConnected(PhotonNetwork.player.ID);
            Plugin.ActorIdPhotonPlayersDict.Add(PhotonNetwork.player.ID, PhotonNetwork.player);
        }

        public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                //只要服务端执行就行
                return;
            }

            base.OnPhotonPlayerConnected(newPlayer);
            Plugin.ServerUserManager.OnPhotonPlayerConnected(newPlayer.ID);
            // Dictionary.Add throws on a repeated actor ID, and so does the user manager's
            // registration just before it.
            Plugin.ActorIdPhotonPlayersDict.Add(newPlayer.ID, newPlayer);
        }

        public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                //只要服务端执行就行
                return;
            }

            base.OnPhotonPlayerDisconnected(otherPlayer);
            Plugin.ServerUserManager.OnPhotonPlayerDisconnected(otherPlayer.ID);
            // Runs after the user manager removal, which throws for an unknown ID, so in that case
            // this dictionary is left unchanged.
            Plugin.ActorIdPhotonPlayersDict.Remove(otherPlayer.ID);
        }
    }
}
