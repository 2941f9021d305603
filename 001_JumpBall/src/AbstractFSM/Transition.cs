namespace AbstractFSM
{
    /// <summary>
    /// Transition
    /// From a state, an event with the given id leads to the next state.
    /// </summary>
    public class Transition
    {
        public Transition(State from, StateEventArgs eventArgs, State to)
        {
            From = from;
            EventArgs = eventArgs;
            To = to;
        }

        public State From { get; private set; }
        public StateEventArgs EventArgs { get; private set; }
        public State To { get; private set; }
    }
}
