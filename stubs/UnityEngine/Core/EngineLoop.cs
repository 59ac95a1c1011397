// Stand-in for the Unity player loop (Unity engine, not available here): the host calls RunFrame once a frame.
// Order: pending scene loads and lifecycle (Awake, OnEnable), Start, FixedUpdate + fixed-step hooks, Update,
// coroutines, update hooks, LateUpdate, WaitForEndOfFrame coroutines, deferred Destroy. Messages are found by name
// with reflection (private ones too, most-derived first); an exception in one script is printed and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<MonoBehaviour> s_pending = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
        private static readonly List<Action<float>> s_fixedStepHooks = new List<Action<float>>();
        private static readonly List<Action<float>> s_updateHooks = new List<Action<float>>();
        private static readonly List<Action> s_resetHooks = new List<Action>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Above 0 while a batch (a scene build) runs: Awake/OnEnable wait until the batch ends.</summary>
        internal static int s_deferDepth;
        internal static bool s_inFrame;

        public static void AddFixedStepHook(Action<float> hook) { s_fixedStepHooks.Add(hook); }
        public static void AddUpdateHook(Action<float> hook) { s_updateHooks.Add(hook); }
        public static void AddResetHook(Action hook) { s_resetHooks.Add(hook); }

        /// <summary>Runs build with Awake/OnEnable held back, then gives them to every script built (all Awake before
        /// any Start, as a scene load does). Host: build prefab templates or other objects in one go.</summary>
        public static void HostBatch(Action build)
        {
            s_deferDepth++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_deferDepth--; }
            if (s_deferDepth == 0) FlushPending();
        }

        /// <summary>Runs one frame of the given length (seconds of unscaled game time).</summary>
        public static void RunFrame(float deltaTime)
        {
            s_inFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                SceneManagement.SceneManager.RunQueuedLoads();
                FlushPending();

                foreach (MonoBehaviour mb in s_behaviours.ToArray())
                {
                    if (mb.m_started || !IsRunning(mb)) continue;
                    mb.m_started = true;
                    Call(mb, "Start");
                }

                // FixedUpdate and the fixed-step hooks run exactly once per frame with that
                // frame's delta, whereas Unity runs FixedUpdate zero or more times per frame at
                // its fixed timestep.
                if (Time.deltaTime > 0f)
                {
                    CallAll("FixedUpdate");
                    foreach (Action<float> hook in s_fixedStepHooks.ToArray()) RunHook(hook, Time.deltaTime);
                }

                CallAll("Update");
                RunCoroutines(false);
                foreach (Action<float> hook in s_updateHooks.ToArray()) RunHook(hook, Time.deltaTime);
                CallAll("LateUpdate");
                RunCoroutines(true);
                ProcessDestroyQueue();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        /// <summary>Destroys every object at once (no messages), clears the object, coroutine, scene-loaded and
        /// Resources registries, puts Time, Input, Screen, isEditor and PlayerPrefs' cache back, and calls the reset
        /// hooks. Registered scene set-ups and persistentDataPath stay.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            foreach (Coroutine c in s_coroutines) c.m_done = true;
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pending.Clear();
            s_destroyQueue.Clear();
            s_deferDepth = 0;
            s_inFrame = false;
            SceneManagement.SceneManager.ResetState();
            Resources.ResetState();
            Time.ResetState();
            Input.ResetState();
            Screen.ResetState();
            Application.ResetState();
            PlayerPrefs.ResetState();
            Random.InitState(0);
            foreach (Action hook in s_resetHooks.ToArray()) hook();
        }

        /// <summary>Sends a message by name to every script on the object (SendMessage); one parameter gets arg.</summary>
        public static void SendMessage(GameObject go, string method, object arg)
        {
            // Nothing is logged when no script on the object has the method, whereas Unity's
            // default SendMessage requires a receiver and logs an error when it finds none.
            if (go == null) return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_destroyed) Call(mb, method, arg);
            }
        }

        /// <summary>Sends a message to every awake script on an active object (OnApplicationPause and the like).</summary>
        internal static void SendToAll(string method, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (!mb.m_destroyed && mb.m_awoken && mb.m_gameObject.activeInHierarchy) Call(mb, method, arg);
            }
        }

        // ---- lifecycle ----

        private static bool IsRunning(MonoBehaviour mb)
        {
            return !mb.m_destroyed && mb.m_awoken && mb.m_enabled && mb.m_gameObject.activeInHierarchy;
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && IsRunning(mb) && FindMessage(mb.GetType(), message) != null) Call(mb, message);
            }
        }

        private static void RunHook(Action<float> hook, float dt)
        {
            try { hook(dt); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>A script whose object became active in the hierarchy: Awake (once) and OnEnable, now or when the batch ends.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (s_deferDepth > 0) { if (!s_pending.Contains(mb)) s_pending.Add(mb); }
            else ActivateNow(mb);
        }

        private static void ActivateNow(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.m_destroyed && mb.m_enabled && !mb.m_enableCalled && mb.m_gameObject.activeInHierarchy)
            {
                mb.m_enableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        private static void Deactivate(MonoBehaviour mb)
        {
            StopCoroutines(mb);
            if (!mb.m_enableCalled) return;
            mb.m_enableCalled = false;
            Call(mb, "OnDisable");
        }

        /// <summary>Awake/OnEnable of the scripts waiting since a scene build began.</summary>
        internal static void FlushPending()
        {
            while (s_pending.Count > 0)
            {
                MonoBehaviour[] batch = s_pending.ToArray();
                s_pending.Clear();
                foreach (MonoBehaviour mb in batch) ActivateNow(mb);
            }
        }

        internal static void PropagateActive(GameObject go, bool nowActive, bool isRoot)
        {
            if (!isRoot && !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (nowActive) Activate(mb);
                else Deactivate(mb);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray()) PropagateActive(child.m_gameObject, nowActive, false);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_destroyed || !mb.m_awoken || mb.m_gameObject == null || !mb.m_gameObject.activeInHierarchy) return;
            if (mb.m_enabled && !mb.m_enableCalled)
            {
                mb.m_enableCalled = true;
                Call(mb, "OnEnable");
            }
            else if (!mb.m_enabled && mb.m_enableCalled)
            {
                mb.m_enableCalled = false;
                Call(mb, "OnDisable");
            }
        }

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!s_messageCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                s_messageCache[type] = byName;
            }
            MethodInfo found;
            if (byName.TryGetValue(name, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && (found == null || m.GetParameters().Length == 0))
                    {
                        found = m;
                    }
                }
                if (found != null) break;
            }
            byName[name] = found;
            return found;
        }

        /// <summary>A lifecycle message: only a method without parameters answers it.</summary>
        private static void Call(MonoBehaviour mb, string name) { Call(mb, name, null, false); }

        private static void Call(MonoBehaviour mb, string name, object arg) { Call(mb, name, arg, true); }

        private static void Call(MonoBehaviour mb, string name, object arg, bool hasArg)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                if (!hasArg || (arg != null && !ps[0].ParameterType.IsInstanceOfType(arg))) return;
                args = new object[] { arg };
            }
            // The return value is dropped, so a message such as Start declared as IEnumerator only
            // creates its enumerator and never runs its body, whereas Unity starts such a Start as
            // a coroutine.
            try { m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner.m_destroyed || !owner.m_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_owner = owner;
            c.m_stack.Push(routine);
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines)
            {
                if (c.m_owner == (object)owner) c.m_done = true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        private static void Step(Coroutine c)
        {
            c.m_stepFrame = Time.frameCount;
            while (!c.m_done)
            {
                IEnumerator top = c.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y == null) return;
                WaitForSeconds wait = y as WaitForSeconds;
                if (wait != null) { c.m_waitUntil = Time.s_time + wait.m_seconds; return; }
                if (y is WaitForEndOfFrame) { c.m_endOfFrame = true; return; }
                Coroutine other = y as Coroutine;
                if (other != null)
                {
                    if (other.m_done) continue;
                    c.m_waitFor = other;
                    return;
                }
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { c.m_stack.Push(nested); continue; }
                // Any other yielded value is treated like null and resumes next frame, whereas
                // Unity holds the coroutine on an AsyncOperation until that operation completes.
                return;
            }
        }

        /// <summary>Ends the coroutine and resumes at once those that yielded on it.</summary>
        private static void Finish(Coroutine c)
        {
            c.m_done = true;
            foreach (Coroutine w in s_coroutines.ToArray())
            {
                if (!w.m_done && w.m_waitFor == c)
                {
                    w.m_waitFor = null;
                    Step(w);
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_done || c.m_endOfFrame != endOfFrame) continue;
                if (endOfFrame)
                {
                    c.m_endOfFrame = false;
                    Step(c);
                    continue;
                }
                if (c.m_stepFrame == Time.frameCount) continue;
                if (c.m_waitFor != null)
                {
                    if (!c.m_waitFor.m_done) continue;
                    c.m_waitFor = null;
                }
                if (Time.s_time < c.m_waitUntil - 1e-5) continue;
                c.m_waitUntil = 0;
                Step(c);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
        }

        private static void ProcessDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                List<Object> due = new List<Object>();
                for (int i = s_destroyQueue.Count - 1; i >= 0; i--)
                {
                    if (s_destroyQueue[i].Value <= Time.s_time + 1e-5)
                    {
                        due.Insert(0, s_destroyQueue[i].Key);
                        s_destroyQueue.RemoveAt(i);
                    }
                }
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
        }

        /// <summary>Destroys at once: OnDisable, OnDestroy (scripts that had Awake), then fake null.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null) { DestroyGameObject(go); return; }
            Component comp = obj as Component;
            if (comp == null) { obj.m_destroyed = true; return; }
            MonoBehaviour mb = comp as MonoBehaviour;
            if (mb != null)
            {
                Deactivate(mb);
                if (mb.m_awoken) Call(mb, "OnDestroy");
            }
            comp.m_destroyed = true;
            if (comp.m_gameObject != null) comp.m_gameObject.m_components.Remove(comp);
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            Collect(go, all);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_destroyed) Deactivate(mb);
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_destroyed && mb.m_awoken) Call(mb, "OnDestroy");
                }
            }
            foreach (GameObject g in all)
            {
                g.m_destroyed = true;
                foreach (Component c in g.m_components) c.m_destroyed = true;
            }
            Transform parent = go.m_transform.m_parent;
            if (parent != null) parent.m_children.Remove(go.m_transform);
            go.m_transform.m_parent = null;
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_transform.m_children) Collect(child.m_gameObject, all);
        }

        /// <summary>Destroys now every object that belongs to one of the given scenes (LoadScene Single).</summary>
        internal static void DestroyScenes(ICollection<string> scenes)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null && go.m_scene != null && scenes.Contains(go.m_scene)) DestroyNow(go);
            }
            s_gameObjects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
        }
    }
}
