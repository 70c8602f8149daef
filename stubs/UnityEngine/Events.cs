// Stand-in of the engine's UnityEvent (the engine is not available here). The scene's own
// (persistent) listeners are added by the host with UnityEventTools, are copied by Instantiate and
// survive RemoveAllListeners, which drops only the listeners added with AddListener.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    internal class PersistentCall
    {
        [SerializeField] internal Object target;
        [SerializeField] internal string methodName;
        [SerializeField] internal bool hasArgument;
        [SerializeField] internal bool dynamic;
        [SerializeField] internal string stringArgument;
        [SerializeField] internal bool boolArgument;

        /// <summary>
        /// A dynamic call passes the event's argument; a static one its own argument (string or bool).
        /// </summary>
        internal void Invoke(object eventArgument)
        {
            if (target == null)
            {
                return;
            }
            object argument = dynamic ? eventArgument : stringArgument ?? (object)boolArgument;
            Type[] types = hasArgument ? new[] { argument.GetType() } : Type.EmptyTypes;
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, types, null);
            method.Invoke(target, hasArgument ? new[] { argument } : null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private protected readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        private protected void Raise(object argument, Action<Delegate> invoke)
        {
            foreach (var call in m_PersistentCalls.ToArray())
            {
                call.Invoke(argument);
            }
            foreach (var listener in listeners.ToArray())
            {
                invoke(listener);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            listeners.Remove(call);
        }

        public void Invoke()
        {
            Raise(null, d => ((UnityAction)d)());
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            Raise(arg0, d => ((UnityAction<T0>)d)(arg0));
        }
    }
}

namespace UnityEditor.Events
{
    /// <summary>
    /// How the host adds the scene's own listeners, as the engine's editor saves them in a scene.
    /// The target of each call must be an engine Object.
    /// </summary>
    public static class UnityEventTools
    {
        static PersistentCall Call(UnityEventBase unityEvent, Delegate call)
        {
            var persistent = new PersistentCall { target = (UnityEngine.Object)call.Target, methodName = call.Method.Name };
            unityEvent.m_PersistentCalls.Add(persistent);
            return persistent;
        }

        public static void AddVoidPersistentListener(UnityEventBase unityEvent, UnityAction call)
        {
            Call(unityEvent, call);
        }

        public static void AddPersistentListener<T0>(UnityEvent<T0> unityEvent, UnityAction<T0> call)
        {
            var persistent = Call(unityEvent, call);
            persistent.hasArgument = true;
            persistent.dynamic = true;
        }

        public static void AddStringPersistentListener(UnityEventBase unityEvent, UnityAction<string> call, string argument)
        {
            var persistent = Call(unityEvent, call);
            persistent.hasArgument = true;
            persistent.stringArgument = argument;
        }

        public static void AddBoolPersistentListener(UnityEventBase unityEvent, UnityAction<bool> call, bool argument)
        {
            var persistent = Call(unityEvent, call);
            persistent.hasArgument = true;
            persistent.boolArgument = argument;
        }
    }
}
