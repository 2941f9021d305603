/*
 * Coordinates one server-side game room. The constructor reads the room's "Mode" property to pick
 * a map and game mode. Lookup tables of participants let RPC handlers find balls by id, name or
 * view id. When a ball falls, AnalyseFall broadcasts the flip and rotates the cross-shaped set of
 * tiles around it, later for tiles further away, and each rotated tile damages or kills the other
 * balls on it. PlayerStartPlay brings a joining user up to date and announces them, and GameOver
 * raises its event once, then removes every user after 3 s.
 */
using System;
using System.Collections.Generic;
using JumpBall.Master.AI;
using JumpBall.MasterClientShare;
using UnityEngine;

namespace JumpBall.Master
{
	public class ClientGameController : PluginReferenceBase
	{
		public delegate void OnGameOver ();

		public static float TILE_ROTATE_TIME = 0.25f;

		/// <summary>
		/// Set to null after the first raise in GameOver, so handlers run at most once per game.
		/// </summary>
		public event OnGameOver OnGameOverEvent;

		public ClientPhotonView GameControllerView;
		public ClientMapController ClientMapController;
		public ClientPickUpController ClientPickUpController;
		public ClientGameLogicBase GameLogic;
		public GameMode GameMode;
		bool _isAR;

		public bool IsAR {
			get {
				return _isAR;
			}
		}

		public Dictionary<byte, HashSet<ClientTileController>> ColorsTiles = new Dictionary<byte, HashSet<ClientTileController>> ();
		/// <summary>
		/// Participants indexed by player id, name and view id, each with all, AI-only and
		/// user-only tables; this class reads the player-id tables.
		/// </summary>
		public Dictionary<byte, ClientParticipantBase> PlayerIdParticipantDict = new Dictionary<byte, ClientParticipantBase> ();
		public Dictionary<byte, ClientAIParticipant> AIPlayerIdParticipantDict = new Dictionary<byte, ClientAIParticipant> ();
		public Dictionary<byte, ClientUserParticipant> UserPlayerIdParticipantDict = new Dictionary<byte, ClientUserParticipant> ();
		public Dictionary<string, ClientParticipantBase> PlayerNameParticipantDict = new Dictionary<string, ClientParticipantBase> ();
		public Dictionary<string, ClientAIParticipant> AIPlayerNameParticipantDict = new Dictionary<string, ClientAIParticipant> ();
		public Dictionary<string, ClientUserParticipant> UserPlayerNameParticipantDict = new Dictionary<string, ClientUserParticipant> ();
		public Dictionary<int, ClientParticipantBase> PhotonViewIDParticipantDict = new Dictionary<int, ClientParticipantBase> ();

		/// <summary>
		/// Current crown holder; joiners are sent RPCWinCrown for it, and its crown is ended at
		/// game over.
		/// </summary>
		public ClientParticipantBase MostPickUpPlayer;

		/// <summary>
		/// Tiles used as spawn points in the last 5 s; every entry added by GetUniqueBornPosition
		/// has a timer that removes it.
		/// </summary>
		private LinkedList<ClientTileController> _latestBornTiles = new LinkedList<ClientTileController> ();
		/// <summary>
		/// Extra delay added to a direction's running total for each tile on that line whose color
		/// differs from the killer's.
		/// </summary>
		private float areaAttackDelay;

		/// <summary>
		/// The view id is 101. The AR branch builds no map here, and RequestMapInfo creates it
		/// later when a client reports a non-zero size. Every branch calls SetGameMode, which fixes
		/// the mode for the room's life.
		/// </summary>
		public ClientGameController (ServerPlugin plugin):base (plugin)
		{
			GameControllerView = new ClientPhotonView (plugin, 101, false);

			ClientPickUpController = new ClientPickUpController (plugin);
			Dictionary<string, object> roomProperties = Plugin.PluginHelper.AllCustomRoomProperties ();
			if ((string)(roomProperties ["Mode"]) == "guide") {									
				ClientMapController = new ClientMapController (Plugin, new Vector2 (13, 5));
				SetGameMode (GameMode.Guide);
			} else if ((string)(roomProperties ["Mode"]) == "AR") {	
				_isAR = true;
				SetGameMode (GameMode.Endless);
			}else {
				ClientMapController = new ClientMapController (Plugin, new Vector2 (ParametersManager.EndlessMapSizeX, ParametersManager.EndlessMapSizeY));
				SetGameMode (GameMode.Endless);
			}

		}

		public void AnalyseFall (Vector3 fallPosition, Vector4 attackDistances, ClientParticipantBase participant)
		{			
			// The four attack distances travel as two Vector2 values, (x, y) and (z, w), together
			// with the fall position.
			GameControllerView.RPC ("FlipTiles", ReceiverGroup.All, false, participant.PlayerId, new Vector2 (attackDistances.x, attackDistances.y), new Vector2 (attackDistances.z, attackDistances.w), fallPosition);			
			RotateTiles (fallPosition, attackDistances, participant.PlayerId);
		}

