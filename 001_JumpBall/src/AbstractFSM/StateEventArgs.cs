using System;

namespace AbstractFSM
{
    /// <summary>
    /// StateEventArgs
    /// Event parameter to be passed during raising events.              
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Id of the state for which the event has occured.</param>
        public StateEventArgs(Int32 id)
        {
            m_id = id;
        }

        /// <summary>
        /// Get the state id
        /// </summary>
        public Int32 Id
        {
            get
            {
                return m_id;
            }
        }

        /// <summary>
        /// ID of the state.
        /// </summary>
        Int32 m_id;
    }
}
