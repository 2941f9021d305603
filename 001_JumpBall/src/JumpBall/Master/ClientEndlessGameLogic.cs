/*
 * Runs the endless mode: users join and leave freely during a timed round while bots fill the
 * room. Colors are bytes mapped to hex strings. Player-usable colors are handed out at random from
 * a pool and return to it when their last holder leaves, and _isPlayersSetColor decides which
 * colors are recycled. Each user join retires the bot with the lowest PickUpValue and each leave
 * creates one, so the headcount stays steady while users remain. GameStart sets the end time,
 * closes joining a minute before the end, schedules GameOver and spawns the first bots. Damage
 * between different colors turns part of the victim's PickUpValue into pickups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon;
using JumpBall.MasterClientShare;
using JumpBall.Master.AI;
using UnityEngine;

namespace JumpBall.Master
{
	internal class ClientEndlessGameLogic : ClientGameLogicBase
	{
		/// <summary>
		/// Hex strings still free to hand out; starts with every PlayerUsableColorArray entry.
		/// </summary>
		private HashSet<string> AvailableColor = new HashSet<string> ();

		/// <summary>
		/// Full palette. The constructor gives entry i the byte index i + 1, after the reserved
		/// index 0.
		/// </summary>
		private static List<string> ColorArray = new List<string> () {
			"ff7372",
			"ffe15e",
			"84f15d",
			"3ccef2",
			"53f0e2",
			"b48bfc",
			"ed74e3",
			"fd964d",
			"51a2fd",
			"4ad545",
			"17d5ae",
			"4f75ec",
			"e5b455",
			"ff8caf",
			"ffacdc",
			"eb87fa",
			"c77c5b"
		};

		/// <summary>
		/// The subset that players and bots are drawn from. Every entry also appears in ColorArray,
		/// so each one has an index.
		/// </summary>
		private static List<string> PlayerUsableColorArray = new List<string> () {
			"ff7372",
			"ffe15e",
			"84f15d",
			"3ccef2",
			"53f0e2",
			"b48bfc",
			"fd964d",
			"4f75ec",
			"ff8caf",
			"c77c5b"
		};

		/// <summary>
		/// True when the participant supplied its own color, false when its color was drawn from
		/// the pool.
		/// </summary>
		private Dictionary<ClientParticipantBase, bool> _isPlayersSetColor = new Dictionary<ClientParticipantBase, bool> ();

		public ClientEndlessGameLogic (ServerPlugin plugin) : base(plugin)
		{
			foreach (string _color in PlayerUsableColorArray)
			{
				AvailableColor.Add (_color);
			}

			// Index 0 is fixed to this string; ColorArray then fills 1 to 17, e.g. "ff7372" gets
			// 1.
			_allColors.Add (0, "f9f1df");

			_allColorsIndex.Add ("f9f1df", 0);

			for (byte i = 0; i < ColorArray.Count; i++)
			{
				_allColors.Add ((byte)(i + 1), ColorArray [i]);

				_allColorsIndex.Add (ColorArray [i], (byte)(i + 1));
			}
		}

		/// <summary>
		/// Seconds. Outside AR the freeze time is added, rounded up, e.g. freezeMilliSeconds 1500
		/// adds 2.
		/// </summary>
		public int GameDurationTime{
			get {
				if (ClientGameController.IsAR)
				{
					return ParametersManager.GameDurationTime;
				}
				return ParametersManager.GameDurationTime + Mathf.CeilToInt (ParametersManager.freezeMilliSeconds / 1000f);
			}
		}

		int _teammateAICount = 0;

		private Dictionary<byte, string> _allColors = new Dictionary<byte, string> ();
		
		private Dictionary<string, byte> _allColorsIndex = new Dictionary<string, byte> ();
		
		public override Dictionary<byte, string> GetAllColors ()
		{
			return _allColors;
		}
		
		/// <summary>
		/// Draws a random free color and removes it from the pool. Once the pool is empty it draws
		/// from PlayerUsableColorArray without removing anything, so colors can repeat.
		/// </summary>
		private byte GetAvailableColor ()
		{
			System.Random r = Plugin.Random;
			List<string> list = AvailableColor.ToList ();
			if (list.Count > 0)
			{
				string randomColorChar = list [r.Next (list.Count)];
				AvailableColor.Remove (randomColorChar);
				return _allColorsIndex [randomColorChar];
			}
			else
			{
				string randomColorChar = PlayerUsableColorArray [r.Next (PlayerUsableColorArray.Count)];
				return _allColorsIndex [randomColorChar];
			}
		}
		
		/// <summary>
		/// Reserves an explicitly chosen color by removing it from the pool if present, then
		/// returns it unchanged. A color that is absent from the pool is simply returned.
		/// </summary>
		private byte GetAvailableColor (byte color)
		{
			AvailableColor.Remove (GetAllColors () [color]);

			return color;
		}
		
		/// <summary>
		/// Counts registered participants holding the color, including the one leaving, so callers
		/// must invoke it before removing that participant from PlayerIdParticipantDict. Only a
		/// count of exactly 1 returns the color to the pool, e.g. a bot that shares a present
		/// user's color keeps the color out.
		/// </summary>
		private void RecycleAvailableColor (byte color)
		{
			int deplicatedColorCount = 0;
			
			foreach (ClientParticipantBase _ball in Plugin.ClientGameController.PlayerIdParticipantDict.Values)
			{
				if (_ball.Color == color)
				{
					deplicatedColorCount++;
				}
			}
			
			if (deplicatedColorCount == 1)
			{
				AvailableColor.Add (GetAllColors () [color]);
			}
		}

		public override void InitUserPlayer (User user, string playerName, byte color, string skinId,string tileSkinId, Dictionary<string, double> skillFunctionIdBuff, List<string> skillIds)
		{
			ClientUserParticipant clientUserParticipant = user.ClientUserParticipant;
			clientUserParticipant.OnBeDamaged += OnParticipantBeDamaged;
			
			// The id is registered right away so the next GetPlayerId call skips it.
			byte playerId = GetPlayerId ();
			
			Plugin.ClientGameController.PlayerIdParticipantDict.Add (playerId, clientUserParticipant);
			Plugin.ClientGameController.UserPlayerIdParticipantDict.Add (playerId, clientUserParticipant);
			
			// 如果是默认，则分配色
			byte colorTemp;
			if (color == ClientTileController.DefaultColor)
			{
				colorTemp = GetAvailableColor ();
				
				// A drawn color goes back to the pool when this user leaves; a color the user
				// chose, in the other branch, never does.
				_isPlayersSetColor.Add (clientUserParticipant, false);
			}
			else
			{
				colorTemp = GetAvailableColor (color);
				
				_isPlayersSetColor.Add (clientUserParticipant, true);
			}
				
				
			// Deduplicate first, because the name dictionaries use Add, which throws on an
			// existing key.
			playerName = CheckAndGetName (playerName);
			
			Plugin.ClientGameController.PlayerNameParticipantDict.Add (playerName, clientUserParticipant);
			Plugin.ClientGameController.UserPlayerNameParticipantDict.Add (playerName, clientUserParticipant);
			
			
			user.ClientUserParticipant.InitParticipant (
				playerId,
				colorTemp,
				playerName,
				skinId,
				tileSkinId,
				skillFunctionIdBuff,
				skillIds
			);
			
			// Once more than one user is present, each join retires the bot with the lowest
			// PickUpValue. The first user's join retires none, and neither does any join after
			// game over.
			if (Plugin.ClientGameController.UserPlayerIdParticipantDict.Count > 1 && !Plugin.ClientGameController.IsGameOver)
			{
				ClientAIParticipant worstAI = null;
				
				
				foreach (KeyValuePair<byte,ClientAIParticipant> aiPlayerIdDictKeyValue in this.ClientGameController.AIPlayerIdParticipantDict)
				{
					ClientAIParticipant _ai = aiPlayerIdDictKeyValue.Value;
					
					if (worstAI == null || _ai.PickUpValue < worstAI.PickUpValue)
					{
						worstAI = _ai;
					}
				}
				
				if (worstAI != null)
				{
					RemoveAI (worstAI.ClientAIController);
				}
			}
		}
		
		
		public override void DestoryUserPlayer (User user)
		{
			// user player as ball is still alive, the player exit.
			if (user.ClientUserParticipant != null)
			{
				ClientUserParticipant clientUserParticipant = user.ClientUserParticipant;
				
				clientUserParticipant.OnBeDamaged -= OnParticipantBeDamaged;

				// Recycling comes before the dictionary removals below, because
				// RecycleAvailableColor counts the leaving user as the last holder.
				if (clientUserParticipant.Color != ClientTileController.DefaultColor)
				{
					if (!_isPlayersSetColor [clientUserParticipant])
					{
						RecycleAvailableColor (clientUserParticipant.Color);
					}
					else
					{
						// do nothing,  the setting color won't recycle
					}

					_isPlayersSetColor.Remove (clientUserParticipant);
				}

				if (clientUserParticipant.PlayerName != null)
				{
					Plugin.ClientGameController.PlayerNameParticipantDict.Remove (clientUserParticipant.PlayerName);
					Plugin.ClientGameController.UserPlayerNameParticipantDict.Remove (clientUserParticipant.PlayerName);
				}
				if (clientUserParticipant.PlayerId != 0)
				{
					Plugin.ClientGameController.PlayerIdParticipantDict.Remove (clientUserParticipant.PlayerId);
					Plugin.ClientGameController.UserPlayerIdParticipantDict.Remove (clientUserParticipant.PlayerId);
				}

				// Replaces the departed user with a bot while at least one user remains and the
				// game is running.
				if (Plugin.ClientGameController.UserPlayerIdParticipantDict.Count > 0 && !Plugin.ClientGameController.IsGameOver)
				{
					CreateAI ();
				}
			}
		}
		
		public override void GameStart ()
		{
			// Joining stays open until 60 seconds before the end; a round shorter than 60 seconds
			// closes it at once.
			Plugin.PluginHelper.SetRoomProperties ("enablejoin", 1);
			
			// GameDurationTime is in seconds, e.g. 180 puts the end 180000 ms after the start.
			Plugin.ClientGameController.GameEndTime = Plugin.ClientGameController.GameStartTime + GameDurationTime * 1000;

			int time = GameDurationTime - 60;

			if (time < 0)
			{
				Plugin.PluginHelper.SetRoomProperties ("enablejoin", 0);
			}
			else
			{
				Plugin.CreateOneTimeTimer (delegate {
					Plugin.PluginHelper.SetRoomProperties ("enablejoin", 0);
				}, time);
			}

			// The IsGameOver check inside GameOver keeps settlement from running twice.
			Plugin.CreateOneTimeTimer (GameOver, GameDurationTime);

			CreateAIs ();
		}

	
		private void GameOver ()
		{

			if (!this.Plugin.ClientGameController.IsGameOver)
			{
				Dictionary<byte,int> ranksCoinsFixWithPlayerIds;
				Dictionary<byte,int> gainHeartCoinsFixWithPlayerIds;

				// Coins by rank and heart coins are computed and broadcast to all clients before
				// the controller ends the game.
				Plugin.PluginHelper.AddUsersCoinsByRank (out ranksCoinsFixWithPlayerIds, out gainHeartCoinsFixWithPlayerIds);
				
				this.ClientGameController.GameControllerView.RPC (
					"RPCRanksCoinsSettlement", 
					ReceiverGroup.All, 
					true, 
					ranksCoinsFixWithPlayerIds,
					gainHeartCoinsFixWithPlayerIds);
				this.ClientGameController.GameOver ();
			}
		}

		public override void CreateAIs ()
		{
			// The greater the map, the greater the density
			int currentAICount;
			
			Vector2 mapSize = Plugin.ClientGameController.ClientMapController.MapSize;
			
			
			// One bot per 60 tiles, clamped to 2..14, then trimmed so bots plus users stay at most
			// 15. E.g. a 40×30 map gives 20, clamped to 14, and with 3 users trimmed to 12.
			currentAICount = (int)(mapSize.x * mapSize.y) / 60;
			
			if (currentAICount < 2)
			{
				currentAICount = 2;
			}
						
			if (currentAICount > 14)
			{
				currentAICount = 14;
			}

			if (currentAICount + Plugin.ClientGameController.UserPlayerIdParticipantDict.Count > 15)
			{
				currentAICount = 15 - Plugin.ClientGameController.UserPlayerIdParticipantDict.Count;
			}
			

			for (int i = 0; i < currentAICount; i++)
			{
				float cheatPickUp = 1f;
				// Outside the Photon server the first bot gets 3 and the next three get 2. All
				// others, and every bot on the Photon server, get 1.
				if (!Plugin.PluginHelper.IsPhotonServer)
				{
					if (i <= 0)
					{
						cheatPickUp = 3f;
					}
					else if (i <= 3)
					{
						cheatPickUp = 2f;
					}
				}

				CreateAI (cheatPickUp);
			}
		}

		public override void CreateAI (float cheatPickUp = 1.0f)
		{
			int[] viewIds = Plugin.ClientPhotonNetwork.InstantiateSceneObject (
				"AI",
				Vector3.zero,
				new Quaternion (0f, 0f, 0f, 0f),
				0,
				null,
				ClientPhotonNetwork.RoleRoomTypeEnum.BIG_ROOM_HOST); 
			
			// The controller wraps the view with the first view id of the newly instantiated scene
			// object.
			ClientAIController clientAIController = new ClientAIController (Plugin, Plugin.Views [viewIds [0]]);
			
			ClientAIControllers.Add (clientAIController);
			
			
			ClientAIParticipant ai = clientAIController.clientAIParticipant;
			
			ai.cheatPickUp = cheatPickUp;

			ai.OnBeDamaged += OnParticipantBeDamaged;
			
			byte color;
			
			// design color to AI
			if (!Plugin.PluginHelper.IsPhotonServer)
			{
				// Takes the first entry of the user dictionary, so at least one user must be
				// registered when this runs.
				Dictionary<byte,ClientUserParticipant>.Enumerator e = Plugin.ClientGameController.UserPlayerIdParticipantDict.GetEnumerator ();
				
				e.MoveNext ();
				
				ClientUserParticipant cup = e.Current.Value;
				
				// If that user chose its color, up to two regular bots (counter 0 and 1,
				// cheatPickUp about 1) take the same color as teammates; boosted bots never do.
				if (_isPlayersSetColor [cup] && _teammateAICount <= 1 && cheatPickUp < 1.00001f)
				{
					_teammateAICount++;
					
					color = GetAvailableColor (cup.Color);
				}
				else
				{
					color = GetAvailableColor ();
				}
			}
			else
			{
				color = GetAvailableColor ();
			}

			// Bots are always marked as pool-drawn, even a teammate that shares a user's chosen
			// color. Removing such a bot therefore runs RecycleAvailableColor on that color, which
			// returns it only if no one else holds it.
			_isPlayersSetColor.Add (ai, false);
			
			
			byte playerId = GetPlayerId ();
			
			Plugin.ClientGameController.PlayerIdParticipantDict.Add (playerId, ai);
			
			Plugin.ClientGameController.AIPlayerIdParticipantDict.Add (playerId, ai);
			
			
			string playerName = Plugin.RandomNameGenerater.GetRandomName ();
			
			playerName = CheckAndGetName (playerName);			
			
			Plugin.ClientGameController.PlayerNameParticipantDict.Add (playerName, ai);
			
			Plugin.ClientGameController.AIPlayerNameParticipantDict.Add (playerName, ai);

			
			string  skinId = GetRandomFreeSkinId ();
			
			// Boosted bots (cheatPickUp above 1.01) start with an empty buff table and the skill
			// list {"-1"}; others use the shorter overload.
			if (cheatPickUp > 1.01f)
			{
				ai.InitParticipant (playerId, color, playerName, skinId, string.Empty, new Dictionary<string, double> (), new List<string> (){ "-1"});
			}
			else
			{
				ai.InitParticipant (playerId, color, playerName, skinId, string.Empty);
			}

			ai.StartGame ();
			
			Vector3 bornPosition = Plugin.ClientGameController.GetUniqueBornPosition ();
			
			bornPosition.y = ai.StayOnFlatYValue;
			
			
			// Only users already playing get the spawn RPC with position, start time and end time;
			// if no user has started, none is sent.
			List<int> userActorNumbers = new List<int> ();
			
			foreach (KeyValuePair<byte,ClientUserParticipant> aiPlayerIdDictKeyValue in Plugin.ClientGameController.UserPlayerIdParticipantDict)
			{
				ClientUserParticipant clientUserParticipant = aiPlayerIdDictKeyValue.Value;
				
				
				if (clientUserParticipant.IsStartGame)
				{
					userActorNumbers.Add (clientUserParticipant.User.ActorId);
				}
			}
			
			
			if (userActorNumbers.Count > 0)
			{
				ai.BallView.RPC ("RPCPlayerStartPlay", userActorNumbers.ToArray (), bornPosition, ai.PlayerStartGameTime, Plugin.ClientGameController.GameEndTime);
			}
			
			ai.Position = bornPosition;
		}
		
		
		
		/// <summary>
		/// Only hits between different colors move PickUpValue; same-colored participants leave
		/// each other's values alone.
		/// </summary>
		private void OnParticipantBeDamaged (ClientParticipantBase player, ClientParticipantBase killer, ClientTileController killerJumpTile)
		{
			if (player.Color != killer.Color)
			{
				
				// At difficulty 1 with a user as victim, Value/5/cheatPickUp pickups spawn (at
				// least 4) and a fifth of the value is deducted. E.g. PickUpValue 50 gives 10
				// pickups and leaves 40; a negative value instead drops by 1.
				if (Plugin.PluginHelper.AIDifficultyLevel == 1 && player is ClientUserParticipant)
				{
					int pickup = (int)(player.PickUpValue / 5 / player.cheatPickUp);
					
					if (pickup < 4)
					{
						pickup = 4;
					}
					
					Plugin.ClientGameController.ClientPickUpController.GeneratePickUp (player.CurrentStayTileController, pickup);
					if (player.PickUpValue != 0)
					{
						float willToTransferValue = player.PickUpValue / 5f;
						
						if (willToTransferValue < 0) {
							player.PickUpValue--;
						} else {
							player.PickUpValue -= (int)willToTransferValue;
						}
					}	
				}
				else
				{
					// Otherwise half of Value/cheatPickUp is used, raised by the killer's "5" buff
					// and lowered by the victim's "6" buff, each rounded up. E.g. value 40 with
					// cheat 2 gives 10; buffs of 0.5 and 0.2 add 5 and subtract 2 for 13, and the
					// value becomes 27.
					int pickup = (int)(player.PickUpValue / 2 / player.cheatPickUp);
					
					int pickupKiller = 0;
					if (killer.SkillFunctionIdBuff.ContainsKey ("5"))
					{
						pickupKiller = (int)Math.Ceiling (killer.SkillFunctionIdBuff ["5"] * pickup);
					}
					
					int pickupPlayer = 0;
					if (player.SkillFunctionIdBuff.ContainsKey ("6"))
					{
						pickupPlayer = (int)Math.Ceiling (player.SkillFunctionIdBuff ["6"] * pickup);
					}
					
					pickup += pickupKiller - pickupPlayer;
					
					// The deduction is capped at PickUpValue - 1, e.g. a value of 8 against 13
					// deducts 7 and leaves 1.
					if (player.PickUpValue < pickup)
					{
						pickup = player.PickUpValue - 1;
					}
					
					player.PickUpValue -= pickup;
					
					// The floor of 4 applies only to the spawned count, after the deduction, so
					// more can spawn than was taken.
					if (pickup < 4)
					{
						pickup = 4;
					}
					Plugin.ClientGameController.ClientPickUpController.GeneratePickUp (player.CurrentStayTileController, pickup);	
				}
			
			}
		}

		
		private string GetRandomFreeSkinId ()
		{
			string tmpSkinId;
			
			// Next() % 6 gives 0 to 5: 0 is Line, 1 is Star, and 2 to 5 are Default, so each
			// special skin has a 1 in 6 chance.
			int rd5 = Plugin.Random.Next () % 6;
			
			if (rd5 < 2)
			{
				switch (rd5)
				{
				case 0:
					tmpSkinId = SkinConst.Line;
					break;
				case 1:
					tmpSkinId = SkinConst.Star;
					break;
				default:
					tmpSkinId = SkinConst.Default;
					break;
				}
			}
			else
			{
				tmpSkinId = SkinConst.Default;
			}
			
			return tmpSkinId;
		}
		
		
		/// <summary>
		/// Order matters here. The color is recycled while the bot is still in
		/// PlayerIdParticipantDict; then the name and id entries go, and finally the network view
		/// is destroyed.
		/// </summary>
		public override void RemoveAI (ClientAIController clientAIController)
		{
			ClientAIControllers.Remove (clientAIController);
			ClientAIParticipant ai = clientAIController.clientAIParticipant;
			
			
			ai.OnBeDamaged -= OnParticipantBeDamaged;
			
			RecycleAvailableColor (ai.Color);
			
			_isPlayersSetColor.Remove (ai);

			
			Plugin.ClientGameController.PlayerNameParticipantDict.Remove (ai.PlayerName);
			
			Plugin.ClientGameController.AIPlayerNameParticipantDict.Remove (ai.PlayerName);
			
			Plugin.ClientGameController.PlayerIdParticipantDict.Remove (ai.PlayerId);
			
			Plugin.ClientGameController.AIPlayerIdParticipantDict.Remove (ai.PlayerId);
			
			
			Plugin.ClientPhotonNetwork.Destroy (clientAIController.clientAIParticipant.BallView);
		}	
	}
}
