// Stand-in for Unity's UnityEngine.Events: UnityEvent with runtime listeners and the persistent calls a scene file would hold.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call set in the scene: a target, a method name and, optionally, a fixed argument.</summary>
    internal class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    public abstract class UnityEventBase
    {
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        /// <summary>A copy with the persistent calls only (runtime listeners are not copied, as in Unity).</summary>
        internal UnityEventBase CopyPersistent(Func<object, object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (PersistentCall c in persistentCalls)
                copy.persistentCalls.Add(new PersistentCall { target = (Object)map(c.target), methodName = c.methodName,
                    argument = map(c.argument), hasArgument = c.hasArgument });
            return copy;
        }

        internal void InvokePersistent(bool dynamic, object dynamicArg)
        {
            foreach (PersistentCall c in persistentCalls.ToArray())
            {
                if (c.target == null) continue;
                int argc = c.hasArgument || dynamic ? 1 : 0;
                MethodInfo m = FindMethod(c.target.GetType(), c.methodName, argc);
                if (m == null && dynamic && !c.hasArgument)
                    m = FindMethod(c.target.GetType(), c.methodName, argc = 0);
                if (m == null)
                {
                    Debug.LogError("Missing persistent method " + c.target.GetType().Name + "." + c.methodName);
                    continue;
                }
                object[] args = argc == 0 ? new object[0] : new object[] { c.hasArgument ? c.argument : dynamicArg };
                try
                {
                    m.Invoke(c.target, args);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>
        /// A method matches here on name and parameter count alone, so any one-parameter method of
        /// that name is taken, whatever its parameter type. Unity matches persistent calls by
        /// argument type as well.
        /// </summary>
        private static MethodInfo FindMethod(Type type, string name, int argc)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argc) return m;
            return null;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>
        /// This stub has no RemoveListener, so runtime listeners can only be cleared all at once.
        /// Unity's UnityEvent also removes a single listener.
        /// </summary>
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            InvokePersistent(false, null);
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        /// <summary>
        /// Unlike Unity's UnityEvent&lt;T0&gt;, this stub has no AddListener or RemoveListener, so
        /// the one-argument event runs only persistent calls.
        /// </summary>
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(true, arg0);
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}
