/*
 * Wraps a name with enter and leave events; Enter and Leave are internal, so only this assembly
 * can fire them, and each does nothing while no handler is subscribed.
 */
using System;

namespace AbstractFSM
{
    /// <summary>
    /// State
    /// A named state; OnEnterState and OnLeaveState are raised by StatesManager.ChangeState.
    /// </summary>
    public class State
    {
        public event Action OnEnterState;
        public event Action OnLeaveState;

        /// <summary>
        /// Two states with equal names stay distinct, since StatesManager matches transitions by
        /// reference.
        /// </summary>
        public State(string name)
        {
            m_name = name;
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        internal void Enter()
        {
            if (OnEnterState != null)
            {
                OnEnterState();
            }
        }

        internal void Leave()
        {
            if (OnLeaveState != null)
            {
                OnLeaveState();
            }
        }

        /// <summary>
        /// A state prints as its name in logs and formatting.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }

        string m_name;
    }
}
