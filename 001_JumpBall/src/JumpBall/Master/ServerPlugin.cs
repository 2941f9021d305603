/*
 * MonoBehaviour that hosts the master-side game logic and acts only when this client is the master
 * and NetworkManager reports offline mode. InitPlugin builds the helper objects and hands each of
 * them this plugin. After that, FixedUpdate sets timeDelta to the fixed step and raises
 * OnServerMainUpdate once per physics step. The timer methods pass straight through to the
 * CustomTimer singleton.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using JumpBall.Master;
using JumpBall.Master.AI;
using JumpBall.Utils;

namespace  JumpBall.Master
{
    public class ServerPlugin : MonoBehaviour
    {
        public delegate void ServerMainUpdate();

        /// <summary>
        /// Subscribers run on each FixedUpdate on the master, in subscription order, and read
        /// timeDelta for the step length.
        /// </summary>
        public event ServerMainUpdate OnServerMainUpdate;
        public PluginHelper PluginHelper;
        public GlobalSensorManager GlobalSensorManager;


        public ClientPhotonNetwork ClientPhotonNetwork;
        public ClientGameController ClientGameController;
        public RandomNameGenerater RandomNameGenerater;
        
        public ServerUserManager ServerUserManager;
        public Dictionary<int, ClientPhotonView> Views = new Dictionary<int, ClientPhotonView>();
        public List<ClientPhotonView> ServerPhotonViewList = new List<ClientPhotonView>();

        /// <summary>
        /// Keyed by Photon actor ID; UserEventListener adds players when they join and removes them
        /// when they leave.
        /// </summary>
        public Dictionary<int, PhotonPlayer> ActorIdPhotonPlayersDict = new Dictionary<int,PhotonPlayer>();

        public float timeDelta;

        /// <summary>
        /// Seeded from the tick count, so the sequence differs between runs.
        /// </summary>
        public System.Random Random = new System.Random(Environment.TickCount);

        /// <summary>
        /// Copied from CartoonMenuController.sCreateAI when the component is created; later changes
        /// to that static do not reach this field.
        /// </summary>
        public bool IsCreateAI = CartoonMenuController.sCreateAI;


        public void InitPlugin()
        {
            //服务端
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                return;
            }

            PluginHelper = new PluginHelper(this);
            ServerUserManager = new ServerUserManager(this);

            ClientGameController = new ClientGameController(this);
            ClientPhotonNetwork = new ClientPhotonNetwork(this);
            GlobalSensorManager = new GlobalSensorManager(this);

            RandomNameGenerater = new RandomNameGenerater();
        }

        void FixedUpdate()
        {
            //服务端
            if (!PhotonNetwork.isMasterClient || !NetworkManager.Instance.isOfflineMode())
            {
                return;
            }

            timeDelta = Time.fixedDeltaTime;
            if (OnServerMainUpdate != null)
            {
                OnServerMainUpdate();
            }
        }

        public object CreateOneTimeTimer(Action callback, float dueTimeSecond)
        {
            return CustomTimer.Instance.CreateOneTimeTimer(callback, dueTimeSecond);
        }

        public object CreateTimer(Action callback, float dueTimeSecond, float intervalSecond)
        {
            return CustomTimer.Instance.CreateTimer(callback, dueTimeSecond, intervalSecond);
        }

        public void StopTimer(object timer)
        {
            CustomTimer.Instance.StopTimer(timer);
        }
    }
}
