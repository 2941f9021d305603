/*
 * Drives one AI-controlled ball on the server. The constructor creates the ball's
 * ClientAIParticipant first, because every state-machine lookup here goes through it. It then
 * hooks the ball's state-machine events so that per-tick handlers are added to
 * Plugin.OnServerMainUpdate when a state is entered and removed when it is left. While moving, the
 * ball steps toward MoveTarget. At the top of a jump it starts drifting toward its tile's centre.
 * After damage it is pushed along a direction. The jump methods start a jump and schedule EndJump
 * on a timer, and Destory, raised by the participant, unhooks everything.
 */
using System;
using JumpBall.MasterClientShare;
using UnityEngine;

namespace JumpBall.Master
{
	public class ClientAIController:PluginReferenceBase
	{
		public JumpBall.Master.AI.AIUnitSensorManager AIUnitSensorManager;

		/// <summary>
		/// Only created outside Guide mode, so it stays null in Guide games.
		/// </summary>
		ModeManager modeManager;				
		public ClientAIParticipant clientAIParticipant;

		/// <summary>
		/// Server timestamp taken when the latest jump starts; EndJump subtracts it to get the time
		/// the jump lasted.
		/// </summary>
		private int startJumpTime;
		/// <summary>
		/// Horizontal offset from the ball to its tile's centre, captured at the top of a jump;
		/// UpdateDown applies a twentieth of it per tick.
		/// </summary>
		private Vector3 downPositionCorrect=Vector3.zero;
		/// <summary>
		/// Timer handles are kept so that Destory can stop them if the ball goes away before they
		/// fire.
		/// </summary>
		private object actionableTimer;
		private object firstFallAttackTimer;
		/// <summary>
		/// Stays false until OnStartGame's timer fires, and until then UpdateMove does nothing.
		/// </summary>
		public bool _isActionable;
		bool _isGameStartFallAttack;		
		bool gameOver;

		/// <summary>
		/// Cleared for 0.6 s after entering the damaged-shifting state, and CheckIfEatPickUp
		/// ignores pickups while it is false.
		/// </summary>
		bool canEatPickUpWithoutBeAttacked=true;

		

		/// <summary>
		/// The participant must exist before the handlers are hooked, since ballStateMachine reads
		/// it; every subscription made here is undone in Destory.
		/// </summary>
		public ClientAIController (ServerPlugin plugin, ClientPhotonView ballView):base(plugin)
		{			
			clientAIParticipant = new ClientAIParticipant (plugin, ballView, this);
			MoveTarget = default(Vector2);
			if (ClientGameController.GameMode != GameMode.Guide) {
				modeManager = new ModeManager (this);
			} 
			this.AIUnitSensorManager = new JumpBall.Master.AI.AIUnitSensorManager (plugin, this);

			ballStateMachine.WaitForStartState.OnLeaveState += OnStartGame;

			ballStateMachine.MoveState.OnEnterState += OnEnterMove;
			ballStateMachine.MoveState.OnLeaveState += OnLeaveMove;

			clientAIParticipant.OnJumpReachTop += OnJumpReachTop;

			ballStateMachine.DownState.OnLeaveState += OnLeaveDown;

			ballStateMachine.BeDamagedShiftingState.OnEnterState+=OnEnterBeDamagedShifting;
			ballStateMachine.BeDamagedShiftingState.OnLeaveState+=OnLeaveBeDamagedShifting;

			ballStateMachine.DeadState.OnEnterState += OnEnterDead;

			Plugin.ClientGameController.OnGameOverEvent += OnGameOver;

			// The pickup check runs every tick for the ball's whole life, unlike the move, down
			// and shift updates, which are added per state.
			Plugin.OnServerMainUpdate += CheckIfEatPickUp;

			clientAIParticipant.OnDestory+=Destory;
		}

		BallStateMachine ballStateMachine {
			get {
				return clientAIParticipant.BallStateMachine;
			}
		}

		/// <summary>
		/// Stops the start timers and removes every handler. Removing the per-state update handlers
		/// is harmless even when they were never added, since removing an absent delegate from a C#
		/// event does nothing.
		/// </summary>
		void Destory(){
			Plugin.StopTimer (actionableTimer);
			Plugin.StopTimer (firstFallAttackTimer);
			ballStateMachine.WaitForStartState.OnLeaveState -= OnStartGame;

			ballStateMachine.MoveState.OnEnterState -= OnEnterMove;
			ballStateMachine.MoveState.OnLeaveState -= OnLeaveMove;

			clientAIParticipant.OnJumpReachTop -= OnJumpReachTop;

			ballStateMachine.DownState.OnLeaveState -= OnLeaveDown;

			ballStateMachine.BeDamagedShiftingState.OnEnterState-=OnEnterBeDamagedShifting;
			ballStateMachine.BeDamagedShiftingState.OnLeaveState-=OnLeaveBeDamagedShifting;

			ballStateMachine.DeadState.OnEnterState -= OnEnterDead;

			Plugin.ClientGameController.OnGameOverEvent -= OnGameOver;
			clientAIParticipant.OnDestory -= Destory;

			Plugin.OnServerMainUpdate -= UpdateMove;
			Plugin.OnServerMainUpdate -= UpdateDown;
			Plugin.OnServerMainUpdate -= UpdateBeDamagedShifting;
			Plugin.OnServerMainUpdate -= CheckIfEatPickUp;
		}

