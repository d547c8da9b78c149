// Stand-in for the Unity engine API (UnityEngine.Animator, AnimatorStateInfo, Light): plain; the animator keeps its parameters and the last state played.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name)
        {
            _name = name;
        }

        public bool IsName(string name)
        {
            return _name == name;
        }
    }

    // No state machine runs: the controller asset is not here, so the start names the state that each
    // bool value leads to (States); otherwise the current state is the last one Play'd, and triggers lead nowhere.
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private string _state;

        public readonly List<(string parameter, bool value, string state)> States = new List<(string, bool, string)>();

        public static int StringToHash(string name)
        {
            return name.GetHashCode();
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            _bools[id] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return _bools.TryGetValue(StringToHash(name), out value) && value;
        }

        public void SetTrigger(string name)
        {
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            _state = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            foreach (var rule in States)
                if (GetBool(rule.parameter) == rule.value)
                    return new AnimatorStateInfo(rule.state);
            return new AnimatorStateInfo(_state);
        }
    }

    public class Light : Behaviour
    {
    }
}
