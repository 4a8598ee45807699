// Stand-in for Unity's UnityEngine.Animator: keeps the triggers and bools it is given; no clips play.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        // Parameters come from the controller in Unity, so a copy starts fresh: not serialized.
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        HashSet<string> pendingTriggers = new HashSet<string>();
        List<string> triggerHistory = new List<string>();

        public void SetTrigger(string name)
        {
            pendingTriggers.Add(name);
            triggerHistory.Add(name);
        }

        public void ResetTrigger(string name)
        {
            pendingTriggers.Remove(name);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }

        public bool GetBool(string name)
        {
            bool value;
            return bools.TryGetValue(name, out value) && value;
        }

        /// <summary>Host side: every trigger set on this animator, oldest first.</summary>
        public IList<string> triggers
        {
            get { return triggerHistory.AsReadOnly(); }
        }

        /// <summary>Host side: the last trigger set, or null.</summary>
        public string lastTrigger
        {
            get { return triggerHistory.Count > 0 ? triggerHistory[triggerHistory.Count - 1] : null; }
        }

        /// <summary>Host side: whether a trigger is set and not reset (no state machine consumes triggers here).</summary>
        public bool IsTriggerSet(string name)
        {
            return pendingTriggers.Contains(name);
        }
    }
}
