// Stand-in for the Unity engine: the player loop (frames, life-cycle messages, coroutines, Invoke, scene loads) and
// the small host API (not Unity's own) that the host program and the tests use to run frames and give input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly this long before time scaling, so game time always moves in
        /// equal steps. In Unity, Time.deltaTime follows the real frame rate.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> _roots = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();
        private static List<Component> _building;
        private static string _pendingScene;
        internal static float _time, _fixedTime, _deltaTime;
        internal static Vector3 _mouse;
        internal static bool _mouseHeld, _mouseDown, _mouseUp;
        private static bool _pressQueued, _releaseQueued;

        /// <summary>The scene last loaded.</summary>
        public static string ActiveScene { get; private set; } = "";

        /// <summary>Registers the builder of a scene: it creates the scene's root objects.</summary>
        public static void RegisterScene(string name, Action builder) { _scenes[name] = builder; }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            if (_pendingScene != null) LoadPendingScene();
            _deltaTime = FrameTime * Time.timeScale;
            _time += _deltaTime;
            _mouseDown = _pressQueued; _mouseUp = _releaseQueued;
            _pressQueued = _releaseQueued = false;
            if (_mouseDown) _mouseHeld = true;
            if (_mouseUp) _mouseHeld = false;

            foreach (MonoBehaviour b in Live())
            {
                if (!b._started && b.isActiveAndEnabled && !b._destroyed)
                {
                    b._started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator e) StartCoroutine(b, e);
                }
            }
            while (_fixedTime + Time.fixedDeltaTime <= _time + 1e-6f)
            {
                _fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
            }
            // A press sends only OnMouseDown. Unlike Unity, no OnMouseUp, OnMouseDrag,
            // OnMouseEnter, OnMouseExit or OnMouseOver message is ever sent.
            if (_mouseDown) MouseDownOnColliders();
            Broadcast("Update");
            ResumeCoroutines(false);
            RunInvokes();
            Broadcast("LateUpdate");
            ResumeCoroutines(true);
            ProcessDestroyQueue();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.CeilToInt(seconds / FrameTime - 1e-3f);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Moves the mouse to a screen position (screen maps 1:1 to world).</summary>
        public static void MoveMouse(Vector2 position) { _mouse = position; }

        /// <summary>Presses the left button at a position at the next frame, releases it at the frame after.</summary>
        public static void Click(Vector2 position)
        {
            Press(position);
            Release();
        }

        /// <summary>Presses the left button at a position at the next frame; it stays held until Release.</summary>
        public static void Press(Vector2 position)
        {
            _mouse = position;
            _pressQueued = true;
            Frame();
        }

        /// <summary>Releases the left button where the mouse is, at the next frame.</summary>
        public static void Release()
        {
            _releaseQueued = true;
            Frame();
        }

        /// <summary>Presses the left button at one position, moves it to another 0.1 unit a frame, holds it there for
        /// the given seconds and releases it.</summary>
        public static void Drag(Vector2 from, Vector2 to, float seconds = 0.5f)
        {
            Press(from);
            int steps = Mathf.CeilToInt(((Vector3)(to - from)).magnitude / 0.1f);
            for (int i = 1; i <= steps; i++)
            {
                _mouse = from + (to - from) * ((float)i / steps);
                Frame();
            }
            Run(seconds);
            Release();
        }

        /// <summary>Clicks a UI button as a user would: only an active, interactable button reacts.</summary>
        public static bool Click(UI.Button button)
        {
            if (button == null || !button.isActiveAndEnabled || !button.interactable) return false;
            button.onClick.Invoke();
            return true;
        }

        /// <summary>Adds a component as a scene builder does: the builder sets what it needs, then still-null
        /// serialized engine-typed fields get blank objects.</summary>
        public static T Add<T>(GameObject g, Action<T> setup = null) where T : Component
        {
            T c = g.AddComponent<T>();
            if (setup != null) setup(c);
            Blank.Fill(c);
            return c;
        }

        /// <summary>Destroys every object and forgets all frame state (between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in _roots.ToArray()) DestroyNow(g);
            _coroutines.Clear(); _invokes.Clear(); _destroyQueue.Clear(); _behaviours.Clear();
            _pendingScene = null;
            _time = _fixedTime = 0f;
            ActiveScene = "";
            _mouseHeld = _mouseDown = _mouseUp = _pressQueued = _releaseQueued = false;
            _mouse = Vector3.zero;
            Time.timeScale = 1f;
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            if (!_scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            _pendingScene = name;
        }

        private static void LoadPendingScene()
        {
            string name = _pendingScene;
            _pendingScene = null;
            foreach (GameObject g in _roots.ToArray()) if (!g._dontDestroy) DestroyNow(g);
            ActiveScene = name;
            Build(_scenes[name]);
        }

        /// <summary>Runs a builder; Awake and OnEnable come once the whole scene stands.</summary>
        public static void Build(Action builder)
        {
            if (_building != null) { builder(); return; }
            _building = new List<Component>();
            try { builder(); }
            finally
            {
                List<Component> built = _building;
                _building = null;
                foreach (Component c in built) if (!c._destroyed && c.gameObject.activeInHierarchy) Wake(c);
            }
        }

        // ---- objects and life cycle ----
        internal static void Register(GameObject g) { _roots.Add(g); }
        internal static void Root(GameObject g) { if (!_roots.Contains(g)) _roots.Add(g); }
        internal static void Unroot(GameObject g) { _roots.Remove(g); }
        internal static int RootIndex(GameObject g) { return _roots.IndexOf(g); }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var stack = new Stack<Transform>();
            foreach (GameObject r in _roots.ToArray())
            {
                stack.Push(r.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    if (t.gameObject._destroyed) continue;
                    yield return t.gameObject;
                    for (int i = t._children.Count - 1; i >= 0; i--) stack.Push(t._children[i]);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.transform.root.gameObject._isAsset) return;
            if (c is MonoBehaviour b) _behaviours.Add(b);
            if (_building != null) { _building.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Wake(c);
        }

        private static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b) || b._destroyed) return;
            if (!b._awoken) { b._awoken = true; Call(b, "Awake"); }
            if (b.enabled && !b._onEnabled && b.gameObject.activeInHierarchy) { b._onEnabled = true; Call(b, "OnEnable"); }
        }

        private static void Sleep(MonoBehaviour b)
        {
            if (b._onEnabled) { b._onEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void ActivationChanged(GameObject g, bool nowActive)
        {
            var subtree = new List<GameObject>();
            Subtree(g, subtree);
            foreach (GameObject o in subtree)
            {
                foreach (Component c in o._components.ToArray())
                {
                    if (!(c is MonoBehaviour b)) continue;
                    if (nowActive) { if (_building == null) Wake(b); }
                    else { Sleep(b); StopCoroutine(b, null); }
                }
            }
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b) || !b.gameObject.activeInHierarchy || !b._awoken) return;
            if (b.enabled) Wake(b); else Sleep(b);
        }

        private static void Subtree(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.transform._children.ToArray()) Subtree(c.gameObject, list);
        }

        internal static void ScheduleDestroy(Object obj, float delay) { _destroyQueue.Add(new KeyValuePair<Object, float>(obj, _time + delay)); }

        private static void ProcessDestroyQueue()
        {
            foreach (var pair in _destroyQueue.ToArray())
            {
                if (pair.Value > _time + 1e-6f) continue;
                _destroyQueue.Remove(pair);
                if (pair.Key != null) DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject g)
            {
                var subtree = new List<GameObject>();
                Subtree(g, subtree);
                foreach (GameObject o in subtree) foreach (Component c in o._components.ToArray()) DestroyComponent(c);
                if (g.transform._parent != null) g.transform._parent._children.Remove(g.transform);
                _roots.Remove(g);
                foreach (GameObject o in subtree) o._destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c) { DestroyComponent(c); c.gameObject._components.Remove(c); }
            else obj._destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour b)
            {
                Sleep(b);
                StopCoroutine(b, null);
                CancelInvoke(b, null);
                if (b._awoken) Call(b, "OnDestroy");
                _behaviours.Remove(b);
            }
            c._destroyed = true;
        }

        // ---- messages ----
        private static List<MonoBehaviour> Live()
        {
            _behaviours.RemoveAll(b => b._destroyed);
            return new List<MonoBehaviour>(_behaviours);
        }

        private static void Broadcast(string message)
        {
            foreach (MonoBehaviour b in Live())
                if (!b._destroyed && b._started && b.isActiveAndEnabled) Call(b, message);
        }

        /// <summary>Calls a method by name as Unity's messages do (private methods too, argument optional).</summary>
        internal static object Call(Component c, string method) { object r; TryCall(c, method, null, false, out r); return r; }
        internal static bool Call(Component c, string method, object arg) { object r; return TryCall(c, method, arg, true, out r); }

        private static bool TryCall(Component c, string method, object arg, bool hasArg, out object result)
        {
            result = null;
            MethodInfo m = Find(c.GetType(), method);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { hasArg ? arg : (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) };
            try { result = m.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        private static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "::" + name;
            MethodInfo found;
            if (_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1) { found = m; break; }
            _methods[key] = found;
            return found;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object which)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._owner != owner) continue;
                if (which == null || which == co || which == co._root) { co._done = true; _coroutines.Remove(co); }
            }
        }

        private static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in _coroutines.ToArray())
            {
                if (co._done) continue;
                object w = co._waitingFor;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (w is WaitForSeconds s) ready = _time + 1e-6f >= co._resumeAt;
                else if (w is Coroutine other) ready = other._done;
                else if (w is AsyncOperation op) ready = op.isDone;
                else ready = true;
                if (ready) Step(co);
            }
        }

        private static void Step(Coroutine co)
        {
            while (!co._done)
            {
                IEnumerator top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co._stack.Clear(); }
                if (co._done) return;
                if (!more)
                {
                    if (co._stack.Count > 0) co._stack.Pop();
                    if (co._stack.Count == 0) { co._done = true; _coroutines.Remove(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co._stack.Push(nested); continue; }
                co._waitingFor = y;
                if (y is WaitForSeconds s) co._resumeAt = _time + s._seconds;
                return;
            }
        }

        // ---- Invoke ----
        private class Invocation { public MonoBehaviour Owner; public string Method; public float At, Repeat; }

        internal static void Invoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            _invokes.Add(new Invocation { Owner = owner, Method = method, At = _time + delay, Repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { _invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method)); }
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return _invokes.Exists(i => i.Owner == owner && i.Method == method); }

        private static void RunInvokes()
        {
            foreach (Invocation i in _invokes.ToArray())
            {
                if (i.At > _time + 1e-6f || !_invokes.Contains(i)) continue;
                if (i.Repeat > 0) i.At += i.Repeat; else _invokes.Remove(i);
                if (i.Owner != null && i.Owner.isActiveAndEnabled) Call(i.Owner, i.Method);
            }
        }

        // ---- mouse on colliders: OnMouseDown goes to the front-most collider under the mouse ----
        private static void MouseDownOnColliders()
        {
            RaycastHit2D[] hits = Physics2D.LinecastAll(Camera.main == null ? _mouse : Camera.main.ScreenToWorldPoint(_mouse), _mouse);
            Collider2D front = null;
            int order = int.MinValue;
            foreach (RaycastHit2D h in hits)
            {
                SpriteRenderer r = h.collider.GetComponent<SpriteRenderer>();
                int o = r == null ? 0 : r.sortingOrder;
                if (o >= order) { order = o; front = h.collider; }
            }
            if (front != null) front.gameObject.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
        }
    }

    // Blank objects for a builder-made component's empty serialized fields, and for placeholder prefabs.
    internal static class Blank
    {
        internal static GameObject Child(GameObject parent, string name)
        {
            var g = new GameObject(name);
            g._placeholder = parent._placeholder;
            g.transform.SetParent(parent.transform, false);
            return g;
        }

        internal static void Fill(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Cloner.Serialized(f) || f.GetValue(c) != null && !(f.GetValue(c) is Object o && o == null)) continue;
                    object blank = Make(f.FieldType, f.Name, c.gameObject);
                    if (blank != null) f.SetValue(c, blank);
                }
            }
        }

        private static object Make(Type type, string name, GameObject owner)
        {
            if (type == typeof(string)) return "";
            bool engineType = type.Assembly == typeof(Engine).Assembly;
            if (type == typeof(GameObject)) return Child(owner, name);
            if (typeof(Transform).IsAssignableFrom(type)) return Child(owner, name).transform;
            if (typeof(Component).IsAssignableFrom(type) && engineType && !type.IsAbstract)
            {
                GameObject g = Child(owner, name);
                if (typeof(UI.Selectable).IsAssignableFrom(type)) g.AddComponent<UI.Image>();
                if (type == typeof(UI.Button)) Child(g, "Text").AddComponent<UI.Text>();
                if (type == typeof(UI.InputField)) ((UI.InputField)g.AddComponent(type)).textComponent = g.AddComponent<UI.Text>();
                return g.GetComponent(type) ?? g.AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type) && engineType && !type.IsAbstract)
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                return asset;
            }
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && (type.IsSerializable || Attribute.IsDefined(type, typeof(SerializableAttribute))) && type.GetConstructor(Type.EmptyTypes) != null)
                return Activator.CreateInstance(type);
            return null;
        }
    }
}

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _waitingFor;
        internal float _resumeAt;
        internal bool _done;
        internal Coroutine(MonoBehaviour owner, IEnumerator root) { _owner = owner; _root = root; _stack.Push(root); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    /// <summary>
    /// A coroutine waiting on this resumes right after LateUpdate of the same frame. No rendering
    /// comes between, whereas Unity resumes it once the frame has been rendered.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unlike Unity's AsyncOperation, this one has no progress, priority, allowSceneActivation
        /// or completed event. It reports done unless stub code sets otherwise.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }
}
