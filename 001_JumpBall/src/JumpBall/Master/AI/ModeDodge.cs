/*
 * An AI mode that moves the controlled ball off tiles that the shared threat sensor flags for it.
 * GetDesirablility returns 0.7 while the ball's own position is threatened and 0 otherwise. Below
 * difficulty level 4 that 0.7 is scaled by a difficulty rate. Think plans at most once per 500 ms:
 * it picks a dodge destination and sets isDodge. Later calls wait out a difficulty-dependent
 * freeze time, then steer to that destination until the ball reaches it. Start resets the
 * first-think flag and dodge state, so the first Think after activation skips the interval check.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JumpBall.Master.AI;

namespace JumpBall.Master.AI
{
	public class ModeDodge:ModeBase
	{

		/// <summary>
		/// Server time in ms of the last planning pass; Think compares it with thinkIntervalMs to
		/// throttle planning.
		/// </summary>
		private int lastThinkMoveTarget = ClientPhotonNetwork.ServerTimestamp;
		private int thinkIntervalMs = 500;

		private List<Vector2> avoidPoses = new List<Vector2> ();
		/// <summary>
		/// Planned dodge destination in map x/z; it is written when planning but pushed into
		/// MoveTarget only after the freeze time has passed.
		/// </summary>
		private Vector2 moveTowards = new Vector2();
		private int defaultRadius;
		private bool isFirstThink;
		private bool isDodge;
		private int dodgeBeginTime;
		private List<ClientTileController> aroundTiles = new List<ClientTileController>();
		public ModeDodge (ClientAIController clientAIController):base(clientAIController)
		{

			calcDesirablilityIntervalMs = 300;
		}


		public override float GetDesirablility ()
		{
			
			float re = 1f;

			// Below level 4 the 0.7 result is multiplied by the sensor's rate; for example, a rate
			// of 0.5 gives 0.35.
			if(Plugin.PluginHelper.AIDifficultyLevel<4){

				re = Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate;
			}
			if(IsPositionInThreating(this.clientAIController.clientAIParticipant.Position)){


				return 0.7f*re;
			}
			
				return 0f;
			
		}

		#region implemented abstract members of ModeBase



		public override void Start ()
		{
			
			isFirstThink = true;
			isDodge = false;
			lastThinkMoveTarget = ClientPhotonNetwork.ServerTimestamp;
			
			aroundTiles.Clear();
		}


		public override void End ()
		{
			aroundTiles.Clear();

		}
		void Jump(){


			// Skips the jump once the ball's state machine is in its dead state, because this runs
			// later from a one-shot timer.
			if(clientAIController.clientAIParticipant.BallStateMachine.ActiveState != clientAIController.clientAIParticipant.BallStateMachine.DeadState){
				
				clientAIController.JumpAttackDistance(3);
			}
		
			
		}		




		/// <summary>
		/// Milliseconds to hold still after planning a dodge: 2000 at NEWBIE, falling to 0 at
		/// INSAME; any value not listed also gives 0.
		/// </summary>
		int getDifficultDodgeFreezeTime(){

			switch(Plugin.GlobalSensorManager.deadInfoSensor.difficult){

			case GlobalUserDeadInfoSensor.AIDifficult.NEWBIE:
				return 2000;
			case GlobalUserDeadInfoSensor.AIDifficult.EASY:
				return 1000;
			case GlobalUserDeadInfoSensor.AIDifficult.NORMAL:
				return 500;
			case GlobalUserDeadInfoSensor.AIDifficult.HARD:
				return 300;
			case GlobalUserDeadInfoSensor.AIDifficult.INSAME:
				return 0;

			}
			return 0;
		}


		public override void Think ()
		{

			if (!isFirstThink && ClientPhotonNetwork.ServerTimestamp - lastThinkMoveTarget < thinkIntervalMs) {
				return;
			}
			// While a dodge is pending, hold still until the freeze time passes, then steer to
			// moveTowards, and resume planning only once the ball is within 0.01 of it.
			if(isDodge){
				int dodgeElapsed = ClientPhotonNetwork.ServerTimestamp-dodgeBeginTime;
				if(dodgeElapsed<getDifficultDodgeFreezeTime()){
					
					return ;
				}
				clientAIController.MoveTarget =moveTowards;
				Vector2 curentV2 = new Vector2(clientAIController.clientAIParticipant.Position.x,clientAIController.clientAIParticipant.Position.z);
				if(curentV2.AlmostEquals(moveTowards,0.01f)){
					isDodge = false;
				}else{
					return ;
				}
			}
			
			isFirstThink = false;
			lastThinkMoveTarget = ClientPhotonNetwork.ServerTimestamp;
			Vector3 pos = clientAIController.clientAIParticipant.Position;

			ClientTileController currentTile = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate (clientAIController.clientAIParticipant.Position);
			if (currentTile == null) {
				return;
			}

			Vector3 tilePos = currentTile.Position;
			
			
			
			// Threat is tested at the tile's centre here, not at the ball's exact position.
			if(IsPositionInThreating(tilePos)){
				//颜色不是 普通的 和 不同颜色
				if(currentTile.Color != ClientTileController.DefaultColor){
					// On a threatened tile painted in another player's colour, schedule a jump a
					// random 150 to 250 ms later instead of moving, and plan no dodge.
					if(currentTile.Color != clientAIController.clientAIParticipant.Color){			
						
						float jumpSeconds  =Plugin.Random.Next(150,250)/1000f;
						Plugin.CreateOneTimeTimer(Jump,jumpSeconds);
						return;
					}
					
				}

				// Collects the up to eight cells one unit away, skipping the centre, that are both
				// unthreatened and inside the map.
				avoidPoses.Clear();
				int radius = 1;

				for(int i = -radius;i <= radius;i ++)
				{
					for(int j = -radius;j <= radius;j ++){
						if(i==j && i == 0){
							continue;
						}
						
						Vector3 pos1 = new Vector3(tilePos.x+i,tilePos.y,tilePos.z+j);
						
						if(!IsPositionInThreating(pos1)){
							
							if(Plugin.ClientGameController.ClientMapController.IsPositionInMap(pos1)){
								
								avoidPoses.Add(new Vector2(pos1.x,pos1.z));
							}
							
						}
					}
				}


				// Picks the candidate nearest the ball's actual position rather than the tile
				// centre; the strict comparison keeps the first one found on ties.
				if(avoidPoses.Count>0){
					float minDistance = 10000000000f;
					Vector2 p = new Vector2();
					Vector2 pos1  =new Vector2(pos.x,pos.z);
					
					for(int i = 0;i<avoidPoses.Count;i++){
						float tenpDistance = Vector2.Distance(pos1,avoidPoses[i]);
						if(tenpDistance < minDistance){
							minDistance = tenpDistance;
							p = avoidPoses[i];
						}
					}

					
					moveTowards = p;
				}else{
					// No safe neighbour: step one unit along x toward zero. For example, tile x =
					// 3 gives a target x of 2, while x = -2 or 0 gives x + 1.
					int speedx  =1;
					if(tilePos.x>0){
						speedx = -1;
					}
					moveTowards = new Vector2(tilePos.x+speedx,tilePos.z);
				}
				
				
			}else{
				
				// The tile centre is not threatened, so the target is the point mirrored through
				// the origin; for example, (4, -2) becomes (-4, 2).
				moveTowards = new Vector2(-tilePos.x,-tilePos.z);
			}
			// Every path reaching here starts a dodge, so the following Think calls first wait out
			// the freeze time.
			isDodge = true;
			dodgeBeginTime = ClientPhotonNetwork.ServerTimestamp;

		}

		/// <summary>
		/// Fills aroundTiles with the (2r+1)² lookups around the ball, centre included, storing
		/// whatever the lookup returns.
		/// </summary>
		void GetAroundTiles(int radius){

			aroundTiles.Clear();
			Vector3 pos = clientAIController.clientAIParticipant.Position;
			for(int i = -radius;i <= radius;i ++)
			{
				for(int j = -radius;j <= radius;j ++){
					Vector3 pos1 = new Vector3(pos.x+i,pos.y,pos.z+j);
					ClientTileController tile = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate(pos1);
					aroundTiles.Add(tile);
				}
			}

		}

		/// <summary>
		/// Looks up the tile at pos and asks the shared threat sensor about it for this
		/// participant; the lookup result is passed on as is.
		/// </summary>
		bool IsPositionInThreating(Vector3 pos){

						ClientTileController tile = Plugin.ClientGameController.ClientMapController.GetTileWithCoordinate(pos);
			if(Plugin.GlobalSensorManager.threatingTilesSensor.isTileInThreading(tile,clientAIController.clientAIParticipant)){
							return true;
						}

						return false;
		}

		/// <summary>
		/// Rebuilds aroundTiles for the given radius, then asks the sensor whether any of those
		/// tiles is threatened.
		/// </summary>
		bool isAroundTilesInThreating(int radius){
			GetAroundTiles(radius);

			if(Plugin.GlobalSensorManager.threatingTilesSensor.isAnyTileInThreading(aroundTiles,clientAIController.clientAIParticipant)){
				return true;
			}

			return false;

		}

		public override string ToString ()
		{
			 
			return "ModeDodge";
		}


		#endregion
	}
}
