// Stand-in for PlayMaker's PlayMakerFSM: the editor's graph is not rebuilt; whoever builds the object fills a (state, event) -> (next state, action) table.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    [Serializable]
    public class Transition
    {
        public string State, Event, NextState;
        public int ActionId = -1;   // index in s_Actions: Instantiate doesn't copy delegates, so copies share the action by id
    }

    static readonly List<Action<PlayMakerFSM>> s_Actions = new List<Action<PlayMakerFSM>>();

    public string FsmName;
    [SerializeField] private string activeStateName = "";
    [SerializeField] private FsmVariables fsmVariables = new FsmVariables();
    public List<Transition> Transitions = new List<Transition>();

    public FsmVariables FsmVariables { get { return fsmVariables; } }
    public string ActiveStateName { get { return activeStateName; } }

    /// state "*" or null: from any state. evt null: taken by SetState(nextState), whose action then runs.
    /// The table (and the actions) go with the object's copies; the Action<PlayMakerFSM> form is handed the FSM
    /// (the copy) that got the event.
    public void AddTransition(string state, string evt, string nextState, Action action = null)
    {
        AddTransition(state, evt, nextState, action == null ? null : new Action<PlayMakerFSM>(f => action()));
    }

    public void AddTransition(string state, string evt, string nextState, Action<PlayMakerFSM> action)
    {
        int id = -1;
        if (action != null) { id = s_Actions.Count; s_Actions.Add(action); }
        Transitions.Add(new Transition { State = state, Event = evt, NextState = nextState, ActionId = id });
    }

    /// (active state, event) -> next state and its action; an event with no transition is logged and ignored.
    public void SendEvent(string eventName)
    {
        Transition t = eventName == null ? null : Find(eventName, null);
        if (t == null)
        {
            Debug.Log("PlayMakerFSM " + FsmName + " (" + name + "): no transition for event '" + eventName + "' in state '" + activeStateName + "', ignored");
            return;
        }
        Enter(t);
    }

    public void SetState(string stateName)
    {
        Transition t = Find(null, stateName);
        if (t != null) Enter(t); else activeStateName = stateName;
    }

    private Transition Find(string evt, string next)
    {
        Transition any = null;
        foreach (Transition t in Transitions)
        {
            if (t.Event != evt || (next != null && t.NextState != next)) continue;
            if (t.State == activeStateName) return t;
            if ((t.State == null || t.State == "*") && any == null) any = t;
        }
        return any;
    }

    // The state changes before the action runs, so an action that sends another event starts from the new state.
    private void Enter(Transition t)
    {
        activeStateName = t.NextState;
        if (t.ActionId >= 0) s_Actions[t.ActionId](this);
    }
}
