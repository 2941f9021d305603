/*
 * An AI mode that paints tiles. It asks the tile sensor for a spot to jump from and an attack
 * distance, walks there, then jumps. Its desirability grows with the share of nearby tiles counted
 * as this ball's or neutral. Vector3.down in tagarJumpPosision means no target: Start sets it,
 * Think picks a target only while the ball is in its move state, and each jump clears it again.
 */
using UnityEngine;
using System;
using JumpBall.Utils;
using JumpBall.Master.AI;

namespace JumpBall.Master
{
	public class ModeFarmFilpTile:ModeBase
	{

		public float baseDesirability = 0.15f;
		public ModeFarmFilpTile (ClientAIController clientAIController):base(clientAIController)
		{

			this.calcDesirablilityIntervalMs = 2000;
		}
		private Vector3 tagarJumpPosision;
		private int needAttackDistance;


		#region implemented abstract members of ModeBase

		public override float GetDesirablility ()
		{

			float re = 1f;

			// re runs from 0.7 at a rate of 0 up to 1.0 at a rate of 1.
			re = 0.3f*Plugin.GlobalSensorManager.deadInfoSensor.difficultToDesirablilityRate +0.7f;

			int tilesTothis,tilesThere,tilesNeutralBall;
			// Scan radius is level + 1, capped at 5; for example, level 2 gives 3 and level 7
			// gives 5.
			int radius = Mathf.Min(clientAIController.clientAIParticipant.Level+1,5)  ;
			clientAIController.AIUnitSensorManager.AIUnitTileSensor.GetNearByTilesColorCount(out tilesTothis,out tilesThere,out tilesNeutralBall,radius);



			// For example, 6 own, 2 neutral and 8 other tiles give 8/16 = 0.5, so the mode returns
			// 0.5 × 0.15 × re.
			float desirability = (float )(tilesTothis + tilesNeutralBall)/(float)(tilesTothis + tilesNeutralBall+ tilesThere);





			return desirability * baseDesirability * re;
		}

		public override void Start()
		{


			tagarJumpPosision = Vector3.down; 

		}

		public override void End ()
		{

		}

		public override void Think ()
		{


			if(tagarJumpPosision == Vector3.down ){
				if(clientAIController.clientAIParticipant.BallStateMachine.ActiveState == clientAIController.clientAIParticipant.BallStateMachine.MoveState){
					
					Vector2 target;

					int radius = Mathf.Min(clientAIController.clientAIParticipant.Level+1,5)  ;
					if(clientAIController.AIUnitSensorManager.AIUnitTileSensor.GetFarmJumpTile(radius,out target,out needAttackDistance)){
						tagarJumpPosision = new Vector3(target.x,0,target.y);
					}
					
					
					
					
				}else{
					return;
				}
			}else{

				// At the target, jump with the sensor's distance plus a random offset from a
				// Random seeded with server time: -1 to +1 normally, 1 to 9 at INSAME.
				if(ParticipantUtils.isVector3Vector2IsSameAtPlat(clientAIController.clientAIParticipant.Position,new Vector2(tagarJumpPosision.x,tagarJumpPosision.z))){
					System.Random ra = new System.Random (ClientPhotonNetwork.ServerTimestamp );
					if(Plugin.GlobalSensorManager.deadInfoSensor.difficult == GlobalUserDeadInfoSensor.AIDifficult.INSAME){
						clientAIController.JumpAttackDistance(needAttackDistance+ra.Next(1, 10));
					}else{
						clientAIController.JumpAttackDistance(needAttackDistance+ra.Next(-1, 2));
					}

					tagarJumpPosision = Vector3.down;
				}else{
					//没有准备在对应的位置上
					clientAIController.MoveTarget = new Vector2(tagarJumpPosision.x,tagarJumpPosision.z);
				}
			}
		}


		#endregion




		public override string ToString ()
		{

			return  "ModeFarmFilpTile";
		}
	}
}
