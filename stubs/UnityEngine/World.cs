// Stand-in of the Unity engine (not the engine itself): the world of live objects and the frame
// loop that sends the scripts' messages in the engine's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal const float Step = 0.02f;

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Invoke> invokes = new List<Invoke>();
        internal static List<Object> pendingDestroys = new List<Object>();
        internal static bool loading;
        internal static long frame;
        internal static double time;
        internal static string pendingScene;
        // Bumped whenever objects, components or activity change, so lookups can be reused.
        internal static int version;
        static long nextOrder;
        static int scriptsVersion = -1, objectsVersion = -1;
        static List<MonoBehaviour> scripts;
        static List<GameObject> sceneObjects;

        internal class Invoke
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double next;
            internal float rate;
        }

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToList()) DestroyObject(go);
            objects = new List<GameObject>();
            coroutines = new List<Coroutine>();
            invokes = new List<Invoke>();
            pendingDestroys = new List<Object>();
            loading = false;
            frame = 0;
            time = 0;
            pendingScene = null;
        }

        internal static void Register(GameObject go)
        {
            go.order = nextOrder++;
            objects.Add(go);
            version++;
        }

        internal static List<GameObject> SceneObjects()
        {
            if (objectsVersion != version)
            {
                sceneObjects = objects.Where(g => g.Alive && !g.isPrefab).ToList();
                objectsVersion = version;
            }
            return sceneObjects;
        }

        static List<MonoBehaviour> Scripts()
        {
            if (scriptsVersion != version)
            {
                scripts = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                scriptsVersion = version;
            }
            return scripts;
        }

        // ---- messages ----

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name);
                if (found != null) break;
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static void Send(Component target, string message, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) return;
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
        }

        // Messages go only to enabled scripts on active objects.
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                if (mb.Alive && mb.enabled && mb.awoken) Send(mb, message, arg);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb)) { c.Activated(); return; }
            if (mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void Activate(GameObject go)
        {
            version++;
            if (go.isPrefab || loading) return;
            foreach (Component c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb)) c.Activated();
                else if (!mb.awoken) Wake(mb);
                else if (mb.enabled) Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject go)
        {
            version++;
            foreach (Component c in go.components.Where(c => !(c is MonoBehaviour))) c.Deactivated();
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                foreach (Coroutine c in coroutines.Where(c => c.owner == mb)) c.done = true;
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive)
        {
            if (!wasActive && go.activeInHierarchy) foreach (Transform t in go.transform.Hierarchy()) Activate(t.gameObject);
            if (wasActive && !go.activeInHierarchy) foreach (Transform t in go.transform.Hierarchy()) Deactivate(t.gameObject);
        }

        // Runs a scene builder as a scene load does: objects are made and filled first, then woken.
        internal static void Build(Action builder)
        {
            loading = true;
            try { builder(); }
            finally { loading = false; }
            foreach (GameObject go in SceneObjects().Where(g => g.activeInHierarchy).OrderBy(g => g.order))
                foreach (Component c in go.components.ToList()) Wake(c);
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in Scripts().ToArray())
            {
                if (mb.Alive && mb.awoken && mb.enabled && !mb.started && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Scripts().ToArray())
                if (mb.Alive && mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Send(mb, message);
        }

        // ---- the frame ----

        internal static void Frame()
        {
            frame++;
            time = frame * (double)Step;
            Input.BeginFrame();
            RunStarts();
            // FixedUpdate and the physics step run exactly once in every frame, and time grows by
            // the fixed 0.02 per frame, unlike Unity, where frame time varies and FixedUpdate runs
            // as many times per frame as the fixed timestep fits, zero included.
            SendAll("FixedUpdate");
            Physics.Simulate(Step);
            RunStarts();
            SendAll("Update");
            RunInvokes();
            RunCoroutines(false);
            SendAll("LateUpdate");
            foreach (Event e in Input.FrameEvents())
            {
                Event.master.CopyFrom(e);
                SendAll("OnGUI");
            }
            RunCoroutines(true);
            RunDestroys();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                SceneManagement.SceneManager.Load(scene);
            }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext())
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waiting = y;
                c.yieldFrame = frame;
                if (y is WaitForSeconds w) c.resumeTime = time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.waiting)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && time >= c.resumeTime - 1e-6;
                case WaitUntil u: return !endOfFrame && c.yieldFrame < frame && u.predicate();
                case Coroutine other: return !endOfFrame && other.done;
                default: return !endOfFrame && c.yieldFrame < frame;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!c.owner.Alive || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                if (Ready(c, endOfFrame)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (Invoke i in invokes.ToList())
            {
                if (!i.owner.Alive) { invokes.Remove(i); continue; }
                if (time < i.next - 1e-6 || !i.owner.gameObject.activeInHierarchy) continue;
                i.next += i.rate;
                Send(i.owner, i.method);
            }
        }

        // ---- destroys ----

        static void RunDestroys()
        {
            List<Object> list = pendingDestroys;
            pendingDestroys = new List<Object>();
            foreach (Object o in list)
            {
                if (o is GameObject go) DestroyObject(go);
                else if (o is Component c && c.Alive)
                {
                    // A destroyed component gets OnDisable here but never OnDestroy, unlike Unity,
                    // which also sends OnDestroy.
                    if (c is Behaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    version++;
                }
                else o.destroyed = true;
            }
        }

        internal static void DestroyObject(GameObject go)
        {
            // Destroying a GameObject here sends its scripts neither OnDisable nor OnDestroy,
            // unlike Unity, which sends both; the objects are only marked destroyed and dropped
            // from the list.
            if (!go.Alive) return;
            foreach (Transform t in go.transform.Hierarchy().ToList())
            {
                foreach (Component c in t.gameObject.components)
                {
                    foreach (Coroutine co in coroutines.Where(co => co.owner == c)) co.done = true;
                    c.destroyed = true;
                }
                t.gameObject.destroyed = true;
            }
            go.transform.parent?.children.Remove(go.transform);
            objects.RemoveAll(g => g.destroyed);
            version++;
        }
    }
}
