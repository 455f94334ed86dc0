// Stand-in for the Unity player's frame loop. Not a Unity API: the host (example, tests) calls
// Engine.Step to run one frame with a fixed Time.deltaTime, registers scene loaders for
// Application.LoadLevel and calls Engine.Reset between runs. Message methods (Awake, Start,
// Update, ...) are found by name with reflection, public or private, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Pending
        {
            public MonoBehaviour m_owner;
            public string m_method;
            public float m_time;

            public Pending(MonoBehaviour owner, string method, float time)
            {
                m_owner = owner;
                m_method = method;
                m_time = time;
            }
        }

        internal static readonly List<GameObject> s_roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Pending> s_invokes = new List<Pending>();
        static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static string s_pendingLevel;
        static bool s_inFrame;

        /// <summary>Seconds a frame lasts before Time.timeScale.</summary>
        public static float FrameTime = 1f / 30f;

        /// <summary>Exceptions thrown by the game's message methods, logged as Unity does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        /// <summary>Registers what loading the scene of that name builds.</summary>
        public static void RegisterScene(string name, Action loader)
        {
            s_scenes[name] = loader;
        }

        /// <summary>Destroys every object and clears time, input and the loop's state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_roots.ToArray())
                DestroyNow(go);
            s_roots.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_scenes.Clear();
            s_pendingLevel = null;
            Errors.Clear();
            Resources.Clear();
            Time.time = 0f;
            Time.timeScale = 1f;
            Input.Clear();
            Application.loadedLevelName = "";
        }

        /// <summary>Runs frames.</summary>
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        static void Frame()
        {
            s_inFrame = true;
            // Every frame lasts exactly FrameTime scaled by Time.timeScale, not the measured real
            // time Unity uses; at the default 1/30 s and a timeScale of 0.5, each Step adds about
            // 0.0167 s to Time.time.
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            try
            {
                foreach (MonoBehaviour b in Live())
                    if (!b.m_started)
                    {
                        b.m_started = true;
                        Call(b, "Start");
                    }
                // FixedUpdate runs exactly once each frame, with the same Time.deltaTime as
                // Update, whereas Unity runs it zero or more times per frame on its own fixed time
                // step.
                foreach (MonoBehaviour b in Live())
                    Call(b, "FixedUpdate");
                foreach (MonoBehaviour b in Live())
                    if (b.m_started)
                        Call(b, "Update");
                RunInvokes();
                RunCoroutines();
                foreach (MonoBehaviour b in Live())
                    Call(b, "LateUpdate");
                foreach (MonoBehaviour b in Live())
                    Call(b, "OnGUI");
                RunDestroys();
            }
            finally
            {
                s_inFrame = false;
                Input.EndFrame();
            }
            if (s_pendingLevel != null)
                LoadNow();
        }

        static List<MonoBehaviour> Live()
        {
            return s_behaviours.Where(b => !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy).ToList();
        }

        // ---------------------------------------------------------------- messages

        static MethodInfo Method(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && found == null && t != typeof(Component); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            s_methods[key] = found;
            return found;
        }

        /// <summary>Calls a message method if the component has it; a coroutine result is started.</summary>
        internal static object Call(Component c, string name)
        {
            return Invoke(c, name, null, false);
        }

        internal static object Invoke(Component c, string name, object value, bool hasValue)
        {
            MethodInfo m = Method(c.GetType(), name);
            if (m == null || c.m_destroyed)
                return null;
            object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { hasValue ? value : null };
            try
            {
                object result = m.Invoke(c, args);
                if (result is IEnumerator && c is MonoBehaviour && name != "StartCoroutine")
                {
                    StartCoroutine((MonoBehaviour)c, (IEnumerator)result);
                    return result;
                }
                return result;
            }
            catch (TargetInvocationException e)
            {
                Errors.Add(e.InnerException);
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Send(GameObject go, string name, object value, bool hasValue)
        {
            if (!go.activeInHierarchy)
                return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour)
                    Invoke(c, name, value, hasValue);
        }

        // ---------------------------------------------------------------- lifecycle

        internal static void Added(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null || c.gameObject.m_asset)
                return;
            s_behaviours.Add(b);
            if (c.gameObject.activeInHierarchy)
                Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.m_destroyed && b.gameObject.activeInHierarchy)
                Call(b, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to the object's part of the hierarchy that changed.</summary>
        internal static void Activate(GameObject go, bool active)
        {
            if (go.m_asset)
                return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null || b.m_destroyed)
                    continue;
                if (active)
                    Wake(b);
                else if (b.enabled && b.m_awoken)
                    Call(b, "OnDisable");
            }
            if (!active)
                s_coroutines.RemoveAll(r => r.m_owner.gameObject == go);
            foreach (Transform child in go.transform.m_children.ToArray())
                if (child.gameObject.m_activeSelf)
                    Activate(child.gameObject, active);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null))
                return;
            s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
            // Outside Step, a destroy with no delay takes effect at once, whereas Unity always
            // waits until the end of the current frame before removing the object.
            if (!s_inFrame && t <= 0f)
                RunDestroys();
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> d in s_destroys.ToArray())
                if (d.Value <= Time.time + 1e-6f)
                {
                    s_destroys.Remove(d);
                    DestroyNow(d.Key);
                }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component c = obj as Component;
                // Destroying a Transform is silently ignored here, while Unity logs an error
                // saying that a transform cannot be destroyed.
                if (c is Transform)
                    return;
                if (c != null)
                {
                    End(c);
                    c.gameObject.m_components.Remove(c);
                }
                obj.m_destroyed = true;
                return;
            }
            foreach (Transform child in go.transform.m_children.ToArray())
                DestroyNow(child.gameObject);
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour && active && ((MonoBehaviour)c).enabled && ((MonoBehaviour)c).m_awoken)
                    Call(c, "OnDisable");
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour && ((MonoBehaviour)c).m_awoken)
                    Call(c, "OnDestroy");
                c.m_destroyed = true;
                if (c is MonoBehaviour)
                    Forget((MonoBehaviour)c);
            }
            go.transform.SetParentRaw(null);
            s_roots.Remove(go);
            go.m_destroyed = true;
        }

        static void End(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b == null)
                return;
            if (b.enabled && b.m_awoken && b.gameObject.activeInHierarchy)
                Call(b, "OnDisable");
            if (b.m_awoken)
                Call(b, "OnDestroy");
            Forget(b);
        }

        static void Forget(MonoBehaviour b)
        {
            s_behaviours.Remove(b);
            s_coroutines.RemoveAll(r => r.m_owner == b);
            s_invokes.RemoveAll(p => p.m_owner == b);
        }

        // ---------------------------------------------------------------- coroutines and invokes

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine);
            if (routine == null)
            {
                co.m_done = true;
                return co;
            }
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
                if (s_coroutines.Contains(co) && co.Ready())
                    Advance(co);
        }

        static void Advance(Coroutine co)
        {
            co.m_wait = null;
            while (co.m_stack.Count > 0)
            {
                IEnumerator top = co.m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Errors.Add(e);
                    Debug.LogException(e);
                    more = false;
                    co.m_stack.Clear();
                    break;
                }
                if (!more)
                {
                    co.m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator)
                {
                    co.m_stack.Push((IEnumerator)current);
                    continue;
                }
                co.m_wait = current;
                if (current is WaitForSeconds)
                    ((WaitForSeconds)current).m_until = Time.time + ((WaitForSeconds)current).m_seconds;
                return;
            }
            co.m_done = true;
            s_coroutines.Remove(co);
        }

        static void RunInvokes()
        {
            foreach (Pending p in s_invokes.ToArray())
                if (p.m_time <= Time.time + 1e-6f && s_invokes.Remove(p))
                    Call(p.m_owner, p.m_method);
        }

        // ---------------------------------------------------------------- the blank scene

        internal static IEnumerable<GameObject> All()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in s_roots.ToArray())
                Walk(root, all);
            return all;
        }

        static void Walk(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.m_children)
                Walk(child.gameObject, all);
        }

        internal static Transform Placeholder(string name, Transform parent)
        {
            GameObject go = new GameObject(name, true, false);
            if (parent != null)
                go.transform.SetParentRaw(parent);
            return go.transform;
        }

        internal static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            // Matching ignores whether an object is active, so inactive objects are found too,
            // whereas Unity's GameObject.Find returns only active ones.
            foreach (GameObject go in All())
                if (Matches(go.transform, parts, parts.Length - 1))
                    return go;
            Transform root = s_roots.Where(g => g.name == parts[0] && !g.m_destroyed).Select(g => g.transform).FirstOrDefault();
            if (root == null || parts.Length == 1)
                return null;
            return root.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
        }

        static bool Matches(Transform t, string[] parts, int index)
        {
            if (t == null || t.name != parts[index] || t.m_destroyed)
                return false;
            return index == 0 ? true : Matches(t.parent, parts, index - 1);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, parent, map);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component && !(pair.Key is Transform))
                    CopyFields((Component)pair.Key, (Component)pair.Value, map);
            if (copy.activeInHierarchy)
                Activate(copy, true);
            return copy;
        }

        static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(original.name, original.m_placeholder, false);
            copy.m_activeSelf = original.m_activeSelf;
            copy.layer = original.layer;
            copy.tag = original.tag;
            if (parent != null)
                copy.transform.SetParentRaw(parent);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localEulerAngles = original.transform.localEulerAngles;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.m_components)
            {
                if (c is Transform || c.m_destroyed)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                map[c] = cc;
                if (cc is MonoBehaviour)
                    s_behaviours.Add((MonoBehaviour)cc);
            }
            foreach (Transform child in original.transform.m_children.ToArray())
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field of a stub type and every public field of a game type is copied,
                    // but a private field marked SerializeField is not, although Unity's
                    // Instantiate copies it.
                    if (!(stub || f.IsPublic) || f.Name == "m_awoken" || f.Name == "m_started")
                        continue;
                    object value = f.GetValue(from);
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped))
                        value = mapped;
                    else if ((value is IList || value is IDictionary) && !(value is Array))
                        value = Activator.CreateInstance(value.GetType(), value);
                    else if (value is Array && typeof(Object).IsAssignableFrom(value.GetType().GetElementType()))
                    {
                        Array array = (Array)((Array)value).Clone();
                        for (int i = 0; i < array.Length; i++)
                            if (array.GetValue(i) is Object && map.TryGetValue((Object)array.GetValue(i), out mapped))
                                array.SetValue(mapped, i);
                        value = array;
                    }
                    f.SetValue(to, value);
                }
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void LoadLevel(string name)
        {
            s_pendingLevel = name;
            if (!s_inFrame)
                LoadNow();
        }

        static void LoadNow()
        {
            string name = s_pendingLevel;
            s_pendingLevel = null;
            // Every root that is not kept is destroyed before the loader is looked up, so an
            // unregistered name leaves an empty scene and a warning; Unity logs an error and keeps
            // the current scene when a level cannot be loaded.
            foreach (GameObject go in s_roots.ToArray())
                if (!go.m_keep)
                    DestroyNow(go);
            Application.loadedLevelName = name;
            Action loader;
            if (s_scenes.TryGetValue(name, out loader))
                loader();
            else
                Debug.LogWarning("No scene registered as " + name);
            // OnLevelWasLoaded reaches only objects under kept roots, always with level 0, whereas
            // Unity also sends it to the newly loaded scene's objects and passes the real level
            // index.
            foreach (GameObject go in All().ToArray())
                if (go.transform.root.gameObject.m_keep)
                    Send(go, "OnLevelWasLoaded", 0, true);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            if (routine != null)
                m_stack.Push(routine);
        }

        internal bool Ready()
        {
            if (m_wait is WaitForSeconds)
                return Time.time + 1e-6f >= ((WaitForSeconds)m_wait).m_until;
            if (m_wait is WWW)
                return ((WWW)m_wait).isDone;
            if (m_wait is Coroutine)
                return ((Coroutine)m_wait).m_done;
            // Any other yielded value, null included, resumes on the next frame's coroutine pass,
            // so instructions that Unity resumes at the end of the frame or after a fixed update
            // are not told apart here.
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        internal float m_until;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }
}