		/// <summary>
		/// Nothing rotates if no tile is at the centre position or the killer's id is unknown. The
		/// centre tile rotates at once, and every other tile rotates after a delay that grows with
		/// its distance d from the centre. Below 6 the delay is 0.00139·d³, so d = 3 gives about
		/// 0.038 s. From 6 upward it is 0.00556·d² + 0.03333·d, so d = 6 gives about 0.40 s.
		/// </summary>
		private void RotateTiles (Vector3 centerTilePosition, Vector4 attackDistances, byte killerId)
		{
			ClientParticipantBase killer;

			var upDirectionVector = new Vector2 (1, 0);
			var downDirectionVector = new Vector2 (-1, 0);
			var leftDirectionVector = new Vector2 (0, 1);
			var rightDirectionVector = new Vector2 (0, -1);
			List<Vector2> rotateDirectionVectors = new List<Vector2> ();
			List<float> rotateDirectionDelay = new List<float> ();
			for (int i = 0; i < 4; i++) {
				switch (i) {
				case 0:
					{
						rotateDirectionVectors.Add (upDirectionVector);
						break;
					}
				case 1:
					{
						rotateDirectionVectors.Add (downDirectionVector);
						break;
					}
				case 2:
					{
						rotateDirectionVectors.Add (leftDirectionVector);
						break;
					}
				case 3:
					{
						rotateDirectionVectors.Add (rightDirectionVector);
						break;
					}
				default:
					break;
				}
				rotateDirectionDelay.Add (0);
			}
			ClientTileController centerTileController = ClientMapController.GetTileWithCoordinate (centerTilePosition);
			if (centerTileController == null) {
				return;
			}
			var rotateTiles = ClientMapController.GetRotateTiles (centerTilePosition, attackDistances, ClientMapController.CLIP_SHAPE.TEN_WORD_SHAPE);
			// The centre is added to the list so the same loop handles it, and the flag makes it
			// rotate immediately only once.
			rotateTiles.Add (centerTileController);
			PlayerIdParticipantDict.TryGetValue (killerId, out killer);
			if (killer == null) {				
				return;
			}			
			bool isCenterTileRotate = false;
			for (int iRotate = 0; iRotate < rotateTiles.Count; iRotate++) {
				var currentRotateTile = rotateTiles [iRotate];
				float extraDelay = 0f;
				if (!isCenterTileRotate && currentRotateTile == centerTileController) {
					RotateSingleTile (currentRotateTile, killer, centerTileController);
					isCenterTileRotate = true;
				} else {
					var directionVector = currentRotateTile.Position - centerTileController.Position;
					var distance = (directionVector).magnitude / 1f;
					if (distance < 6) {
						extraDelay = 0.00139f * distance * distance * distance;
					} else {
						extraDelay = 0.00556f * distance * distance + 0.03333f * distance;
					}

					int directionIndex = 0;
					for (int iDerectionVector = 0; iDerectionVector < rotateDirectionVectors.Count; iDerectionVector++) {
						var directionVector2D = rotateDirectionVectors [iDerectionVector];						
						// The tile's offset is projected onto x/z and compared, within 0.1, with
						// each axis direction. A matching tile of another color raises that
						// direction's running total, so tiles later in the list on the same line
						// wait longer. A tile that matches no axis uses index 0.
						if (ThreeDToTwoD (directionVector.normalized).AlmostEquals (directionVector2D, 0.1f)) {
							directionIndex = iDerectionVector;	
							if (currentRotateTile.Color != killer.Color) {							
								if (rotateDirectionDelay.Count > directionIndex) {
									rotateDirectionDelay [directionIndex] += areaAttackDelay;
								}else {
									rotateDirectionDelay.Add(areaAttackDelay);
								}
							}
						}
					}	

					if (rotateDirectionDelay.Count > directionIndex) {
						extraDelay += rotateDirectionDelay [directionIndex];
					}
						
					// currentRotateTile is declared inside the loop, so each timer callback
					// rotates its own tile.
					Plugin.CreateOneTimeTimer (() => {
						RotateSingleTile (currentRotateTile, killer, centerTileController);
					}, extraDelay);
				}

			}

		}

		Vector2 ThreeDToTwoD (Vector3 u3)
		{
			return new Vector2 (u3.x, u3.z);
		}

