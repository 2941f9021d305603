/*
 * An AI mode that walks the ball tile by tile to a nearby pick-up and then jumps on it.
 * GetDesirablility chooses the best pick-up from the pick-up sensor and records its tile as the
 * new target. It scores the choice as value over squared distance, capped at 0.7. Think, at most
 * every 100 ms, compares that new target with the current one. If they match, it advances along
 * the stored path by setting MoveTarget to the next tile; otherwise it asks the path sensor for a
 * fresh path from the tile the ball stands on. Think thus depends on GetDesirablility having
 * supplied a target.
 */
using UnityEngine;
using System;
using JumpBall.Master.AI;

namespace JumpBall.Master.AI
{
	public class ModeEatPickUp:ModeBase
	{
		public Logger Logger = LogManager.GetLogger (typeof(ModeEatPickUp));





		#region 对 上一次的目标的引用


		/// <summary>
		/// Weak references do not keep the tile alive; once the tile object is collected, or before
		/// the first assignment, the getters return null.
		/// </summary>
		private WeakReference _weakReferenceToTargetTile;

		protected ClientTileController TargetTile {
			get{
				if ( _weakReferenceToTargetTile ==null ){
					return null;
				}


				return (ClientTileController)_weakReferenceToTargetTile.Target ;
			}
		}

		private WeakReference _weakReferenceToNewTargetTile;
		protected ClientTileController NewTargetTile
		{
			get
			{
				if ( _weakReferenceToNewTargetTile ==null ){
					return null;
				}
				
				return (ClientTileController)_weakReferenceToNewTargetTile.Target ;
			}
		}

		#endregion

		#region 


		AIUnitTileSensor AIUnitTileSensor
		{
			get
			{
				return clientAIController.AIUnitSensorManager.AIUnitTileSensor;
			}
		}


		AIUnitPickUpSensor AIUnitPickUpSensor
		{
			
			get
			{
				
				return clientAIController.AIUnitSensorManager.AIUnitPickUpSensor;
			}
		}

		AIUnitPathSensor AIUnitPathSensor
		{
			get{
				return clientAIController.AIUnitSensorManager.AIUnitPathSensor;
			}
		}
		#endregion
		/// <summary>
		/// Index into _path of the waypoint the ball is currently heading for.
		/// </summary>
		private int _pathIndex;

		private ClientTileController[] _path;
		private bool  _firstFindTargetPickUpToEatInMs = true;
		private int _lastFindTargetPickUpToEatInMs = ClientPhotonNetwork.ServerTimestamp;
		public ModeEatPickUp (ClientAIController clientAIController):base(clientAIController)
		{
				
			this.calcDesirablilityIntervalMs = 500;
		}
		#region implemented abstract members of ModeBase




		public override float GetDesirablility ()
		{

			PickUp targetPickUp;
			float distance;
			ClientTileController targetTile;
			FindTargetPickUp(3,out targetPickUp,out distance,out targetTile);
			
			if(targetPickUp == null){
				
				return 0;
			}
			this._weakReferenceToNewTargetTile = new WeakReference(targetTile);

			float desirbalblity = 0;
			// At INSAME the level term is dropped. For example, value 2 at distance 2 gives 2/4 =
			// 0.5; with level 4 otherwise it gives 2/(4+4) = 0.25.
			if(Plugin.GlobalSensorManager.deadInfoSensor.difficult == GlobalUserDeadInfoSensor.AIDifficult.INSAME){
				desirbalblity = targetPickUp.Value/ (distance*distance);
			}else{
				desirbalblity = targetPickUp.Value/ (distance*distance+clientAIController.clientAIParticipant.Level);
			}



			// The score is capped at 0.7.
			if(desirbalblity>0.7f){
				desirbalblity = 0.7f;
			}
			return desirbalblity;
		}

