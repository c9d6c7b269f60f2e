// Stand-in for the Unity Player's engine loop: the live objects, the scripts' life cycle, Destroy at frame end,
// scene loading and the frame (FixedUpdate, Start, Update, coroutines, LateUpdate, end of frame).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        // Appele sur le fil principal seulement.
        internal static MethodInfo Find(Type type, string name)
        {
            {
                if (s_Cache.TryGetValue((type, name), out MethodInfo cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                        {
                            found = m;
                            if (m.GetParameters().Length == 0)
                            {
                                break;
                            }
                        }
                    }
                }
                s_Cache[(type, name)] = found;
                return found;
            }
        }

        // Appelle le message Unity "name" du script, en consignant son exception comme le fait Unity.
        internal static object Invoke(MonoBehaviour target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null)
            {
                return null;
            }
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new object[] { arg };
                object result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && name != "Awake")
                {
                    return target.StartCoroutine(routine);
                }
                if (result is System.Threading.Tasks.Task task)
                {
                    task.ContinueWith(t => Debug.LogException(t.Exception.InnerException), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool Has(MonoBehaviour target, string name)
        {
            return Find(target.GetType(), name) != null;
        }
    }

    // File des continuations async des scripts, exécutées sur le fil principal à chaque image.
    internal sealed class MainThreadContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> m_Queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue((d, state));
            }
        }

        /// <summary>
        /// The callback runs at once on whatever thread calls Send, unlike Unity's synchronization
        /// context. Called from another thread, Unity's context queues the callback and blocks
        /// until the main thread has run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }

        internal void Run()
        {
            int count;
            lock (m_Queue)
            {
                count = m_Queue.Count;
            }
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (m_Queue)
                {
                    item = m_Queue.Dequeue();
                }
                try
                {
                    item.d(item.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static class Runtime
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<(Object, float)> s_DelayedDestroy = new List<(Object, float)>();
        internal static readonly MainThreadContext s_Context = new MainThreadContext();
        internal static readonly Dictionary<int, (string, Action)> s_Scenes = new Dictionary<int, (string, Action)>();
        internal static int s_PendingScene = -1;
        internal static int s_ActiveScene = -1;
        internal static AsyncOperation s_PendingOperation;
        internal static bool s_QuitRequested;
        private static float s_FixedAccumulator;
        private static bool s_Sweep;

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static GameObject[] AllGameObjects()
        {
            return s_GameObjects.ToArray();
        }

        internal static Object[] FindObjects(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    {
                        result.Add(c);
                    }
                }
            }
            // Un tableau du type demande, comme (GameObject[])FindObjectsOfType(typeof(GameObject)) l'attend.
            Object[] typed = (Object[])Array.CreateInstance(type, result.Count);
            result.CopyTo(typed);
            return typed;
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            s_Behaviours.Add(mb);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                s_Behaviours.Add(mb);
                if (c.m_GameObject.activeInHierarchy)
                {
                    Awake(mb);
                    if (mb.m_Enabled && !mb.m_Destroyed)
                    {
                        Enable(mb);
                    }
                }
            }
        }

        private static void Awake(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Invoke(mb, "Awake");
            }
        }

        internal static void Enable(MonoBehaviour mb)
        {
            Awake(mb);
            if (!mb.m_OnEnableCalled && mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Messages.Invoke(mb, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Invoke(mb, "OnDisable");
            }
        }

        // Un objet devient actif ou inactif dans la hiérarchie : Awake/OnEnable ou OnDisable sur toute la branche.
        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (go.m_Destroyed || !go.m_ActiveSelf)
            {
                return;
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    if (active)
                    {
                        if (mb.m_GameObject.activeInHierarchy)
                        {
                            Awake(mb);
                            if (mb.m_Enabled)
                            {
                                Enable(mb);
                            }
                        }
                    }
                    else
                    {
                        Disable(mb);
                        Coroutines.StopAll(mb);
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                ActivationChanged(child.m_GameObject, active);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (delay > 0f)
            {
                s_DelayedDestroy.Add((obj, Time.time + delay));
            }
            else if (!s_DestroyQueue.Contains(obj))
            {
                s_DestroyQueue.Add(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                DestroyGameObject(go);
                if (go.m_Transform.m_Parent != null)
                {
                    go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    return;
                }
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else
            {
                obj.m_Destroyed = true;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb);
                }
            }
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Transform))
                {
                    DestroyComponent(c);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                DestroyGameObject(child.m_GameObject);
            }
            go.m_Transform.m_Destroyed = true;
            go.m_Destroyed = true;
            s_Sweep = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                Disable(mb);
                Coroutines.StopAll(mb);
                if (mb.m_Awoken)
                {
                    Messages.Invoke(mb, "OnDestroy");
                }
                s_Sweep = true;
            }
            c.m_Destroyed = true;
        }

        private static void FlushDestroyed()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Item2 <= Time.time)
                {
                    Destroy(s_DelayedDestroy[i].Item1, 0f);
                    s_DelayedDestroy.RemoveAt(i);
                }
            }
            while (s_DestroyQueue.Count > 0)
            {
                Object obj = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
            // Les objets detruits sont retires des listes une fois par image.
            if (s_Sweep)
            {
                s_Sweep = false;
                s_GameObjects.RemoveAll(go => go.m_Destroyed);
                s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            }
        }

        internal static void LoadScene(int buildIndex)
        {
            if (!s_Scenes.ContainsKey(buildIndex))
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            s_PendingScene = buildIndex;
        }

        private static void DoLoadScene()
        {
            int index = s_PendingScene;
            s_PendingScene = -1;
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
                {
                    DestroyNow(go);
                }
            }
            // Ce que le code a detruit avant le chargement (objets gardes d'une scene a l'autre compris) l'est avant la scene.
            foreach (Object obj in s_DestroyQueue.ToArray())
            {
                DestroyNow(obj);
            }
            s_DestroyQueue.Clear();
            s_ActiveScene = index;
            Time.s_TimeSinceLevelLoad = 0f;
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                s_Scenes[index].Item2();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            if (s_PendingOperation != null)
            {
                s_PendingOperation.Complete();
                s_PendingOperation = null;
            }
        }

        private static void Each(string message, Func<MonoBehaviour, bool> condition)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.m_Destroyed && mb.isActiveAndEnabled && condition(mb) && Messages.Has(mb, message))
                {
                    Messages.Invoke(mb, message);
                }
            }
        }

        internal static void Step(float deltaTime)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_Context);
            try
            {
                if (s_PendingScene >= 0)
                {
                    DoLoadScene();
                }
                Time.Advance(deltaTime);
                s_FixedAccumulator += Time.deltaTime;
                // Every owed fixed step runs in this frame, however long the frame was, unlike
                // Unity, which first caps the frame's time at Time.maximumDeltaTime.
                while (s_FixedAccumulator >= Time.fixedDeltaTime)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    Each("FixedUpdate", mb => mb.m_Started);
                    Engine.RaiseFixedStep();
                }
                Engine.RaiseBeforeUpdate();
                MouseEvents.Send();
                foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                {
                    if (!mb.m_Destroyed && !mb.m_Started && mb.isActiveAndEnabled)
                    {
                        mb.m_Started = true;
                        Messages.Invoke(mb, "Start");
                    }
                }
                s_Context.Run();
                Each("Update", mb => mb.m_Started);
                Coroutines.Resume(false);
                Each("LateUpdate", mb => mb.m_Started);
                Coroutines.Resume(true);
                FlushDestroyed();
                Engine.RaiseEndOfFrame();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_DestroyQueue.Clear();
            s_DelayedDestroy.Clear();
            s_PendingScene = -1;
            s_ActiveScene = -1;
            s_PendingOperation = null;
            s_QuitRequested = false;
            Coroutines.Clear();
        }
    }
}
