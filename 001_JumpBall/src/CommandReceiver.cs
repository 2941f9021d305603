/*
 * Receives Photon RPCs sent to this object and forwards each one to the game logic held by the
 * ServerPlugin on ServerPluginGameObject, mostly by looking up a participant by player id and
 * calling the matching method. SendCommand is the outgoing side: it sends an RPC through the same
 * photonView, to the master client when NetworkManager reports offline mode and to the other
 * players otherwise. Positions arrive as Vector2 and are widened to Vector3 with y set to 0, so
 * the Vector2 y becomes z. RequestAllColors also builds the per-color tile sets, but only the
 * first time it runs.
 */
using JumpBall.Master;
using Photon;
using System.Collections.Generic;
using UnityEngine;

public class CommandReceiver : Photon.MonoBehaviour
{
	/// <summary>
	/// Set in Start, so it stays null until this component's Start has run; if several instances
	/// exist, the last one to start wins.
	/// </summary>
	public static CommandReceiver Instance;
	public GameObject ServerPluginGameObject;
	private ServerPlugin _plugin;
	private bool _isInitColorsTiles;

	/// <summary>
	/// Fetches the ServerPlugin component on first use and caches it, so ServerPluginGameObject
	/// must be assigned before any RPC arrives.
	/// </summary>
	private ServerPlugin Plugin
	{
		get
		{
			if (_plugin == null)
			{
				_plugin = ServerPluginGameObject.GetComponent<ServerPlugin>();
			}
			return _plugin;
		}
	}

	public ClientGameController ClientGameController
	{
		get
		{
			return Plugin.ClientGameController;
		}
	}

	private void Start()
	{
		Instance = this;
	}

	public void SendCommand(string methodName, params object[] parameters)
	{
		if (NetworkManager.Instance.isOfflineMode ())
		{
			photonView.RPC(methodName,PhotonTargets.MasterClient,parameters);
		}
		else
		{
			photonView.RPC(methodName, PhotonTargets.Others, parameters);
		}
	}

	[PunRPC]
	private void RequireReborn(byte playerId)
	{
		// Indexes the dictionary directly, so a playerId that is not in it throws
		// KeyNotFoundException.
		ClientGameController.PlayerIdParticipantDict[playerId].RequireReborn();
	}

	[PunRPC]
	private void EatPickUp(byte playerId, Vector2 position)
	{
		// Example: position (3, 5) becomes (3, 0, 5).
		ClientGameController.PlayerIdParticipantDict[playerId].EatPickUp(new Vector3(position.x, 0, position.y));
	}

	[PunRPC]
	private void Jump(byte playerId)
	{
		// Jump and EndJump look the id up in UserPlayerIdParticipantDict rather than
		// PlayerIdParticipantDict, so they apply only to ids in that dictionary.
		Plugin.ClientGameController.UserPlayerIdParticipantDict[playerId].Jump();
	}


	[PunRPC]
	private void EndJump(byte playerId, int jumpDurationTime)
	{
		Plugin.ClientGameController.UserPlayerIdParticipantDict[playerId].EndJump(jumpDurationTime);
	}

	[PunRPC]
	private void FallDie(byte playerId)
	{
		Plugin.ClientGameController.PlayerIdParticipantDict[playerId].FallDie();
	}

	[PunRPC]
	private void FallToFlipTiles(byte playerId, Vector2 position,Vector2 attackDistance1, Vector2 attackDistance2)
	{
		// The two attack distances are packed into one Vector4 as (d1.x, d1.y, d2.x, d2.y).
		Plugin.ClientGameController.UserPlayerIdParticipantDict[playerId].FallToFlipTiles(new Vector3(position.x, 0, position.y), new Vector4(attackDistance1.x, attackDistance1.y, attackDistance2.x, attackDistance2.y));
	}

	[PunRPC]
	private void PlayerReadyToStartGame(byte playerId)
	{
		ClientGameController.PlayerStartPlay(playerId);
	}

	[PunRPC]
	public void InitUserInfo(int actorId, string userId)
	{
		Plugin.ServerUserManager.ActorIdUsersDict[actorId].UserId = userId;
	}

	[PunRPC]
	private void RequestAllColors(int actorId)
	{
		Dictionary<byte, string> colors = Plugin.ClientGameController.GameLogic.GetAllColors();
		string[] colorArr = new List<string>(colors.Values).ToArray();
		byte[] id = new List<byte>(colors.Keys).ToArray();
		// The flag makes ColorsTiles get its keys only once; a second Add of the same key would
		// throw ArgumentException.
		if (!_isInitColorsTiles)
		{
			_isInitColorsTiles = true;
			// Keys and Values of one dictionary enumerate in the same order, so index i pairs each
			// id with its color; ids equal to ClientTileController.DefaultColor get no tile set.
			for (int i = 0; i < colorArr.Length; i++)
			{
				if (id[i] != ClientTileController.DefaultColor)
				{
					Plugin.ClientGameController.ColorsTiles.Add(id[i], new HashSet<ClientTileController>());
				}
			}
		}
		// Replies only to the requesting actor, sending colors and ids as two parallel arrays.
		ClientGameController.GameControllerView.RPC("RPCReceiveAllColors", Plugin.ServerUserManager.ActorIdUsersDict[actorId], colorArr, id);
	}


	[PunRPC]
	private void RequestMapInfo(int actorId,int x,int y)
	{
		ClientGameController.RequestMapInfo(actorId,x,y);
	}

	[PunRPC]
	private void RequestGameData(int actorId)
	{

	}

	[PunRPC]
	private void NamedRoomStartGame()
	{


	}

	[PunRPC]
	private void RequestPlayerProperty(int participantViewId, string name, byte color,string skinId,string tileSkinId,Dictionary<string,double> skillFunctionIdBuff,string[] skillIds)
	{
		Debug.LogFormat("Plugin.ClientGameController.PhotonViewIDParticipantDict,{0}", Plugin.ClientGameController.PhotonViewIDParticipantDict.Count);
		// The as cast yields null when the participant is not a ClientUserParticipant, and reading
		// user.User would then throw.
		ClientUserParticipant user = Plugin.ClientGameController.PhotonViewIDParticipantDict[participantViewId] as ClientUserParticipant;
		// The skill id array is copied into a List before it is handed to InitUserPlayer.
		Plugin.ClientGameController.GameLogic.InitUserPlayer(user.User, name, color,skinId,tileSkinId,skillFunctionIdBuff,new List<string>(skillIds));
	}
}
