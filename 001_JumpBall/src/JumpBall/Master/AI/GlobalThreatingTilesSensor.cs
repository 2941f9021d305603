/*
 * Keeps a short-lived record of tiles that recent jumps threaten, each tagged with the participant
 * who jumped. Start subscribes to the jump and destroy events of the participants registered at
 * that moment, so later arrivals are not tracked. Each jump adds its landing tile and the tiles
 * around it to the current slot of a ten-slot ring and to the flat threadingTiles list. A timer
 * every 0.2 advances the ring, empties the slot it moves to, and rebuilds the list from the other
 * nine, so an entry lasts about ten ticks. The isTileInThreading queries scan that list linearly.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using Photon;
using LitJson;


namespace JumpBall.Master.AI
	{
	/// <summary>
	/// Pairs a threatened tile with the participant whose jump threatens it.
	/// </summary>
	public class ThreatingTile
		{
			public ClientTileController tile;
			public ClientParticipantBase killer;
		
			public ThreatingTile (ClientTileController _tile, ClientParticipantBase _killer)
			{
				tile = _tile;
				killer = _killer;
			}
		}
	
		
		public class GlobalThreatingTilesSensor : GlobalSensorBase
		{
			private Vector2 mapSize;
			private CircleElement[] circleList;
			/// <summary>
			/// Always equals the union of all ring slots. It is rebuilt from the other slots while
			/// the new current slot is emptied, then kept in step by each jump.
			/// </summary>
			private List<ThreatingTile> threadingTiles;
			
			private const float circleInterval = 0.2f;
			private const int circleElementCount = 10;
			private object circleTimer;
			private int currentCirclePos = 0;
		
			public GlobalThreatingTilesSensor (ServerPlugin plugin) : base(plugin, -1)
			{
			}
			
			protected override void Start ()
			{
				// reg event delegate with clientparticipant's lifetime
				foreach (ClientParticipantBase ball in Plugin.ClientGameController.PlayerIdParticipantDict.Values)
				{
					ball.OnJump += OnParticipantJump;
					ball.OnDestroyWithClientParticipant += OnDestoryParticipant;
				}
			
				mapSize = Plugin.ClientGameController.ClientMapController.MapSize;
			
				threadingTiles = new List<ThreatingTile> ();
			
				circleList = new CircleElement[circleElementCount];
				
				for (int i = 0; i < circleElementCount; i++)
				{
					circleList [i] = new CircleElement ();
				}
				
				
				circleTimer = Plugin.CreateTimer (UpdateRemoveCircle, 0, circleInterval);
				
				Plugin.ClientGameController.OnGameOverEvent += OnDestroy;
			}
		
			protected override void End ()
			{
				Plugin.StopTimer (circleTimer);
			
				Plugin.ClientGameController.OnGameOverEvent -= OnDestroy;
				
				threadingTiles.Clear ();
			}
			
			
			private void OnDestroy ()
			{
			}
		
			/// <summary>
			/// E.g. with currentCirclePos 9, nextPos is 0. Slot 0 holds jumps from ten ticks
			/// earlier; it is left out of the rebuild and cleared, and it becomes the slot new
			/// jumps go into. A jump stored in slot c stays listed until the ring returns to c, ten
			/// ticks later (about 2 at a 0.2 interval).
			/// </summary>
			private void UpdateRemoveCircle ()
			{
				int nextPos = (currentCirclePos + 1) % circleElementCount;
				
				CircleElement tileCircle = circleList [nextPos];
			
				// The list is rebuilt first from the nine other slots; only then is the reused
				// slot cleared.
				threadingTiles.Clear ();
				
				for (int i = 0; i < circleElementCount; i++)
				{
					if (nextPos == i)
					{
						continue;
					}
				
					threadingTiles.AddRange (circleList [i].tiles);
				}
				
				tileCircle.tiles.Clear ();
				
				currentCirclePos = nextPos; 
			}
		
			private void OnParticipantJump (ClientParticipantBase killer, ClientTileController killerJumpTile)
			{
				int killerLevel = killer.Level;
				
				int diameter = 0;
				
				// Levels 0 to 2 give level + 1 (level 2 gives 3). Higher levels give (level + 1) /
				// 2 clamped to 3..5, e.g. level 6 gives 3, level 8 gives 4, and level 12 gives 6,
				// clamped to 5.
				if (killerLevel <= 2)
				{
					diameter = killerLevel + 1;
				}
				else
				{
					diameter = (killerLevel + 1) / 2;
				
					diameter = diameter < 3 ? 3 : diameter;
					diameter = diameter > 5 ? 5 : diameter;
				}
			
				Vector4 radiusVector = new Vector4 (diameter, diameter, diameter, diameter);
			
				List<ClientTileController> addTiles = ClientGameController.ClientMapController.GetRotateTiles (killerJumpTile.Position, radiusVector, ClientMapController.CLIP_SHAPE.TEN_WORD_SHAPE);
			
				// The landing tile is added explicitly alongside the returned tiles.
				addTiles.Add (killerJumpTile);
				
				
				// Entries go into the current slot, so they expire when the ring wraps back to it.
				CircleElement circleElement = circleList [currentCirclePos];
				
			
				for (int i = 0; i < addTiles.Count; i++)
				{
					ThreatingTile tileWithKiller = new ThreatingTile (addTiles [i], killer);
					circleElement.tiles.Add (tileWithKiller);
					threadingTiles.Add (tileWithKiller);
				}
			}
		
			// clientparticipant change team or destory
			private void OnDestoryParticipant (ClientParticipantBase clientParticipant)
			{
				// Unsubscribes both handlers so a destroyed participant's jumps no longer reach
				// the ring.
				clientParticipant.OnJump -= OnParticipantJump;
				clientParticipant.OnDestroyWithClientParticipant -= OnDestoryParticipant;
			}
			
			public List<ThreatingTile> ThreadingTiles{
				get {
					return threadingTiles;
				}
			}
			
			// determin if a tile is in threading region 
			public bool isTileInThreading (ClientTileController clientTileController)
			{
				for (int i = 0; i < threadingTiles.Count; i++)
				{
					ThreatingTile threatingTile = threadingTiles [i];
					if (threatingTile.tile == clientTileController)
					{
						return true;
					}
				}
				return false;
			}
		
			/// <summary>
			/// Skips entries created by ball's own jumps, so a participant's own landings never
			/// count against it.
			/// </summary>
			public bool isTileInThreading (ClientTileController clientTileController, ClientParticipantBase ball)
			{
				for (int i = 0; i < threadingTiles.Count; i++)
				{
					ThreatingTile threatingTile = threadingTiles [i];
					if (threatingTile.tile == clientTileController && threatingTile.killer != ball)
					{
						return true;
					}
				}
				return false;
			}
		
			/// <summary>
			/// Returns true at the first tile that passes the check, and false for an empty
			/// sequence.
			/// </summary>
			public bool isAnyTileInThreading (IEnumerable<ClientTileController> clientTileControllers, ClientParticipantBase ball)
			{
				foreach (ClientTileController _clientTileController in clientTileControllers)
				{
					if (isTileInThreading (_clientTileController, ball))
					{
						return true;
					}
				}
			
				return false;
			}
			
			public bool isAnyTileInThreading (IEnumerable<ClientTileController> clientTileControllers)
			{
				foreach (ClientTileController _clientTileController in clientTileControllers)
				{
					if (isTileInThreading (_clientTileController))
					{
						return true;
					}
				}
			
				return false;
			}
			
			
			
			/// <summary>
			/// One ring slot: the entries recorded during one timer tick.
			/// </summary>
			private class CircleElement
			{
				public List<ThreatingTile> tiles = new List<ThreatingTile> ();
			}
		}
	}
