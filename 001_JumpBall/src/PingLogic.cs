/*
 * Tracks each room player's reported average ping so the master client can hand its role to a
 * better-connected player. Each client calls SetLastPing, which sends its ping, a network
 * timestamp and a background flag by RPC to everyone, itself included. Each receiver stores these
 * per player in pingDic. SwitchToOtherMinPing then picks the lowest fresh, foreground ping from
 * that table. Joining a room clears the table.
 */
using UnityEngine;
using System.Collections.Generic;
using com.talrevex.mekuru;

public class PingLogic : Photon.PunBehaviour
{
    private class PingStruct {
        public double time;
        public float pingAvg;
        public bool isInBackground;
    }

    public static PingLogic Instance = null;
    private Dictionary<PhotonPlayer, PingStruct> pingDic = new Dictionary<PhotonPlayer, PingStruct>();
    private float avgTimeCalcCountDown;
    private PhotonView myPhotonView;

    public PingLogic() {
    }

    public void SetLastPing(float pingAvg) {
        if (PhotonNetwork.room != null) {
            this.myPhotonView.RPC("RPCLastPing", PhotonTargets.All, 
                PhotonNetwork.time, 
                pingAvg, 
                PhotonNetwork.player, 
                NetworkManager.Instance.fsmCalcAvg.FsmVariables.GetFsmBool("IsInBackground").Value);
        }
    }

    [PunRPC]
	public void RPCLastPing(double time, float pingAvg, PhotonPlayer player, bool isInBackground) {
        if (!this.pingDic.ContainsKey(player)) {
            // The entry is created once and then updated in place, so each player keeps exactly
            // one record with the latest report.
            this.pingDic[player] = new PingStruct();
        }
        var pingStruct = this.pingDic[player];
        pingStruct.time = time;
        pingStruct.pingAvg = pingAvg;
        pingStruct.isInBackground = isInBackground;
    }

    PhotonPlayer GetMinPingPlayerExceptMe() {
        var e = this.pingDic.GetEnumerator();
        // Acts as the starting minimum. A player only becomes a candidate if their reported ping
        // is below this value.
        var minPing = 100000000.0f;
        PhotonPlayer minPingPlayer = null;
        
        while (e.MoveNext()) {
            var i = e.Current.Key;
            // Casting to object forces a reference comparison, bypassing any == overload on
            // PhotonPlayer.
            if ((object)i == (object)PhotonNetwork.player) {
                // don't check self, empty statement
            } else {
                var pingStruct = e.Current.Value;
                if (pingStruct.isInBackground) {
                    // in background, skip it
                    continue;
                }
                // PhotonNetwork.time is in seconds. For example, with a countdown of 5, reports
                // older than 10 seconds are ignored.
                if (PhotonNetwork.time - pingStruct.time > this.avgTimeCalcCountDown * 2) {
                    // time too old, skip it
                    continue;
                }
                if (pingStruct.pingAvg < minPing) {
                    minPing = pingStruct.pingAvg;
                    minPingPlayer = i;
                }
            }
        }

        return minPingPlayer;
    }

    void Start() {
        // avgTimeCalcCountDown is read from the shared FSM once at Start, so later changes to that
        // FSM variable are not seen here.
        this.myPhotonView = GetComponent <PhotonView>();
        this.avgTimeCalcCountDown = NetworkManager.Instance.fsmCalcAvg.FsmVariables.GetFsmFloat("Avg Time Calc Count Down").Value; 
    }

    // Update is called once per frame
    void Update()
    {
        if (null == Instance) {
            // The static Instance is set on the first Update, not in Awake, so it stays null until
            // this object has run a frame.
            Instance = this;
        }
    }

    public override void OnJoinedRoom() {
        // Entries from a previous room are dropped, so only reports made in the current room can
        // win.
        this.pingDic.Clear();
    }

    public void SwitchToOtherMinPing() {
        if (PhotonNetwork.isMasterClient) {
            var player = this.GetMinPingPlayerExceptMe();
            // Returns without changing anything when no other player has a fresh, foreground
            // report.
            if (player == null) {
                return;
            }
            PhotonNetwork.SetMasterClient(player);
        }
    }
}
