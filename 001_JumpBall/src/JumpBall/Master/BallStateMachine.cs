/*
 * Defines the ball's states and the event-driven transitions between them on top of StatesManager,
 * with the table built in the BuildTransitionsTable override. A ball waits, moves, goes up, comes
 * down, lands stiff on flipped tiles and returns to moving; damage sends it through a shifting
 * state and then a stiff state. Falling or a reborn request leads to Dead, and IsAlive brings it
 * back to moving. A state and event pair that is not listed has no transition in this table.
 */
using UnityEngine;
using AbstractFSM;

namespace JumpBall.Master
{
    public class BallStateMachine : StatesManager
    {
        public State WaitForStartState = new State("StartGame");
        public State MoveState = new State("Move") { };
        public State UpState = new State("Up") { };
        public State DownState = new State("Down");
        public State FallStiffState = new State("FallStiff");
        public State BeDamagedShiftingState = new State("BeDamagedShifting");
        public State BeDamagedStiffState = new State("BeDamagedStiff");
        public State DeadState = new State("Dead");

        /// <summary>
        /// Each constant aliases a BallStateEventArgs code under a different name, e.g.
        /// CHANGE_TO_JUMP_PRESSED is EndMove and EVENT_CHANGE_TO_DEAD is RequestReborn.
        /// </summary>
        public const int EVENT_START_GAME = BallStateEventArgs.StartGame;
        public const int CHANGE_TO_JUMP_PRESSED = BallStateEventArgs.EndMove;
        public const int CHANGE_TO_JUMPING = BallStateEventArgs.EndJump;
        public const int CHANGE_TO_BEFORE_FALLING = BallStateEventArgs.FallToFlipTiles;
        public const int CAN_JUMP_NOW_AFTER_STIFFEN = BallStateEventArgs.FallEnd;
        public const int EVENT_FALL_DIE = BallStateEventArgs.FallDead;
        public const int EVENT_CHANGE_TO_DEAD = BallStateEventArgs.RequestReborn;
        public const int ON_BE_DAMAGED = BallStateEventArgs.BeDamaged;
        public const int STIFFEN = BallStateEventArgs.BeDamagedEnd;
        public const int CAN_BE_ATTACK_AFTER_STIFFEN = BallStateEventArgs.StiffEnd;
        public const int REBORN = BallStateEventArgs.IsAlive;

        /// <summary>
        /// The state fields are set by their initializers before this body runs, so they already
        /// exist when the inherited Init is called.
        /// </summary>
        public BallStateMachine()
        {
            Init();
        }

        protected override State BuildTransitionsTable()
        {
            // The table is cleared first so that rebuilding it does not add duplicate transitions.
            Transitions.Clear();

            // StartGame is the only way out of the waiting state.
            Transitions.Add(new Transition(WaitForStartState,   new StateEventArgs(BallStateEventArgs.StartGame), MoveState));
            // From Move, EndMove starts the jump, FallDead and RequestReborn lead to Dead, and
            // BeDamaged starts the knockback.
            Transitions.Add(new Transition(MoveState,           new StateEventArgs(BallStateEventArgs.EndMove), UpState));
            Transitions.Add(new Transition(MoveState,           new StateEventArgs(BallStateEventArgs.FallDead), DeadState));
            Transitions.Add(new Transition(MoveState,           new StateEventArgs(BallStateEventArgs.BeDamaged), BeDamagedShiftingState));
            Transitions.Add(new Transition(MoveState, new StateEventArgs(BallStateEventArgs.RequestReborn), DeadState));
            // UpState and DownState each have a single way out, so damage or death events in these
            // states find no transition here.
            Transitions.Add(new Transition(UpState,             new StateEventArgs(BallStateEventArgs.EndJump), DownState));
            Transitions.Add(new Transition(DownState,           new StateEventArgs(BallStateEventArgs.FallToFlipTiles), FallStiffState));
            // In FallStiff, FallEnd returns to Move and lets the ball jump again.
            Transitions.Add(new Transition(FallStiffState,      new StateEventArgs(BallStateEventArgs.FallEnd), MoveState));
            Transitions.Add(new Transition(FallStiffState,      new StateEventArgs(BallStateEventArgs.FallDead), DeadState));
			Transitions.Add(new Transition(FallStiffState,      new StateEventArgs(BallStateEventArgs.BeDamaged), BeDamagedShiftingState));
            Transitions.Add(new Transition(FallStiffState, new StateEventArgs(BallStateEventArgs.RequestReborn), DeadState));
            // While shifting, only BeDamagedEnd and RequestReborn apply; FallDead has no entry for
            // this state.
            Transitions.Add(new Transition(BeDamagedShiftingState, new StateEventArgs(BallStateEventArgs.BeDamagedEnd), BeDamagedStiffState));
            Transitions.Add(new Transition(BeDamagedShiftingState, new StateEventArgs(BallStateEventArgs.RequestReborn), DeadState));
            Transitions.Add(new Transition(BeDamagedStiffState, new StateEventArgs(BallStateEventArgs.StiffEnd), MoveState));
            Transitions.Add(new Transition(BeDamagedStiffState, new StateEventArgs(BallStateEventArgs.FallDead), DeadState));
            // Damage taken during the stiff state restarts the shifting state.
            Transitions.Add(new Transition(BeDamagedStiffState, new StateEventArgs(BallStateEventArgs.BeDamaged), BeDamagedShiftingState));
            Transitions.Add(new Transition(BeDamagedStiffState, new StateEventArgs(BallStateEventArgs.RequestReborn), DeadState));
			// Dead is left only on IsAlive, and the ball goes straight to Move rather than back to
			// waiting.
			Transitions.Add(new Transition(DeadState,           new StateEventArgs(BallStateEventArgs.IsAlive),MoveState));

            // The returned state is the machine's starting state.
            return WaitForStartState;
        }
    }
}
