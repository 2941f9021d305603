using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the last custom room's players across scene loads, so the room screen can show them
/// greyed until they join again. Created on first use and never destroyed.
/// </summary>
public class CreateRoomManager : MonoBehaviour
{
    private static CreateRoomManager _instance;
    public static CreateRoomManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("CreateRoomManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<CreateRoomManager>();
            }
            return _instance;
        }
    }

    public List<CreateRoomController.CreateRoomPlayer> lastPlayers = new List<CreateRoomController.CreateRoomPlayer>();

    public void UpdateCreateRoomPlayerList(List<CreateRoomController.CreateRoomPlayer> players)
    {
        lastPlayers = new List<CreateRoomController.CreateRoomPlayer>(players);
    }

    public void CleanCreateRoomPlayerList()
    {
        lastPlayers.Clear();
    }
}