		/// <summary>
		/// Recolors the tile to the killer's color, then checks every other ball on it, but only in
		/// Endless mode and only for balls that can be attacked. Balls of the killer's color and
		/// balls with a higher level are damaged, and the rest are killed. At AI difficulty 1 or
		/// below, user balls that would be killed are only damaged.
		/// </summary>
		void RotateSingleTile (ClientTileController needRotatedTile, ClientParticipantBase killer, ClientTileController falledTile)
		{
			int killerLevel = killer.Level;
			needRotatedTile.OnRotate (killer, falledTile, killer.Color);	
			for (int iParticpant = 0; iParticpant < needRotatedTile.ballList.Count; iParticpant++) {
				var otherParticipant = needRotatedTile.ballList [iParticpant];
				if (otherParticipant == killer) {
					continue;
				}
				if (otherParticipant != null && otherParticipant.CheckIfCanBeAttacked () && GameMode == GameMode.Endless) {
					if(Plugin.PluginHelper.AIDifficultyLevel>1){
						if (killer.Color == otherParticipant.Color) {
							otherParticipant.BeDamaged (killer, falledTile);									
						} else if (killerLevel >= otherParticipant.Level) {
							otherParticipant.BeKilled (killer, falledTile);
						} else {
							otherParticipant.BeDamaged (killer, falledTile);
						}
					}else{						
						if (killer.Color == otherParticipant.Color) {
							otherParticipant.BeDamaged (killer, falledTile);				
						} else if (killerLevel >= otherParticipant.Level) {
							if (otherParticipant is ClientUserParticipant) {
								otherParticipant.BeDamaged (killer, falledTile);
							} else {
								otherParticipant.BeKilled (killer, falledTile);
							}
						} else {
							otherParticipant.BeDamaged (killer, falledTile);
						}
					}
				}
			}
		}

		/// <summary>
		/// An X-level attack gives 1 in every direction, and Endless mode gives 1 + level in every
		/// direction. Otherwise each direction grows by one every four levels, staggered so that
		/// levels 1, 2, 3 and 4 first raise x, w, y and z in turn. For example, level 2 gives (2,
		/// 1, 1, 2).
		/// </summary>
		public Vector4 GetAttackDistancesWithLevel (int level, bool isXLevelAttack)
		{
			if (isXLevelAttack)
				return Vector4.one;
			if (GameMode == GameMode.Endless) {			
				return new Vector4 (1 + level, 1 + level, 1 + level, 1 + level);	
			}

			return new Vector4 (1 + (level + 3) / 4, 1 + (level + 1) / 4, 1 + (level + 0) / 4, 1 + (level + 2) / 4);
		}

		bool _isSetGameMode;

		/// <summary>
		/// Only the first call has an effect; the constructor already makes it, so later calls are
		/// ignored.
		/// </summary>
		public void SetGameMode (GameMode gameMode)
		{
			if (_isSetGameMode)
				return;
			_isSetGameMode = true;
			GameMode = gameMode;
			if (gameMode == GameMode.Endless) {
				GameLogic = new ClientEndlessGameLogic (Plugin);
			} else {
				GameLogic = new ClientGuideGameLogic (Plugin);
			}
		}

		/// <summary>
		/// Throws if the id is not in UserPlayerIdParticipantDict. The first user to start triggers
		/// GameStart. The joining user then receives every other ball's properties, and full state
		/// for balls already playing, followed by the tile info. Last, the user's own start is sent
		/// to every started user plus themself, with the crown holder if there is one.
		/// </summary>
		public void PlayerStartPlay (byte playerId)
		{			
			var user = UserPlayerIdParticipantDict [playerId].User;
			if (!GameStarted) {
				GameStart ();		
				GameStarted = true;
			}

			foreach (var participant in PlayerIdParticipantDict.Values) {
				if (participant.PlayerId == playerId) {
					continue;
				}	
				if (participant.IsPlayerPropertySet) {
					participant.BallView.RPC ("RPCSetPlayerProperty", user,
						participant.PlayerId,
						participant.Color,
						participant.PlayerName,
						participant.SkinId,
						participant.TileSkinId,
						participant.SkillFunctionIdBuff,
						participant.Skills.ToArray());
				} 

				if (participant.IsStartGame) {
					participant.BallView.RPC ("RPCUpdatePickUpValue", user, participant.PickUpValue);

					// Minus one tells the client the ball is not immortal; otherwise it is the
					// server time left until immortality ends.
					int remainingImmortalTime=-1;
					if(participant.IsImmortal){
						remainingImmortalTime=participant.NextUnImmortalTime-ClientPhotonNetwork.ServerTimestamp;
					}

					participant.BallView.RPC ("RPCInitGameData", user,participant.KilledCount, participant.DiedCount, participant.TotalKeepCrownTime,
						remainingImmortalTime,participant.BallStateMachine.ActiveState == participant.BallStateMachine.DeadState);

					participant.BallView.RPC ("RPCPlayerStartPlay", user, participant.Position, participant.PlayerStartGameTime, GameEndTime);	
				}
			}					

			List<byte> tileColorList;
			List<byte> tileSkinIdList;
			List<int> tileLifeList;	
			List<byte> tileTypeList;
			ClientMapController.GetTilesInfo (out tileColorList, out tileSkinIdList, out tileLifeList, out tileTypeList);
			GameControllerView.RPC ("RPCUpdateTilesInfo", user, tileColorList.ToArray (), tileSkinIdList.ToArray (), tileLifeList.ToArray (),tileTypeList.ToArray());

			user.ClientUserParticipant.StartGame ();

			Vector3 born;
			// Guide games spawn at a fixed point; other modes avoid recently used spawn tiles.
			if (GameMode == GameMode.Guide) {
				born = new Vector3 (-5, 0, 0);
			} else {
				born = GetUniqueBornPosition ();
			}

			List<int> actorIdList=new List<int>();			

			foreach (var pair in Plugin.ClientGameController.UserPlayerIdParticipantDict) {
				var inGameClientUserParticipant = pair.Value;
				if (inGameClientUserParticipant.IsStartGame||inGameClientUserParticipant.PlayerId==user.ClientUserParticipant.PlayerId) {
					actorIdList.Add (inGameClientUserParticipant.User.ActorId);
				}
			}
			if (actorIdList.Count > 0) {
				user.ClientUserParticipant.BallView.RPC ("RPCPlayerStartPlay", actorIdList.ToArray (), born, user.ClientUserParticipant.PlayerStartGameTime, GameEndTime);
			}

			if (MostPickUpPlayer != null) {				
				MostPickUpPlayer.BallView.RPC ("RPCWinCrown", user);
			}
		}

