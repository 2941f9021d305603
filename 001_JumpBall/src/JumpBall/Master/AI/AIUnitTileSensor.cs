/*
 * Answers tile questions for one bot when asked. The interval is -1, so the sensor never updates
 * on its own. It can find the nearest tile of another color, count tile colors around the bot,
 * pick the best landing tile for turning tiles, and find the nearest ball to a tile. Each query
 * has the map controller refill the shared nearByTiles buffer and then scans it, so a result
 * reflects the map only at the moment of the call. Distances from the bot are measured on the x/z
 * plane, ignoring height.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using UnityEngine;
using Photon;
using LitJson;


namespace JumpBall.Master.AI
	{
	public class AIUnitTileSensor : AIUnitSensorBase
		{
			/// <summary>
			/// Scratch set reused by every query; its contents only hold until the next query fills
			/// it again.
			/// </summary>
			private HashSet<ClientTileController> nearByTiles = new HashSet<ClientTileController> ();
		
			public AIUnitTileSensor (ServerPlugin plugin, ClientAIController clientAIController) : base (plugin, -1, clientAIController)
			{
			
			}
		
			/// <summary>
			/// Any tile whose color differs from the bot's counts. Returns false with null when
			/// none is in range. E.g. with the bot at (0,0) and candidates at (3,4) and (1,1), it
			/// picks (1,1) at about 1.41.
			/// </summary>
			public bool GetShortestStraightLineDistanceDiffColorTile (int radius, out ClientTileController closestTile)
			{
				closestTile = null;
			
				Vector3 position = ClientAIParticipant.Position;
			
				float shortestDistance = float.MaxValue;
			
				Vector2 start = new Vector2 (position.x, position.z);
			
				Plugin.ClientGameController.ClientMapController.GetNearByTiles (nearByTiles, ClientAIParticipant.Position, radius);
			
				foreach (ClientTileController _tile in nearByTiles)
				{
					if (ClientAIParticipant.Color != _tile.Color)
					{
					
						Vector2 _tilePosition = new Vector2 (_tile.Position.x, _tile.Position.z);
					
						float _tileDistance = Vector2.Distance (_tilePosition, start);
					
						if (_tileDistance < shortestDistance)
						{
							closestTile = _tile;
							shortestDistance = _tileDistance;
						}
					}
				}
			
				if (closestTile != null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		
			/// <summary>
			/// Each tile in range goes into exactly one bucket: default color first, then the bot's
			/// own color, otherwise another color.
			/// </summary>
			public void GetNearByTilesColorCount (out int defaultCount, out int selfCount, out int otherCount, int radius)
			{
				defaultCount = 0;
				selfCount = 0;
				otherCount = 0;
			
				Plugin.ClientGameController.ClientMapController.GetNearByTiles (nearByTiles, ClientAIParticipant.Position, radius);
			
				foreach (ClientTileController _tile in nearByTiles)
				{
					if (_tile.Color == ClientTileController.DefaultColor)
					{
						defaultCount++;
					}
					else if (_tile.Color == ClientAIParticipant.Color)
					{
						selfCount++;
					}
					else
					{
						otherCount++;
					}
				}
			}
		
			/// <summary>
			/// Picks the tile within radius to jump on for farming: a landing flips it and its four
			/// arms of length d, so the tile whose cross (d = 1..radius) turns the most tiles not of
			/// the bot's color wins, then the shortest arm that reaches that count, then the nearest
			/// tile. Returns false when no cross would turn any tile.
			/// </summary>
			public bool GetFarmJumpTile (int radius, out Vector2 target, out int needAttackDistance)
			{
				target = Vector2.zero;
				needAttackDistance = 0;
				int bestCount = 0;
				float bestDistance = float.MaxValue;
				Vector2 start = new Vector2 (ClientAIParticipant.Position.x, ClientAIParticipant.Position.z);

				Plugin.ClientGameController.ClientMapController.GetNearByTiles (nearByTiles, ClientAIParticipant.Position, radius);

				foreach (ClientTileController _tile in nearByTiles)
				{
					Vector2 _tilePosition = new Vector2 (_tile.Position.x, _tile.Position.z);
					float _tileDistance = Vector2.Distance (_tilePosition, start);
					// The landing tile itself counts when it is not the bot's color.
					int count = _tile.Color != ClientAIParticipant.Color ? 1 : 0;
					// Four walkers start on the landing tile and step right, up, left and down by
					// one tile per d. Once a walker steps off the map it stays null.
					ClientTileController[] arms = { _tile, _tile, _tile, _tile };
					for (int d = 1; d <= radius; d++)
					{
						arms [0] = arms [0] == null ? null : arms [0].RightTile;
						arms [1] = arms [1] == null ? null : arms [1].UpTile;
						arms [2] = arms [2] == null ? null : arms [2].LeftTile;
						arms [3] = arms [3] == null ? null : arms [3].DownTile;
						foreach (ClientTileController arm in arms)
						{
							if (arm != null && arm.Color != ClientAIParticipant.Color)
							{
								count++;
							}
						}
						// Counts accumulate, so a larger d never lowers count. A tile replaces the
						// best only with more tiles, or with an equal positive count reached at a
						// shorter d, or at the same d but closer. E.g. tile A reaching 5 at d = 2
						// loses to tile B reaching 5 at d = 1.
						if (count > bestCount || (count == bestCount && count > 0 && (d < needAttackDistance || (d == needAttackDistance && _tileDistance < bestDistance))))
						{
							bestCount = count;
							bestDistance = _tileDistance;
							needAttackDistance = d;
							target = _tilePosition;
						}
					}
				}

				// When false, target and needAttackDistance keep their zero values.
				return bestCount > 0;
			}

			// get the closest player to tile, search and expend (0,1,2,...radius), find one or none return.
			public void GetClosestPlayerFromTile (ClientTileController tile, int radius, out ClientParticipantBase closestPlayer, out float distance )
			{
				closestPlayer = null;
				distance = 0f;
				// Searches rings 0 to radius - 1 around the tile and stops after the first ring
				// holding any ball, so a nearer ring always wins over a farther one. With no ball
				// found, closestPlayer stays null and distance stays 0.
				for (int i = 0; i < radius; i++)
				{
					ClientGameController.ClientMapController.GetSpecificCircleTiles (nearByTiles, tile, i);
				
					foreach (ClientTileController _tile in nearByTiles)
					{
					
						for (int j = 0; j < _tile.ballList.Count; j++)
						{
							ClientParticipantBase ball = _tile.ballList [j];
						
							float _distance = Vector3.Distance (ball.Position, tile.Position);
						
							// The null check lets the first ball seen set distance, since distance
							// starts at 0.
							if (_distance < distance || closestPlayer == null)
							{
								distance = _distance;
								closestPlayer = ball;
							}
						}
					
					}
				
					if (closestPlayer != null)
					{
						return;
					}
				}
			}

		}
	}
