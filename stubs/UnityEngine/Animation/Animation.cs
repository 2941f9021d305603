// Stand-in for Unity's animation components (Animator, Animation): parameters and the state name are kept, nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] string stateName = "";
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);

        // The controller's graph is editor data: the state changes only through Play.
        public void Play(string stateName) => this.stateName = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(stateName);
    }

    public struct AnimatorStateInfo
    {
        readonly string name;
        internal AnimatorStateInfo(string name) { this.name = name; }
        // Unity also accepts "Layer.State"; the layer here is always "Base Layer".
        public bool IsName(string name) => name == this.name || name == "Base Layer." + this.name;
    }

    public class Animation : Behaviour
    {
        // The legacy clips are editor data: playing changes nothing here.
        public void Play() { }
    }
}
