// Stand-in for the engine's UnityEngine.Events (UnityEvent, UnityAction): persistent calls and runtime listeners.
// Persistent calls are the ones a prefab carries (a target component, a public method's name, and a constant argument, the
// event's own value or none); Invoke calls them in order, then the runtime listeners, as the engine does. Listeners are kept
// in a delegate field, which Instantiate does not copy: a copied event keeps its persistent calls (pointed at the copy's own
// objects) and starts with no listeners, as in the engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;  // a constant, read as the method's parameter type; null for none
        public bool dynamic;     // the event's own value is the argument

        internal void Invoke(object[] value)
        {
            if (target == null) return;
            bool one = dynamic || argument != null;
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(x => x.Name == method
                && x.GetParameters().Length == (one ? 1 : 0) && (!dynamic || x.GetParameters()[0].ParameterType.IsInstanceOfType(value[0])));
            if (m == null) { Debug.LogError("UnityEvent: " + target.GetType().Name + " has no method " + method + " for this call"); return; }
            object[] args = !one ? null : dynamic ? value : new[] { Convert.ChangeType(argument, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();

        protected void InvokePersistent(object[] value) { foreach (var call in persistentCalls.ToArray()) call.Invoke(value); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        UnityAction calls;

        public void AddListener(UnityAction call) { calls += call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke() { InvokePersistent(null); calls?.Invoke(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        UnityAction<T0> calls;

        public void AddListener(UnityAction<T0> call) { calls += call; }
        public void RemoveAllListeners() { calls = null; }
        public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); calls?.Invoke(arg0); }
    }
}
