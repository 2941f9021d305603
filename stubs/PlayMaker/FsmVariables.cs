// Stand-in for PlayMaker's FSM variables (HutongGames.PlayMaker): named values kept on the PlayMakerFSM; a name asked for that doesn't exist yet is created.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    [Serializable] public class FsmString { public string Name; public string Value = ""; }
    [Serializable] public class FsmBool { public string Name; public bool Value; }
    [Serializable] public class FsmInt { public string Name; public int Value; }
    [Serializable] public class FsmFloat { public string Name; public float Value; }

    [Serializable]
    public class FsmVariables
    {
        public List<FsmString> StringVariables = new List<FsmString>();
        public List<FsmBool> BoolVariables = new List<FsmBool>();
        public List<FsmInt> IntVariables = new List<FsmInt>();
        public List<FsmFloat> FloatVariables = new List<FsmFloat>();

        public FsmString GetFsmString(string name) { return Get(StringVariables, name, v => v.Name, () => new FsmString { Name = name }); }
        public FsmBool GetFsmBool(string name) { return Get(BoolVariables, name, v => v.Name, () => new FsmBool { Name = name }); }
        public FsmInt GetFsmInt(string name) { return Get(IntVariables, name, v => v.Name, () => new FsmInt { Name = name }); }
        public FsmFloat GetFsmFloat(string name) { return Get(FloatVariables, name, v => v.Name, () => new FsmFloat { Name = name }); }
        /// <summary>
        /// PlayMaker's FindFsmString gives null for a name that is not defined. Here it creates the
        /// variable, as Get does.
        /// </summary>
        public FsmString FindFsmString(string name) { return GetFsmString(name); }
        public FsmBool FindFsmBool(string name) { return GetFsmBool(name); }
        public FsmInt FindFsmInt(string name) { return GetFsmInt(name); }
        public FsmFloat FindFsmFloat(string name) { return GetFsmFloat(name); }

        private static T Get<T>(List<T> list, string name, Func<T, string> nameOf, Func<T> create)
        {
            foreach (T v in list) if (nameOf(v) == name) return v;
            T made = create();
            list.Add(made);
            return made;
        }
    }
}
