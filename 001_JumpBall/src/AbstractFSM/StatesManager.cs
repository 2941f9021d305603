using System.Collections.Generic;

namespace AbstractFSM
{
    /// <summary>
    /// StatesManager
    /// Holds the active state and the transitions table a subclass builds; an event moves the
    /// machine only along a transition from the active state with the event's id.
    /// </summary>
    public abstract class StatesManager
    {
        protected List<Transition> Transitions = new List<Transition>();

        public State ActiveState { get; private set; }

        /// <summary>
        /// Fills Transitions and returns the first state.
        /// </summary>
        protected abstract State BuildTransitionsTable();

        public void Init()
        {
            ActiveState = BuildTransitionsTable();
        }

        /// <summary>
        /// True when the active state has a transition for this event's id.
        /// </summary>
        public bool CheckState(object sender, StateEventArgs eventArgs)
        {
            return Find(eventArgs) != null;
        }

        /// <summary>
        /// Leaves the active state and enters the transition's target; an event with no
        /// transition from the active state changes nothing.
        /// </summary>
        public void ChangeState(object sender, StateEventArgs eventArgs)
        {
            Transition transition = Find(eventArgs);
            if (transition == null)
            {
                return;
            }
            ActiveState.Leave();
            ActiveState = transition.To;
            ActiveState.Enter();
        }

        Transition Find(StateEventArgs eventArgs)
        {
            foreach (Transition transition in Transitions)
            {
                if (transition.From == ActiveState && transition.EventArgs.Id == eventArgs.Id)
                {
                    return transition;
                }
            }
            return null;
        }
    }
}
