// Stand-in for Unity's player loop: a host runs frames with a given step. Each frame: Start for new
// components, FixedUpdate per fixed step, Update, coroutines and Invokes, the animators, LateUpdate, end-of-frame
// coroutines, then the destroys that are due. Life-cycle methods are found by reflection (any
// visibility, nearest declaration in the class chain) and called as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const double Epsilon = 1e-5;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static readonly List<Behaviour> startQueue = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, MethodInfo method, double due, int frame)> invokes =
            new List<(MonoBehaviour, MethodInfo, double, int)>();
        static readonly List<(Object obj, double due)> delayedDestroys = new List<(Object, double)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool inFrame;
        static int fixedSteps;

        /// <summary>Runs one frame whose unscaled step is deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            if (inFrame) throw new InvalidOperationException("RunFrame called from inside a frame.");
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.step = deltaTime;
                // The clock always advances by the full step here, with no upper limit. Unity
                // clamps a frame's delta time to Time.maximumDeltaTime, and that clamp also limits
                // how many fixed steps the loop below catches up in one frame.
                Time.scaledTime += deltaTime * Time.timeScale;
                Time.realTime += deltaTime;
                RunStarts();
                while (Time.fixedDeltaTime > 0f && Time.fixedTime + Time.fixedDeltaTime <= Time.scaledTime + Epsilon)
                {
                    Time.fixedTime += Time.fixedDeltaTime;
                    fixedSteps++;
                    Time.inFixedUpdate = true;
                    try
                    {
                        RunStarts();
                        CallAll("FixedUpdate");
                        Resume(c => c.wait == Coroutine.Wait.FixedUpdate && c.resumeFrame <= fixedSteps);
                    }
                    finally
                    {
                        Time.inFixedUpdate = false;
                    }
                }
                RunStarts();
                CallAll("Update");
                Resume(c => c.resumeFrame <= Time.frameCount && (c.wait == Coroutine.Wait.Frame
                    || c.wait == Coroutine.Wait.Seconds && Time.scaledTime + Epsilon >= c.resumeTime
                    || c.wait == Coroutine.Wait.Realtime && Time.realTime + Epsilon >= c.resumeTime));
                RunInvokes();
                foreach (Behaviour b in behaviours.ToArray())
                {
                    if (b is Animator animator && b.enabledSeen && !b.destroyed) Animate(animator);
                }
                CallAll("LateUpdate");
                Resume(c => c.wait == Coroutine.Wait.EndOfFrame && c.resumeFrame <= Time.frameCount);
                for (int i = 0; i < delayedDestroys.Count; i++)
                {
                    if (Time.scaledTime + Epsilon >= delayedDestroys[i].due)
                    {
                        pendingDestroys.Add(delayedDestroys[i].obj);
                        delayedDestroys.RemoveAt(i--);
                    }
                }
                for (int i = 0; i < pendingDestroys.Count; i++) DestroyNow(pendingDestroys[i]);
                pendingDestroys.Clear();
                Compact();
            }
            finally
            {
                inFrame = false;
            }
        }

        public static void RunFrames(int count, float deltaTime)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        /// <summary>Destroys every live object, forgets registered resources and sets the clock back to 0.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parent is null) DestroyNow(go);
            }
            foreach (GameObject go in objects.ToArray()) DestroyNow(go);
            foreach (ScriptableObject so in scriptables.ToArray()) DestroyNow(so);
            objects.Clear();
            behaviours.Clear();
            scriptables.Clear();
            startQueue.Clear();
            coroutines.Clear();
            invokes.Clear();
            delayedDestroys.Clear();
            pendingDestroys.Clear();
            inFrame = false;
            fixedSteps = 0;
            Time.Reset();
            Resources.Clear();
        }

        // ---- objects and their activation ----

        internal static void Register(GameObject go)
        {
            go.live = true;
            objects.Add(go);
            foreach (Component c in go.components)
            {
                if (c is Behaviour b) behaviours.Add(b);
            }
            foreach (Transform child in go.transform.children) Register(child.gameObject);
        }

        internal static void Created(ScriptableObject so)
        {
            scriptables.Add(so);
            Send(so, "Awake");
            Send(so, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is not Behaviour b) return;
            behaviours.Add(b);
            if (b.gameObject.activeSeen) Activate(b);
        }

        /// <summary>After SetActive or SetParent: runs Awake/OnEnable or OnDisable where activeInHierarchy changed.</summary>
        internal static void RefreshActive(GameObject go)
        {
            if (!go.live || go.destroyed) return;
            bool now = go.activeInHierarchy;
            if (now != go.activeSeen)
            {
                go.activeSeen = now;
                foreach (Component c in go.components.ToArray())
                {
                    if (go.activeSeen != now || go.destroyed) break;
                    if (c is Behaviour b)
                    {
                        if (now) Activate(b);
                        else Disable(b, true);
                    }
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) RefreshActive(child.gameObject);
        }

        /// <summary>After Behaviour.enabled changed.</summary>
        internal static void RefreshEnabled(Behaviour b)
        {
            if (b.destroyed || b.gameObject is null || !b.gameObject.activeSeen) return;
            if (b.enabledFlag) Activate(b);
            else Disable(b, false);
        }

        static void Activate(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
                if (b.destroyed || !b.gameObject.activeSeen) return;
            }
            if (b.enabledFlag && !b.enabledSeen)
            {
                b.enabledSeen = true;
                Send(b, "OnEnable");
                if (!b.started && !b.startQueued)
                {
                    b.startQueued = true;
                    startQueue.Add(b);
                }
            }
        }

        static void Disable(Behaviour b, bool objectDeactivated)
        {
            if (objectDeactivated && b is MonoBehaviour mb) StopCoroutines(mb);
            if (!b.enabledSeen) return;
            b.enabledSeen = false;
            Send(b, "OnDisable");
        }

        // ---- destroying ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) delayedDestroys.Add((obj, Time.scaledTime + t));
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }

        /// <summary>OnDisable, then OnDestroy (for what was awake), then the object and its children are gone.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                List<GameObject> tree = new List<GameObject>();
                Collect(go.transform, tree);
                foreach (GameObject g in tree)
                {
                    g.activeSeen = false;
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is Behaviour b) Disable(b, true);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        if (c is Behaviour b && b.awoken && !b.destroyed) Send(b, "OnDestroy");
                    }
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                go.transform.AttachTo(null);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b, true);
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Send(obj, "OnDisable");
                    Send(obj, "OnDestroy");
                }
                obj.destroyed = true;
            }
        }

        static void Collect(Transform t, List<GameObject> tree)
        {
            tree.Add(t.gameObject);
            foreach (Transform child in t.children) Collect(child, tree);
        }

        static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            scriptables.RemoveAll(s => s.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // ---- messages ----

        /// <summary>The parameterless method of this name nearest to type in its class chain, below the engine's classes.</summary>
        static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        static void Send(Object target, string message) => Call(target, Find(target.GetType(), message));

        static void Call(Object target, MethodInfo method)
        {
            if (method == null) return;
            try
            {
                if (method.Invoke(target, null) is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>The animation step, after Update: the animator's states advance and raise their events.</summary>
        static void Animate(Animator animator)
        {
            try
            {
                animator.Update(Time.deltaTime);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        static void RunStarts()
        {
            for (int i = 0; i < startQueue.Count; i++)
            {
                Behaviour b = startQueue[i];
                b.startQueued = false;
                if (b.destroyed || b.started || !b.enabledSeen) continue;
                b.started = true;
                Send(b, "Start");
            }
            startQueue.Clear();
        }

        static void CallAll(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.started && b.enabledSeen && !b.destroyed) Call(b, Find(b.GetType(), message));
            }
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (ReferenceEquals(c.owner, owner)) c.Stop();
            }
        }

        static void Resume(Predicate<Coroutine> due)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && due(c)) Step(c);
            }
        }

        /// <summary>Runs the coroutine until it yields something to wait for, or ends.</summary>
        static void Step(Coroutine c)
        {
            c.wait = Coroutine.Wait.None;
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    c.done = true;
                    foreach (Coroutine waiter in c.waiters.ToArray())
                    {
                        if (!waiter.done && waiter.wait == Coroutine.Wait.Routine) Step(waiter);
                    }
                    c.waiters.Clear();
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Stop();
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                c.resumeFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case Coroutine inner:
                        if (inner.done) continue;
                        inner.waiters.Add(c);
                        c.wait = Coroutine.Wait.Routine;
                        return;
                    case WaitForSeconds w:
                        c.wait = Coroutine.Wait.Seconds;
                        c.resumeTime = Time.scaledTime + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        c.wait = Coroutine.Wait.Realtime;
                        c.resumeTime = Time.realTime + w.seconds;
                        return;
                    case WaitForEndOfFrame:
                        c.wait = Coroutine.Wait.EndOfFrame;
                        if (inFrame) c.resumeFrame = Time.frameCount;
                        return;
                    case WaitForFixedUpdate:
                        c.wait = Coroutine.Wait.FixedUpdate;
                        c.resumeFrame = fixedSteps + 1;
                        return;
                    default:
                        c.wait = Coroutine.Wait.Frame;
                        return;
                }
            }
        }

        internal static void Invoke(MonoBehaviour owner, string methodName, float time)
        {
            MethodInfo method = Find(owner.GetType(), methodName);
            if (method == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            invokes.Add((owner, method, Time.scaledTime + time, Time.frameCount + 1));
        }

        static void RunInvokes()
        {
            for (int i = 0; i < invokes.Count; i++)
            {
                var (owner, method, due, frame) = invokes[i];
                if (owner.destroyed)
                {
                    invokes.RemoveAt(i--);
                }
                else if (frame <= Time.frameCount && Time.scaledTime + Epsilon >= due)
                {
                    invokes.RemoveAt(i--);
                    Call(owner, method);
                }
            }
        }
    }
}
