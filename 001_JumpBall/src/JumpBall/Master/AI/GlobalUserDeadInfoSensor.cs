/*
 * Holds a game-wide bot difficulty, re-evaluated every 2000 ms through UpdateSense, and maps it to
 * a desirability rate. It starts at EASY. The only change it ever makes is to INSAME once fewer
 * than 15000 ms remain before GameEndTime, and that setting then stays for the rest of the game.
 */
using System.Collections.Concurrent;
using UnityEngine;
using Photon;
using LitJson;


namespace JumpBall.Master.AI
	{
		public class GlobalUserDeadInfoSensor : GlobalSensorBase
		{
			public enum AIDifficult
			{
				NEWBIE,
				EASY,
				NORMAL,
				HARD,
				INSAME
			}
		
			private AIDifficult _difficult = AIDifficult.EASY;
			
			private const int updateDuration = 2000;
			
			public GlobalUserDeadInfoSensor (ServerPlugin plugin) : base (plugin, updateDuration)
			{
			}
		
			public AIDifficult difficult{
				get {
					return _difficult;
				}
			}
		
			/// <summary>
			/// NEWBIE gives 0, EASY 0.5, NORMAL 0.65 and HARD 0.8; INSAME and any other value give
			/// 1.
			/// </summary>
			public float difficultToDesirablilityRate{
				get {
					switch (_difficult)
					{
					
					case AIDifficult.NEWBIE:
						return 0;
						
					case	AIDifficult.EASY:
						return 1.0f / 2;
						
					case AIDifficult.NORMAL:
						return 13.0f / 20;
				
					case AIDifficult.HARD:
						return 4.0f / 5;
						
					default:
					case AIDifficult.INSAME:
						return 1f;
					}
				}
			}
		
			protected override void Start ()
			{
				Plugin.ClientGameController.OnGameOverEvent += OnDestroy;
			}
			
			protected override void	End ()
			{
				Plugin.ClientGameController.OnGameOverEvent -= OnDestroy;
			}
			
			
			private void OnDestroy ()
			{
			}
		
			public override void UpdateSense ()
			{
				SetAIDifficult ();
			}
		
			private void SetAIDifficult ()
			{
			
				// GameEndTime is in milliseconds (start plus duration × 1000), so with 14000 ms
				// left the test passes.
				if (Plugin.ClientGameController.GameEndTime - ClientPhotonNetwork.ServerTimestamp < 15000)
				{
					_difficult = AIDifficult.INSAME;
				}
			
			}
		}
	}
