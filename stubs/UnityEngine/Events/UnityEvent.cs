// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): runtime listeners called in order; a copy made by Instantiate starts without them, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> listeners;

        List<UnityAction> Listeners => listeners ??= new List<UnityAction>();
        public void AddListener(UnityAction call) { if (call != null) Listeners.Add(call); }
        public void RemoveAllListeners() => Listeners.Clear();
        // Over a snapshot, so a listener may change the listeners while the event runs.
        public void Invoke() { foreach (var call in Listeners.ToArray()) call(); }
    }
}