		void DequeueLatestBornTiles ()
		{
			_latestBornTiles.RemoveFirst ();
		}

		/// <summary>
		/// Makes up to 15 random picks and skips tiles used in the last 5 s. The chosen tile is
		/// recorded, and its centre is returned. If all 15 picks hit recent tiles, the last random
		/// position is returned as it is, without being recorded.
		/// </summary>
		public Vector3 GetUniqueBornPosition ()
		{
			Vector3 bornPosition = Vector3.zero;
			for (int iBornPosition = 0; iBornPosition < 15; iBornPosition++) {
				bornPosition = Plugin.ClientGameController.ClientMapController.RandomBornPosition ();
				var tile = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate (bornPosition);
				if (_latestBornTiles.Contains (tile) && iBornPosition != 15) {
					continue;
				}
				_latestBornTiles.AddLast (tile);
				// All removals share the same 5 s delay, so removing the first entry always drops
				// the oldest one.
				Plugin.CreateOneTimeTimer (DequeueLatestBornTiles, 5f);
				bornPosition = tile.Position;
				break;
			}
			return bornPosition;
		}

		public int GameStartTime;
		public int GameEndTime;
		public bool GameStarted;

		void GameStart ()
		{						
			GameStartTime = ClientPhotonNetwork.ServerTimestamp;
			GameLogic.GameStart ();			
			Plugin.GlobalSensorManager.StartSense ();
			GameStarted = true;
		}

		public bool IsGameOver;

		/// <summary>
		/// The crown ends and clients are told before the sensors stop and the event fires. The
		/// user removals run only after a 3 s timer.
		/// </summary>
		public void GameOver ()
		{		
			IsGameOver = true;

			if (MostPickUpPlayer != null) {
				MostPickUpPlayer.EndOwnCrown ();
			}

			GameControllerView.RPC ("RPCGameOver", ReceiverGroup.All, true);
			Plugin.GlobalSensorManager.StopSense ();
			if (OnGameOverEvent != null) {
				OnGameOverEvent ();
				OnGameOverEvent = null;
			}
			Plugin.CreateOneTimeTimer (() => {

				var actorIdUserDictEnumerator = Plugin.ServerUserManager.ActorIdUsersDict.GetEnumerator ();
				while (actorIdUserDictEnumerator.MoveNext()) {
					var pair = actorIdUserDictEnumerator.Current;
					Plugin.PluginHelper.RemoveUser (pair.Key);
				}
			}, 3f);	


		}

		/// <summary>
		/// A map is created only if none exists and the requested size is non-zero; the map size is
		/// then sent to the requesting actor alone.
		/// </summary>
		public void RequestMapInfo (int actorId, int mapSizeX, int mapSizeY)
		{
			if (mapSizeX != 0 && ClientMapController == null) {
				ClientMapController = new ClientMapController (Plugin, new Vector2 (mapSizeX, mapSizeY));
			}
			GameControllerView.RPC ("RPCSetMapSize", Plugin.ServerUserManager.ActorIdUsersDict [actorId], ClientMapController.MapSize);
		}
	}


}