		public override void Start()
		{
			this._firstFindTargetPickUpToEatInMs = true;

		}
		void FindTargetPickUpToEat(){

			// Same live target as last planned, and it still holds a pick-up: keep following the
			// existing path.
			if (TargetTile!=null&&TargetTile.PickUp !=null && TargetTile == NewTargetTile) {
				
				
				if (this._path == null) {
					return;		
				}
				
				
				ClientTileController currentTile = clientAIController.clientAIParticipant.CurrentStayTileController;
				
				if (currentTile == null) {
					
					return;
				}
				// Not yet on the current waypoint: keep steering toward its centre.
				if (currentTile != this._path [_pathIndex]) {
					ClientTileController t = this._path [_pathIndex];
					clientAIController.MoveTarget = new Vector2 (t.Position.x, t.Position.z);
				} else if (currentTile == this._path [_pathIndex]) {
					
					
					// On the last waypoint, jump with distance 7 only when the ball's x and z
					// exactly equal the pick-up's; otherwise keep steering to the tile.
					if (this._path.Length == _pathIndex + 1) {	//已经是最后一个tile了
						
						
						if(clientAIController.clientAIParticipant.Position.x == TargetTile.PickUp.Position.x){
							if(clientAIController.clientAIParticipant.Position.z == TargetTile.PickUp.Position.z){
								
								clientAIController.JumpAttackDistance (7);
								
							}else{
								ClientTileController t = this._path [_pathIndex];
								clientAIController.MoveTarget = new Vector2 (t.Position.x, t.Position.z);
								return;
							}
						}else{
							ClientTileController t = this._path [_pathIndex];
							clientAIController.MoveTarget = new Vector2 (t.Position.x, t.Position.z);
							return;
						}
						
						
						
						
					} else {
						// Reached an intermediate waypoint: advance to the next one and steer
						// there.
						_pathIndex++;
						ClientTileController t = this._path [_pathIndex];
						clientAIController.MoveTarget = new Vector2 (t.Position.x, t.Position.z);
						
					}
					
				}
				return;	
			}
			if(NewTargetTile == null){
				
				return;	
				
			}
			
			if(NewTargetTile == TargetTile){
				
				return;
				
			}
			
			this._weakReferenceToTargetTile = new WeakReference(NewTargetTile);



			if(clientAIController.clientAIParticipant.CurrentStayTileController == null){

				return;
			}


			int count;

			// Replaces _path with the path sensor's shortest route from the current tile to the
			// target; it restarts at index 0 and uses that element as the first waypoint.
			this.AIUnitPathSensor.FindShortestPath(clientAIController.clientAIParticipant.CurrentStayTileController,TargetTile,out this._path,out count);

			this._pathIndex = 0;


			ClientTileController ttt = _path[_pathIndex];

			clientAIController.MoveTarget = new Vector2(ttt.Position.x,ttt.Position.z);
		}

		/// <summary>
		/// 获得最佳吃取的目标位置
		/// </summary>
		/// <param name="targetPickUp">Target pick up.</param>
		/// <param name="distance">Distance.</param>
		/// <param name="targetTile">Target tile.</param>
		void FindTargetPickUp(int radius,out PickUp targetPickUp,out float distance,out ClientTileController targetTile){

			// Asks the pick-up sensor, passing 3, for pick-ups this ball is closest to, and keeps
			// the best one. All outputs stay null or 0 when the sensor returns an empty list.
			System.Collections.Generic.List<PickUp> pickUpList;
			System.Collections.Generic.List<float> distanceList;
			System.Collections.Generic.List<ClientTileController> targetTileList;
			PickUpSensor.GetNearByPickUpIfIsClosestPlayer(3,out pickUpList,out distanceList, out targetTileList);


			targetPickUp = null;
			
			distance = 0;
			
			targetTile = null;
			
			float desirbalblity = 0;
			
			for(int i = 0;i<pickUpList.Count;i++){
				
				// This ranking uses value over distance, not squared distance. The first entry is
				// always accepted, so a non-empty list always yields a target.
				float bDesirbalblity = pickUpList[i].Value/ distanceList[i];
				if(bDesirbalblity > desirbalblity || targetPickUp ==null){
					
					desirbalblity = bDesirbalblity;
					
					targetPickUp = pickUpList[i];
					
					distance = distanceList[i];
					
					targetTile = targetTileList[i];
					
				}
				
			}


		}



		public override void End ()
		{

		}

		public override void Think ()
		{

			int current = ClientPhotonNetwork.ServerTimestamp;
			// Runs the planner on the first call after Start, then every 100 ms. It also runs when
			// the server timestamp has dropped below the last recorded value.
			if(_firstFindTargetPickUpToEatInMs || ClientPhotonNetwork.ServerTimestamp - _lastFindTargetPickUpToEatInMs >=100 || ClientPhotonNetwork.ServerTimestamp < _lastFindTargetPickUpToEatInMs){
				this._firstFindTargetPickUpToEatInMs =false;
				this._lastFindTargetPickUpToEatInMs = ClientPhotonNetwork.ServerTimestamp;
				this.FindTargetPickUpToEat();

			}



		}


		#endregion
		public override string ToString ()
		{
			
			return "ModeEatPickUp";
		}

	}

}
