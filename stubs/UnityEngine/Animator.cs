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

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }
    }
}
