/*
 * Builds a status string for a debug panel from the current Photon room. The string holds the room
 * name, the "teammodelendtime" room property when present, the LobbySql string from
 * NetworkManager's main PlayMaker FSM, and the Photon time. It is rebuilt every frame. The Text
 * component found in Awake is cleared on each OnGUI call, and SetLabel writes into that same Text.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

#region 调试面板文件

public class DebugInfoController : MonoBehaviour {

    private Text label;
    private string debugInfo;

    private bool isMaster;

    void Awake() {
        // Find returns null when no object is named DebugInfoText, and GetComponent then throws.
        label = GameObject.Find("DebugInfoText").GetComponent<Text>();
    }

    void OnGUI() {
        
        label.text = string.Empty;
    }

    public void SetLabel(string _label) {
        label.text = _label;
    }

    void generateDebugInfo() {
        StringBuilder sb = new StringBuilder();

        // Outside a room nothing is built and debugInfo keeps its previous value.
        if (PhotonNetwork.room == null) {
            return;
        }
        sb.Append("Room:").Append(PhotonNetwork.room.Name);

        ExitGames.Client.Photon.Hashtable data = PhotonNetwork.room.CustomProperties;
        //modelEndTime
        if (data.ContainsKey("teammodelendtime")) {
            // The unboxing cast needs the property stored as a long; any other boxed type throws
            // InvalidCastException.
            long endLobbyLeftTime = (long)data["teammodelendtime"];
            sb.Append(endLobbyLeftTime);
        }

        PlayMakerFSM fsm = NetworkManager.Instance.fsmMain;
        HutongGames.PlayMaker.FsmString _LobbySql = fsm.FsmVariables.GetFsmString("LobbySql");
        if (_LobbySql != null) {
            sb.Append(_LobbySql.Value);
        }

        sb.Append(PhotonNetwork.time);
        debugInfo = sb.ToString();

    }

    private void Update() {
        generateDebugInfo();
    }

    public void setMaster(bool isMaster) {
        this.isMaster = isMaster;

        generateDebugInfo();
    }
}
#endregion