		/// <summary>
		/// In AR the ball may act 1 s after the start. Otherwise it first does a fall at its own
		/// position with attack distance 1 on all four sides, after the freeze time, and may act 1
		/// s later. For example, freezeMilliSeconds 3000 gives a fall at 3 s and action from 4 s.
		/// </summary>
		void OnStartGame(){
			if (ClientGameController.IsAR) {		
				actionableTimer=Plugin.CreateOneTimeTimer (() => {
					_isActionable = true;						
				}, 1f);			
			} else {	
				firstFallAttackTimer = Plugin.CreateOneTimeTimer (() => {
					clientAIParticipant.FallToFlipTiles (clientAIParticipant.Position, new Vector4 (1, 1, 1, 1));
				}, ParametersManager.freezeMilliSeconds / 1000f);
				actionableTimer=Plugin.CreateOneTimeTimer (() => {
					_isActionable = true;						
				}, ParametersManager.freezeMilliSeconds / 1000f + 1f);
			}
		}	

		public bool IsActionable {
			get {
				return _isActionable;
			}
		}		

		/// <summary>
		/// Nothing is eaten when the ball is off the board, waiting to start, inside the
		/// post-damage cooldown, stiff after a fall, or on a tile with no pickup. Three tests then
		/// run in order, and the first that passes eats: a plain distance test, then a horizontal
		/// box test while going up or down, then a box test that also checks height.
		/// </summary>
		void CheckIfEatPickUp(){
			if (!clientAIParticipant.IsOnBoard || clientAIParticipant.BallStateMachine.ActiveState == clientAIParticipant.BallStateMachine.WaitForStartState || !canEatPickUpWithoutBeAttacked || clientAIParticipant.BallStateMachine.ActiveState == clientAIParticipant.BallStateMachine.FallStiffState || clientAIParticipant.CurrentStayTileController == null || clientAIParticipant.CurrentStayTileController.PickUp == null) {
				return;
			}
			var pickUp = clientAIParticipant.CurrentStayTileController.PickUp;			
			float aiToPickUpDistance=Vector3.Distance(pickUp.Position,clientAIParticipant.Position);
			float pickUpRadiusDelta=pickUp.Scale.x / 2;
			float aiRadiusDelta=clientAIParticipant.Scale.x / 2;
			double FACTOR_ON_X_Z=0.707;
			double FACTOR_ON_Y=0.9;
			// Distance test: with both scales 1, the ball eats when the centres are within 0.5 +
			// 0.707 = 1.207.
			if(aiToPickUpDistance<=clientAIParticipant.Scale.x/2+pickUp.Scale.x*FACTOR_ON_X_Z){
				clientAIParticipant.EatPickUp (pickUp.Position);
				return;
			}

			// Half-widths are summed on x and z, so with both scales 1 the centres must be within
			// 1 on each axis; this test only passes while the ball is in the up or down state.
			if(Mathf.Abs(pickUp.Position.x-clientAIParticipant.Position.x)<=pickUpRadiusDelta+aiRadiusDelta){
				if(Mathf.Abs(pickUp.Position.z-clientAIParticipant.Position.z)<=pickUpRadiusDelta+aiRadiusDelta){
					if(clientAIParticipant.BallStateMachine.ActiveState==clientAIParticipant.BallStateMachine.UpState||clientAIParticipant.BallStateMachine.ActiveState==clientAIParticipant.BallStateMachine.DownState){
						clientAIParticipant.EatPickUp (pickUp.Position);
						return;
					}
				}
			}

			if(Mathf.Abs(pickUp.Position.x-clientAIParticipant.Position.x)<=pickUpRadiusDelta+aiRadiusDelta){
				if(Mathf.Abs(pickUp.Position.z-clientAIParticipant.Position.z)<=pickUpRadiusDelta+aiRadiusDelta){
					// Height limit is 0.9 of the pickup's height plus the ball's radius; for a
					// pickup with y scale 1 and a ball with x scale 1 that is 1.4.
					if(Mathf.Abs(pickUp.Position.y-clientAIParticipant.Position.y)<= FACTOR_ON_Y*pickUp.Scale.y+aiRadiusDelta){
						clientAIParticipant.EatPickUp (pickUp.Position);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Outside Guide mode, a death before game over asks for rebirth 2 s later, but only if the
		/// ball still has a view at that moment.
		/// </summary>
		void OnEnterDead ()
		{
			if(ClientGameController.GameMode==GameMode.Guide){
				return;
			}
			if (!Plugin.ClientGameController.IsGameOver) {
				Plugin.CreateOneTimeTimer (() => {
					if (clientAIParticipant.BallView != null) {
						clientAIParticipant.RequireReborn ();
					}
				}, 2f);
			}
		}

		void OnEnterMove ()
		{
			Plugin.OnServerMainUpdate += UpdateMove;
		}

		void OnLeaveMove ()
		{
			Plugin.OnServerMainUpdate -= UpdateMove;
		}

		/// <summary>
		/// MoveTarget's x and y become world x and z, and the height is kept. MoveTowards moves at
		/// most speed × timeDelta per tick and stops on the target without overshooting.
		/// </summary>
		void UpdateMove ()
		{
			if (gameOver||!IsActionable)
				return;
			Vector3 targetPosition = new Vector3 (MoveTarget.x, clientAIParticipant.Position.y, MoveTarget.y);
			clientAIParticipant.Position = Vector3.MoveTowards (clientAIParticipant.Position, targetPosition, clientAIParticipant.speed * Plugin.timeDelta);
		}

		void OnGameOver ()
		{
			gameOver = true;
		}			

		/// <summary>
		/// At the top of a jump, the offset to the current tile's centre is stored and UpdateDown
		/// runs each tick until the down state is left. With no current tile, no correction is
		/// made.
		/// </summary>
		void OnJumpReachTop ()
		{						
			ClientTileController tile = clientAIParticipant.CurrentStayTileController;
			if (tile == null) {
				return;
			}
			Vector3 targetPosition=clientAIParticipant.CurrentStayTileController.Position;
			Vector3 deltaPosition = targetPosition - clientAIParticipant.Position;
			downPositionCorrect = new Vector3 (deltaPosition.x, 0, deltaPosition.z);
			Plugin.OnServerMainUpdate += UpdateDown;
		}					

		void OnLeaveDown ()
		{
			Plugin.OnServerMainUpdate -= UpdateDown;
		}

		void UpdateDown ()
		{
			// Over 20 ticks this covers the whole stored offset; an offset of (1, 0, 0.5) moves
			// the ball (0.05, 0, 0.025) per tick.
			clientAIParticipant.Position += downPositionCorrect / 20f;
		}

		/// <summary>
		/// Blocks pickups for 0.6 s and starts a 50-tick push that UpdateBeDamagedShifting spends.
		/// </summary>
		void OnEnterBeDamagedShifting ()
		{
			canEatPickUpWithoutBeAttacked=false;			
			Plugin.CreateOneTimeTimer(()=>{
				canEatPickUpWithoutBeAttacked=true;
			},0.6f);
			BeDamagedMoveFrame = 50;
			Plugin.OnServerMainUpdate += UpdateBeDamagedShifting;
		}

		void OnLeaveBeDamagedShifting ()
		{
			Plugin.OnServerMainUpdate -= UpdateBeDamagedShifting;
		}

		int BeDamagedMoveFrame;
		/// <summary>
		/// Direction codes 1 to 4 map to right, left, forward and back, and any other code gives no
		/// movement. The first 25 ticks (counter 49 down to 25) move 0.08 each, which is 2.0 units.
		/// The next 25 move 0.06, 0.05, 0.04, 0.03 and 0.02 for five ticks each (counter/5 = 4 to
		/// 0), which is 1.0 more. That makes 3.0 units in all, after which the handler stays
		/// subscribed but does nothing.
		/// </summary>
		void UpdateBeDamagedShifting ()
		{		 

			var be = clientAIParticipant.beDamagedFlyDirection; 
			Vector3 deltaPosition=Vector3.zero;
			switch (be) {
			case 1:
				deltaPosition=Vector3.right;;		
				break;
			case 2:
				deltaPosition=Vector3.left;;				
				break;
			case 3:
				deltaPosition=Vector3.forward;;					
				break;
			case 4:					
				deltaPosition=Vector3.back;;
				break;		
			}

			if (BeDamagedMoveFrame > 0) {			
				BeDamagedMoveFrame--;
				if (BeDamagedMoveFrame > 24) {
					clientAIParticipant.Position += deltaPosition * 0.08f;
				} else {
					int speed = BeDamagedMoveFrame / 5;
					clientAIParticipant.Position += deltaPosition * (0.02f + 0.01f * speed);
				}
			}
		}

		Vector2 _moveTarget;

		/// <summary>
		/// A 2D target whose x and y are used as world x and z by UpdateMove.
		/// </summary>
		public Vector2 MoveTarget {
			get {
				return _moveTarget;
			}
			set {
				_moveTarget = value;
			}
		}				

		/// <summary>
		/// Only starts from the move state. The time until EndJump grows with level: level 0 gives
		/// 0.08 s, level 2 gives 0.40 s, level 5 gives 0.85 s, and above 5 it is fixed at 0.888 s.
		/// </summary>
		public void Jump ()
		{							
			if (clientAIParticipant.BallStateMachine.ActiveState != clientAIParticipant.BallStateMachine.MoveState) {				
				return;
			}
			startJumpTime=ClientPhotonNetwork.ServerTimestamp;
			clientAIParticipant.Jump ();
			float JumpToTopDurationTime;
			if(clientAIParticipant.Level<5){
				JumpToTopDurationTime=0.08f+0.16f*clientAIParticipant.Level;
			}else if(clientAIParticipant.Level==5){
				JumpToTopDurationTime=0.08f+0.16f*clientAIParticipant.Level-0.03f;
			}else{
				JumpToTopDurationTime=0.888f;
			}
			Plugin.CreateOneTimeTimer (EndJump, JumpToTopDurationTime);
		}		

		/// <summary>
		/// Passes the participant the difference in server timestamps between the jump's start and
		/// now.
		/// </summary>
		public void EndJump ()
		{			
			var usedTime=ClientPhotonNetwork.ServerTimestamp-startJumpTime;
			clientAIParticipant.EndJump (usedTime);
		}
		/// <summary>
		/// The requested distance is clamped to 1 through Level+1, and each value picks a random
		/// time band. For example, 3 gives 0.26 to 0.41 s, and values above 6 (possible above level
		/// 5) use the last band. Nothing happens outside the move state.
		/// </summary>
		public void JumpAttackDistance (int num)
		{				
			if (clientAIParticipant.BallStateMachine.ActiveState == clientAIParticipant.BallStateMachine.MoveState) {  
				if (num == 0) {
					num = 1;
				}
				if (num > clientAIParticipant.Level+1) {
					num = clientAIParticipant.Level+1;
				}

				if (num < 1) {
					num = 1;
				}
				float time;
				switch (num) {					
				case 1:
					time = 0.08f + (float)Plugin.Random.NextDouble () * 0.0088f;
					break;
				case 2:
					time = 0.0888f + (float)Plugin.Random.NextDouble () * 0.17f;
					break;
				case 3:
					time = 0.26f + (float)Plugin.Random.NextDouble () * 0.15f;
					break;
				case 4:				
					time = 0.42f + (float)Plugin.Random.NextDouble () * 0.15f;					
					break;
				case 5:
					time = 0.58f + (float)Plugin.Random.NextDouble () * 0.15f;
					break;
				case 6:
				default:
					time = 0.74f + (float)Plugin.Random.NextDouble () * 0.12f;
					break;
				}
				JumpWithDurationTime (time);
			}
		}

		/// <summary>
		/// Does not check the ball's state. The time is capped at 0.1 + 0.16 × Level and at 0.888
		/// s, so at level 1 a request for 0.3 s becomes 0.26 s.
		/// </summary>
		public void JumpWithDurationTime (float time)
		{
			startJumpTime=ClientPhotonNetwork.ServerTimestamp;
			clientAIParticipant.Jump ();
			if (time > 0.1f + 0.16f * clientAIParticipant.Level) {
				time = 0.1f + 0.16f * clientAIParticipant.Level;
			}
			if (time > 0.888f) {
				time = 0.888f;
			}
			Plugin.CreateOneTimeTimer (EndJump, time);
		}
	}
	/// <summary>
	/// Keeps only a weak reference to its controller, so ClientAIController returns null once the
	/// controller has been collected.
	/// </summary>
	public class ClientAIParticipant:ClientParticipantBase
	{		
		WeakReference _weakReferenceToClientAIController;
		public ClientAIParticipant (ServerPlugin plugin, ClientPhotonView ballView, ClientAIController clientAIController):base(plugin,ballView.ViewID)
		{
			BallView = ballView;
			_weakReferenceToClientAIController = new WeakReference (clientAIController);
		}

		public ClientAIController ClientAIController {
			get {
				return (ClientAIController)_weakReferenceToClientAIController.Target;
			}
		}
	}


}
