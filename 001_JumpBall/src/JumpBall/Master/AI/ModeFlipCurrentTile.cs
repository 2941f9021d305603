/*
 * An AI mode that keeps jumping on the tile under the ball while that tile has another player's
 * colour. GetDesirablility returns 0.2 in that case and 0 otherwise; if an exception is thrown, it
 * logs the ball's position and returns 0. Start jumps once, and Think jumps again whenever the
 * ball's state machine is back in its move state.
 */
using UnityEngine;
using JumpBall.Master.AI;
using System;

namespace JumpBall.Master.AI
{
	public class ModeFlipCurrentTile:ModeBase
	{
		private Logger Logger = LogManager.GetLogger (typeof(ModeFlipCurrentTile));



		public ModeFlipCurrentTile (ClientAIController clientAIController):base(clientAIController)
		{
			calcDesirablilityIntervalMs = 200;

		}

		/// <summary>
		/// Jump distance is random from Plugin.Random: Next(1, 10) at INSAME, Next(1, 3) at every
		/// other difficulty.
		/// </summary>
		void Jump(){
			if(Plugin.GlobalSensorManager.deadInfoSensor.difficult == GlobalUserDeadInfoSensor.AIDifficult.INSAME){

				clientAIController.JumpAttackDistance(Plugin.Random.Next(1, 10));
			}else{

				int distance = Plugin.Random.Next(1, 3);
				clientAIController.JumpAttackDistance(distance);
			}
			
			
		}

		#region ModeBase implementation




		public override float GetDesirablility ()
		{
		
			try{
				if(	this.clientAIController.clientAIParticipant.CurrentStayTileController !=null 
				   &&this.clientAIController.clientAIParticipant.CurrentStayTileController.Color != clientAIController.clientAIParticipant.Color
				   
				   &&this.clientAIController.clientAIParticipant.CurrentStayTileController.Color != ClientTileController.DefaultColor
				   ){
					
					return 0.2f;
					
				}
				
				
			return 0f;
			}catch(Exception){

				Logger.DebugFormat("System.Exception {0}",this.clientAIController.clientAIParticipant.Position);
			}
			
			return 0f;
		}

		public override void Start ()
		{
			Jump();
		}

		public override void Think ()
		{
			
			
			if ( clientAIController.clientAIParticipant.BallStateMachine.ActiveState == clientAIController.clientAIParticipant.BallStateMachine.MoveState) {
				Jump();
			}
			
		}



		#endregion
		public override string ToString ()
		{
	
			return "ModeFlipCurrentTile";
		}
	}
}
