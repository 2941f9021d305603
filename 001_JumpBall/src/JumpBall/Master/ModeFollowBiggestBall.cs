/*
 * An AI mode that chases the player holding the most pick-ups late in a match. GetDesirablility
 * returns 0 below difficulty level 3, when this ball is the leader, or when the leader is another
 * AI or shares this ball's colour. Otherwise it becomes positive once the time left drops under a
 * catch threshold and the leader is at least level 5. Think, throttled to once per 300 ms, sets
 * MoveTarget to the leader's position. On a tile not in this ball's colour, it also jumps when a
 * random draw exceeds 0.8.
 */
using UnityEngine;

namespace JumpBall.Master
{
	public class ModeFollowBiggestBall:ModeBase
	{

		private float baseDesirability = 0.5f;

		/// <summary>
		/// 剩余时间至 少相 比游戏时间时间
		/// </summary>
		private float leftTimeToCatchRate = 0.75f; //75%
		private int leftTimeToCatchAbsoluteMs = 120000; //绝对时间 2分钟

		private int minBigestBallLevel = 5;

		/// <summary>
		/// The map diagonal, stored in mapLength, sets the near/far split when scoring the leader's
		/// distance.
		/// </summary>
		private  Vector2 mapSize;
		private int leftTimeToCatchMs;
		private float mapLength;
		private bool isFirstThink;
		int lastThinkTime = ClientPhotonNetwork.ServerTimestamp;
		int thinkIntervalMs = 300;
		public ModeFollowBiggestBall (ClientAIController clientAIController):base(clientAIController)
		{
			mapSize = clientAIController.Plugin.ClientGameController.ClientMapController.MapSize ;
			
			mapLength = mapSize.magnitude;
		}



		#region implemented abstract members of ModeBase

		public override float GetDesirablility ()
		{
			float re = 1f;

			if(Plugin.PluginHelper.AIDifficultyLevel<3){
				return 0;
			}
			// Computed lazily on first use as the larger of 2 minutes and 75% of the match length;
			// for example, a 4-minute match gives max(120000, 180000) = 180000 ms.
			if(this.leftTimeToCatchMs == 0){
				 
				int gameTimeMs =  clientAIController.Plugin.ClientGameController.GameEndTime -  clientAIController.Plugin.ClientGameController.GameStartTime;
				
				gameTimeMs = (int)(gameTimeMs * this.leftTimeToCatchRate);
				
				this.leftTimeToCatchMs = this.leftTimeToCatchAbsoluteMs>gameTimeMs?this.leftTimeToCatchAbsoluteMs:gameTimeMs;
				
				
				
			}

			float desirbalblity = 0;

			ClientParticipantBase biggestBallPlayer = Plugin.ClientGameController.MostPickUpPlayer;

			if ( biggestBallPlayer == clientAIController.clientAIParticipant )
				return 0;

			if(biggestBallPlayer!=null){

				if(  biggestBallPlayer is ClientAIParticipant  || biggestBallPlayer.Color == clientAIController.clientAIParticipant.Color){

					return 0;
				}
				
				
				
				int leftTimeMs = Plugin.ClientGameController.GameEndTime - ClientPhotonNetwork.ServerTimestamp;
				if(leftTimeMs<15000){
					
					re  = 2f;
				}
				if(leftTimeMs < leftTimeToCatchMs && biggestBallPlayer.Level >=this.minBigestBallLevel){
					
					float perDistanceDesirbalblity =  Vector3.Distance(biggestBallPlayer.Position,clientAIController.clientAIParticipant.Position);
					float p1 = 0;
					// A leader nearer than the map diagonal divided by 2.5 counts fully; one
					// farther away counts half.
					if(perDistanceDesirbalblity < mapLength/2.5f){
						p1 =1;
						
					}else{
						
						
						if(perDistanceDesirbalblity<3f)
						{
							
							return 0;
							
						}
						
						
						p1 = 0.5f;
						
					}
					
					
					float biggestBallPlayerDesirbalblity = 0;
					// A leader at level 10 or more weighs 1, otherwise 0.7. The result is this
					// times the distance factor times 0.5; for example, 0.7 × 0.5 × 0.5 = 0.175.
					if(biggestBallPlayer.Level>=10){
						biggestBallPlayerDesirbalblity = 1;
					}else{
						biggestBallPlayerDesirbalblity = 0.7f;
					}
					
					
					desirbalblity =  biggestBallPlayerDesirbalblity* p1;
				}
				
			}

			desirbalblity =  desirbalblity * baseDesirability;

			return desirbalblity;
		}


		public override void Start()
		{
			this.isFirstThink = true;
			lastThinkTime = ClientPhotonNetwork.ServerTimestamp;
		}

		public override void Think ()
		{

			// The check uses ≤, so a call exactly 300 ms after the last pass is still skipped.
			if (! this.isFirstThink && ClientPhotonNetwork.ServerTimestamp - lastThinkTime <= thinkIntervalMs) {

				return ;
			} 

			this.isFirstThink = false;

			lastThinkTime = ClientPhotonNetwork.ServerTimestamp;

			ClientParticipantBase biggestBallPlayer = Plugin.ClientGameController.MostPickUpPlayer;

			if ( biggestBallPlayer == null )
				return;

			clientAIController.MoveTarget =new Vector2(biggestBallPlayer.Position.x,biggestBallPlayer.Position.z);

			//当前tile进行吃 filp
			var clientAIParticipant = this.clientAIController.clientAIParticipant;
			var ct = clientAIParticipant .CurrentStayTileController;
			
			if ( ct != null && clientAIParticipant.CurrentStayTileController.Color != clientAIParticipant.Color ) {

				// A jump happens only when this draw exceeds 0.8.
				double exc = Plugin.Random.NextDouble();

				if(exc > 0.8f){
					clientAIController.JumpAttackDistance(3);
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
