// Stand-in for UnityEngine.Events.UnityEvent, UnityEvent<T0>, UnityEventBase and UnityAction: runtime listeners plus persistent (inspector-bound) calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        internal sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            /// <summary>
            /// A persistent call in this stub can carry any number of fixed arguments, while
            /// Unity's persistent call stores at most one.
            /// </summary>
            public object[] arguments;
        }

        private sealed class CallList
        {
            internal readonly UnityEventBase owner;
            internal readonly List<Delegate> calls = new List<Delegate>();

            internal CallList(UnityEventBase owner)
            {
                this.owner = owner;
            }
        }

        [SerializeField]
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private CallList m_Calls;

        private List<Delegate> RuntimeCalls
        {
            get
            {
                if (m_Calls == null || m_Calls.owner != this)
                {
                    m_Calls = new CallList(this);
                }
                return m_Calls.calls;
            }
        }

        /// <summary>
        /// Unity's UnityEventBase has no public method like this one; in Unity, persistent calls
        /// are set up in the inspector or through the editor-only
        /// UnityEventTools.AddPersistentListener.
        /// </summary>
        public void AddPersistentListener(Object target, string methodName, params object[] args)
        {
            if ((object)target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            if (FindMethods(target.GetType(), methodName).Count == 0)
            {
                throw new ArgumentException("No method " + methodName + " on " + target.GetType().FullName);
            }
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, arguments = args ?? new object[0] });
        }

        public void RemoveAllListeners()
        {
            RuntimeCalls.Clear();
        }

        internal void AddCall(Delegate call)
        {
            if (call != null)
            {
                RuntimeCalls.Add(call);
            }
        }

        internal void RemoveCall(Delegate call)
        {
            RuntimeCalls.RemoveAll(d => d.Equals(call));
        }

        internal Delegate[] InvokePersistentCalls(object[] eventArgs)
        {
            Delegate[] runtime = RuntimeCalls.ToArray();
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (call.target)
                {
                    InvokePersistent(call, eventArgs);
                }
            }
            return runtime;
        }

        private static void InvokePersistent(PersistentCall call, object[] eventArgs)
        {
            object[] args = call.arguments != null && call.arguments.Length > 0 ? call.arguments : eventArgs;
            List<MethodInfo> methods = FindMethods(call.target.GetType(), call.methodName);
            MethodInfo method = Match(methods, args);
            if (method == null && args.Length > 0 && (call.arguments == null || call.arguments.Length == 0))
            {
                args = new object[0];
                method = Match(methods, args);
            }
            if (method == null)
            {
                Debug.LogError("Invalid persistent call: " + call.methodName + " on " + call.target.GetType().FullName);
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] converted = new object[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Type p = parameters[i].ParameterType;
                converted[i] = args[i] == null || p.IsInstanceOfType(args[i]) ? args[i] : Convert.ChangeType(args[i], p);
            }
            try
            {
                method.Invoke(call.target, converted);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static List<MethodInfo> FindMethods(Type type, string name)
        {
            List<MethodInfo> found = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition)
                    {
                        found.Add(m);
                    }
                }
            }
            return found;
        }

        private static MethodInfo Match(List<MethodInfo> methods, object[] args)
        {
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] parameters = m.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                bool ok = true;
                for (int i = 0; i < args.Length && ok; i++)
                {
                    Type p = parameters[i].ParameterType;
                    ok = args[i] == null
                        ? !p.IsValueType || Nullable.GetUnderlyingType(p) != null
                        : p.IsInstanceOfType(args[i]) || (p.IsPrimitive && args[i] is IConvertible && args[i].GetType().IsPrimitive);
                }
                if (ok)
                {
                    return m;
                }
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            foreach (Delegate call in InvokePersistentCalls(new object[0]))
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in InvokePersistentCalls(new object[] { arg0 }))
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
