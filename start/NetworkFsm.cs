using ExitGames.Client.Photon;
using JumpBall.MasterClientShare;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    /// <summary>
    /// The PlayMaker graphs of NetworkManager (fsmMain, fsmConnect, fsmCalcAvg, fsmDisconnected), as transitions on
    /// the states and events the code names, each action calling the project's own methods (NetworkManager's and
    /// the Photon stand-in's connect/create/join/leave calls, which only the graphs made).
    /// fsmMain: SetState("InitialEndless") (CartoonMenuController.HeroDidPick, GameController.Rematch) turns the
    /// offline mode on when fsmConnect's "OfflineMode" says so, else asks fsmConnect for a server (SelectIP, then
    /// "IPSelected" connects to "SelectedIP"); then "LoadArvin" loads the match scene, whose GameController sends
    /// "Arvin Scene Loaded" (in the next frame, as the room's answer would come): the room is created (room property
    /// "Mode" from fsmMain's "Mode": endless, guide, AR), the named room or the nearby AR room ("Room Name") joined, a
    /// full room goes back (RoomIsFull), else InitGameController. "BackToStart" leaves the
    /// room and the network and loads the menu. fsmCalcAvg checks every "Avg Time Calc Count Down" seconds in a room
    /// whether this client should take the host (GetAllPlayersPing: "SwitchMaster" / "DonotSwitchMaster").
    /// fsmDisconnected's "ApplicationLoseFocus" and fsmMain's "ApplicationFocus" keep fsmCalcAvg's "IsInBackground".
    /// </summary>
    public static class NetworkFsm
    {
        static readonly string[] MainStates = { "Start", "InitialEndless", "LoadArvin", "JoinRoom", "InRoom" };

        public static void Fill(NetworkManager networkManager)
        {
            var nmObject = networkManager.gameObject;
            networkManager.fsmMain = Fsm(networkManager.fsmMain, nmObject, "fsmMain", "Start");
            networkManager.fsmConnect = Fsm(networkManager.fsmConnect, nmObject, "fsmConnect", "Idle");
            networkManager.fsmCalcAvg = Fsm(networkManager.fsmCalcAvg, nmObject, "fsmCalcAvg", "Idle");
            networkManager.fsmDisconnected = Fsm(networkManager.fsmDisconnected, nmObject, "fsmDisconnected", "Idle");

            var main = networkManager.fsmMain;
            main.FsmVariables.GetFsmString("Mode").Value = "endless";
            main.FsmVariables.GetFsmString("Room Name").Value = "";
            main.FsmVariables.GetFsmString("LobbySql").Value = "";
            main.FsmVariables.GetFsmInt("Players Count in Room").Value = 0;
            networkManager.fsmConnect.FsmVariables.GetFsmBool("OfflineMode").Value = false;
            networkManager.fsmConnect.FsmVariables.GetFsmString("SelectedIP").Value = "";
            networkManager.fsmCalcAvg.FsmVariables.GetFsmFloat("Avg Time Calc Count Down").Value = networkManager.calcAvgPingIntervalSeconds;
            networkManager.fsmCalcAvg.FsmVariables.GetFsmBool("IsInBackground").Value = false;

            main.AddTransition("*", null, "InitialEndless", f =>
            {
                var nm = Nm(f);
                if (PhotonNetwork.room != null) PhotonNetwork.LeaveRoom();   // a rematch in a friends' room
                if (nm.isOfflineMode())
                {
                    PhotonNetwork.offlineMode = true;
                    f.SetState("LoadArvin");
                }
                else nm.fsmConnect.SetState("SelectIP");
            });
            main.AddTransition("*", null, "LoadArvin", f => Nm(f).LoadArvinScene());
            // The room's answer comes in a later frame, once GameController has started.
            main.AddTransition("LoadArvin", "Arvin Scene Loaded", "JoinRoom", f => Nm(f).CreateOneTimeTimer(() => { if (f.ActiveStateName == "JoinRoom") f.SetState("InRoom"); }, 0));
            main.AddTransition("JoinRoom", null, "InRoom", f => EnterRoom(Nm(f)));
            main.AddTransition("InRoom", "BackToStart", "Start", f => Leave(Nm(f)));
            foreach (var state in MainStates)
                main.AddTransition(state, "ApplicationFocus", state, f => Nm(f).fsmCalcAvg.FsmVariables.GetFsmBool("IsInBackground").Value = false);

            var connect = networkManager.fsmConnect;
            connect.AddTransition("*", null, "SelectIP", f =>
            {
                var nm = Nm(f);
                nm.UpdateConnectingPop();
                nm.SelectIP();
            });
            connect.AddTransition("SelectIP", "IPSelected", "Connected", f =>
            {
                var nm = Nm(f);
                PhotonNetwork.ConnectToMaster(f.FsmVariables.GetFsmString("SelectedIP").Value, 5055, "", nm.fsmMain.FsmVariables.GetFsmString("ServerVersionEnvironment").Value);
                nm.UpdateConnectedPop();
                nm.fsmMain.SetState("LoadArvin");
            });

            var calc = networkManager.fsmCalcAvg;
            calc.AddTransition("*", null, "Wait", CountDown);
            calc.AddTransition("*", null, "Calc", f => Nm(f).GetAllPlayersPing());
            calc.AddTransition("Calc", "SwitchMaster", "Wait", f => { Nm(f).SwitchMaster(); CountDown(f); });
            calc.AddTransition("Calc", "DonotSwitchMaster", "Wait", CountDown);

            networkManager.fsmDisconnected.AddTransition("*", "ApplicationLoseFocus", "Background",
                f => Nm(f).fsmCalcAvg.FsmVariables.GetFsmBool("IsInBackground").Value = true);
        }

        static PlayMakerFSM Fsm(PlayMakerFSM fsm, GameObject owner, string name, string firstState)
        {
            if (fsm == null) fsm = owner.AddComponent<PlayMakerFSM>();
            fsm.FsmName = name;
            fsm.Transitions.Clear();
            fsm.SetState(firstState);
            return fsm;
        }

        static NetworkManager Nm(PlayMakerFSM fsm) { return fsm.GetComponentInParent<NetworkManager>(); }

        // "Arvin Scene Loaded": the match scene listens for the room's callbacks (UserEventListener starts the master).
        static void EnterRoom(NetworkManager nm)
        {
            var main = nm.fsmMain;
            string roomName = main.FsmVariables.GetFsmString("Room Name").Value;
            string mode = main.FsmVariables.GetFsmString("Mode").Value;
            if (PhotonNetwork.room == null)
            {
                var options = new RoomOptions { CustomRoomProperties = new Hashtable { { "Mode", string.IsNullOrEmpty(mode) ? "endless" : mode } } };
                if (CartoonMenuController.sEnterCreateRoom && CartoonMenuController.sEnterNamedRoom) PhotonNetwork.JoinRoom(roomName);
                else if (nm.isLocalMultiPlay) PhotonNetwork.JoinOrCreateRoom(roomName, options);   // the nearby AR room
                else PhotonNetwork.CreateRoom(CartoonMenuController.sEnterCreateRoom ? roomName : null, options);
            }
            nm.GetPlayersCountInRoom();
            if (main.FsmVariables.GetFsmInt("Players Count in Room").Value > ParametersManager.maxPlayerInRoom)
            {
                nm.RoomIsFull();
                return;
            }
            nm.InitGameController();
            nm.fsmCalcAvg.SetState("Wait");
        }

        static void Leave(NetworkManager nm)
        {
            nm.fsmCalcAvg.SetState("Idle");
            nm.fsmConnect.SetState("Idle");
            if (PhotonNetwork.room != null) PhotonNetwork.LeaveRoom();
            if (PhotonNetwork.offlineMode) PhotonNetwork.offlineMode = false;
            else PhotonNetwork.Disconnect();
            SceneManager.LoadScene("CartoonMenu");
        }

        // fsmCalcAvg's wait: after the count down, the ping check, unless the graph left "Wait" meanwhile.
        static void CountDown(PlayMakerFSM calc)
        {
            var round = calc.FsmVariables.GetFsmInt("Round");
            int mine = ++round.Value;
            Nm(calc).CreateOneTimeTimer(() =>
            {
                if (calc != null && calc.ActiveStateName == "Wait" && round.Value == mine) calc.SetState("Calc");
            }, calc.FsmVariables.GetFsmFloat("Avg Time Calc Count Down").Value);
        }
    }
}
