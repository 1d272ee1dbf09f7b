// Stand-in for the Unity engine's object model and player loop: Object, GameObject, Component,
// MonoBehaviour, Transform, the life cycle (Awake, OnEnable, Start, Update, OnDisable, OnDestroy),
// Instantiate, Destroy, Time, Input, Application, PlayerPrefs and SceneManager. The host program
// drives the frames through EngineLoop, as the engine would at 60 frames a second.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute { }

    public class Object
    {
        static int _nextId;
        readonly int _instanceId = ++_nextId;
        internal bool _destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => _instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) { return aNull && bNull; }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o._destroyed;
        public override bool Equals(object o) => o is Object other ? this == other : o == null && _destroyed;
        public override int GetHashCode() => _instanceId;
        public override string ToString() => name;

        /// <summary>Destroys the object at the end of the frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) { return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) { return; }
            while (go.transform.parent != null) { go = go.transform.parent.gameObject; }
            go._dontDestroyOnLoad = true;
        }

        /// <summary>The components of that type on active objects, in the order the objects were made.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in EngineLoop._objects)
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (var c in go._components) { if (c is T t) { list.Add(t); } }
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original, null);
            var t = clone as Transform ?? (clone as GameObject)?.transform ?? (clone as Component).transform;
            t.SetPositionAndRotation(position, rotation);
            return clone;
        }

        /// <summary>
        /// Clones the object's GameObject with its children and components. Serialized fields are
        /// copied, references into the original's tree point into the clone's, lists and arrays are
        /// fresh copies, other fields keep their initial values.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var srcGo = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var clone = CloneTree(srcGo, map, pairs);
            foreach (var (src, dst) in pairs) { CopySerialized(src, dst, map); }
            clone.transform._parent = null;
            if (parent != null) { clone.transform.SetParent(parent, false); }
            if (clone.activeInHierarchy) { EngineLoop.Activate(clone, true); }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            // The clone keeps the original's name as it is, unlike Unity, which appends "(Clone)"
            // to the name of an instantiated object.
            var go = new GameObject(src.name, src.transform is RectTransform ? typeof(RectTransform) : null);
            go.layer = src.layer;
            go._activeSelf = src._activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.CopyFrom(src.transform);
            foreach (var comp in src._components)
            {
                if (comp is Transform || comp._destroyed) { continue; }
                var c = (Component)System.Activator.CreateInstance(comp.GetType(), true);
                c._gameObject = go;
                if (comp is Behaviour b) { ((Behaviour)c)._enabled = b._enabled; }
                go._components.Add(c);
                map[comp] = c;
                pairs.Add((comp, c));
            }
            foreach (var child in src.transform._children)
            {
                var childClone = CloneTree(child.gameObject, map, pairs);
                childClone.transform._parent = go.transform;
                go.transform._children.Add(childClone.transform);
            }
            return go;
        }

        /// <summary>The fields the engine serializes: public or [SerializeField], not delegates.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(System.Type type)
        {
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly
                        && !typeof(System.Delegate).IsAssignableFrom(f.FieldType)) { yield return f; }
                }
            }
        }

        /// <summary>As a scene file gives them: serialized strings, arrays and lists are never null.</summary>
        internal static void DefaultSerialized(Component c)
        {
            foreach (var f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) { continue; }
                if (f.FieldType == typeof(string)) { f.SetValue(c, ""); }
                else if (f.FieldType.IsArray) { f.SetValue(c, System.Array.CreateInstance(f.FieldType.GetElementType(), 0)); }
                else if (f.FieldType.IsGenericType && typeof(IList).IsAssignableFrom(f.FieldType)) { f.SetValue(c, System.Activator.CreateInstance(f.FieldType)); }
            }
        }

        static void CopySerialized(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(src.GetType())) { f.SetValue(dst, MapValue(f.GetValue(src), map)); }
        }

        static object MapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) { return map.TryGetValue(o, out var m) ? m : o; }
            if (value is System.Array arr)
            {
                var copy = System.Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { copy.SetValue(MapValue(arr.GetValue(i), map), i); }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)System.Activator.CreateInstance(value.GetType());
                foreach (var item in list) { copy.Add(MapValue(item, map)); }
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject", params System.Type[] components)
        {
            this.name = name;
            bool rect = components != null && System.Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            EngineLoop._objects.Add(this);
            if (components == null) { return; }
            foreach (var type in components)
            {
                if (type != null && !typeof(Transform).IsAssignableFrom(type)) { AddComponent(type); }
            }
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) { return; }
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) { EngineLoop.Activate(this, !was); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            DefaultSerialized(c);
            if (activeInHierarchy && !EngineLoop._building && c is Behaviour b) { EngineLoop.Enable(b); }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (!c._destroyed && c is T t) { return t; }
            }
            return default;
        }

        public Component GetComponent(System.Type type)
        {
            foreach (var c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) { return; }
            foreach (var c in go._components)
            {
                if (!c._destroyed && c is T t) { list.Add(t); }
            }
            foreach (var child in go.transform._children) { Collect(child.gameObject, includeInactive, list); }
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t._parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) { return c; }
            }
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken, _onEnableCalled, _started;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) { return; }
                _enabled = value;
                if (value && gameObject.activeInHierarchy && !EngineLoop._building) { EngineLoop.Enable(this); }
                if (!value) { EngineLoop.Disable(this); }
            }
        }
        public bool isActiveAndEnabled => _enabled && !_destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        /// <summary>
        /// The seconds argument is dropped in this stub, unlike Unity, where a coroutine that
        /// yields this object resumes after that many seconds of scaled time.
        /// </summary>
        public WaitForSeconds(float seconds) { }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Vector3 _localScale = Vector3.one;
        internal Quaternion _localRotation = Quaternion.identity;

        internal virtual void CopyFrom(Transform src)
        {
            _localPosition = src._localPosition;
            _localScale = src._localScale;
            _localRotation = src._localRotation;
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform GetChild(int index) => _children[index];
        /// <summary>
        /// Only a direct child whose name matches exactly is found here, unlike Unity's
        /// Transform.Find, which also takes a path such as "a/b" to reach deeper children.
        /// </summary>
        public Transform Find(string n) => _children.Find(c => c.name == n);

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, _parent)) { return; }
            bool was = gameObject.activeInHierarchy;
            Vector3 worldPos = position, worldScale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                _localScale = Divide(worldScale, p == null ? Vector3.one : p.lossyScale);
            }
            if (was != gameObject.activeInHierarchy) { EngineLoop.Activate(gameObject, !was); }
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        /// <summary>Rotations are kept per transform and not composed through the parents.</summary>
        public Quaternion rotation { get => _localRotation; set => _localRotation = value; }

        /// <summary>The rotation as degrees from 0 to 360, split as Quaternion.Euler composes them (z, then x, then y).</summary>
        public Vector3 eulerAngles
        {
            get
            {
                var q = _localRotation;
                double x = System.Math.Asin(Mathf.Clamp(-2f * (q.y * q.z - q.w * q.x), -1f, 1f));
                double y = System.Math.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
                double z = System.Math.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
                System.Func<double, float> deg = r => (float)((r * 180.0 / System.Math.PI + 360.0) % 360.0);
                return new Vector3(deg(x), deg(y), deg(z));
            }
        }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        /// <summary>A child's world position goes through its parents' positions and scales.</summary>
        public Vector3 position
        {
            // Parent rotations are not applied, so a child's offset is never turned with its
            // parents, unlike Unity, where the local position is rotated by the parent's world
            // rotation.
            get => _parent == null ? _localPosition : _parent.position + Vector3.Scale(_parent.lossyScale, _localPosition);
            set => _localPosition = _parent == null ? value : Divide(value - _parent.position, _parent.lossyScale);
        }

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// A new RectTransform starts at 1 by 1 here, unlike Unity, where a RectTransform added
        /// with a new GameObject starts at 100 by 100.
        /// </summary>
        public Vector2 sizeDelta = new Vector2(1, 1);

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            sizeDelta = ((RectTransform)src).sizeDelta;
        }
    }

    /// <summary>
    /// The player loop that the host drives: one Step is one frame of 1/60 s.
    /// </summary>
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static bool _building;
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<(float, Object)> _delayedDestroy = new List<(float, Object)>();
        static readonly Dictionary<(System.Type, string), MethodInfo> _methods = new Dictionary<(System.Type, string), MethodInfo>();

        /// <summary>The last exception that a script threw; the engine logs it and goes on.</summary>
        public static System.Exception lastException;

        public static void Step()
        {
            Time.Advance(FrameTime);
            Input.BeginFrame();
            var behaviours = new List<Behaviour>();
            foreach (var go in _objects.ToArray())
            {
                foreach (var c in go._components.ToArray())
                {
                    if (c is MonoBehaviour b) { behaviours.Add(b); }
                }
            }
            foreach (var b in behaviours)
            {
                if (b.isActiveAndEnabled && b._awoken && !b._started)
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            if (Time.deltaTime > 0f) { Physics2D.Step(Time.deltaTime); }
            // Each frame sends only Start and Update; unlike Unity, no FixedUpdate or LateUpdate
            // is ever called, and physics steps once per frame by deltaTime rather than in fixed
            // steps.
            foreach (var b in behaviours)
            {
                if (b.isActiveAndEnabled && b._started) { Send(b, "Update"); }
            }
            try { DG.Tweening.DOTween.Tick(Time.deltaTime, Time.unscaledDeltaTime); }
            catch (System.Exception e) { Log(e); }
            for (int i = _delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (_delayedDestroy[i].Item1 <= Time.time)
                {
                    _pendingDestroy.Add(_delayedDestroy[i].Item2);
                    _delayedDestroy.RemoveAt(i);
                }
            }
            FlushDestroy();
            SceneManagement.SceneManager.LoadPending();
        }

        /// <summary>Runs frames for that many seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)System.Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames; i++) { Step(); }
        }

        /// <summary>Ends the world: every object, tween and pending load is dropped.</summary>
        public static void Reset()
        {
            foreach (var go in _objects) { go._destroyed = true; foreach (var c in go._components) { c._destroyed = true; } }
            _objects.Clear();
            _pendingDestroy.Clear();
            _delayedDestroy.Clear();
            DG.Tweening.DOTween.KillAll();
            Physics2D.ResetContacts();
            SceneManagement.SceneManager.ResetPending();
            Time.timeScale = 1f;
            Input.ReleaseAll();
            lastException = null;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t > 0f) { _delayedDestroy.Add((Time.time + t, obj)); }
            else { _pendingDestroy.Add(obj); }
        }

        internal static void FlushDestroy()
        {
            while (_pendingDestroy.Count > 0)
            {
                var obj = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) { return; }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) { Activate(go, false); }
                DestroyTree(go);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b) { Disable(b); if (b._awoken) { Send(b, "OnDestroy"); } }
                c._destroyed = true;
                c.gameObject._components.Remove(c);
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go._components.ToArray())
            {
                if (c is Behaviour b && b._awoken) { Send(b, "OnDestroy"); }
                c._destroyed = true;
            }
            go._destroyed = true;
            _objects.Remove(go);
            foreach (var child in go.transform._children.ToArray()) { DestroyTree(child.gameObject); }
        }

        /// <summary>
        /// A hierarchy became active or inactive: Awake (once) and OnEnable, or OnDisable, for the
        /// behaviours under it that follow its state.
        /// </summary>
        internal static void Activate(GameObject go, bool active)
        {
            if (_building && active) { return; }
            foreach (var c in go._components.ToArray())
            {
                if (c is Behaviour b && !b._destroyed)
                {
                    if (active) { Enable(b); } else { Disable(b); }
                }
            }
            foreach (var child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf) { Activate(child.gameObject, active); }
            }
        }

        internal static void Enable(Behaviour b)
        {
            if (!b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
            }
            if (b._enabled && !b._onEnableCalled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnableCalled = true;
                Send(b, "OnEnable");
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (b._onEnableCalled)
            {
                b._onEnableCalled = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>After a scene is built: Awake and OnEnable in the order the objects were made.</summary>
        internal static void AwakeBuilt()
        {
            foreach (var go in _objects.ToArray())
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (var c in go._components.ToArray())
                {
                    if (c is Behaviour b && !b._destroyed && go.activeInHierarchy) { Enable(b); }
                }
            }
        }

        internal static void SendMessage(GameObject go, string method, object arg, bool evenInactive = false)
        {
            if (!go.activeInHierarchy && !evenInactive) { return; }
            foreach (var c in go._components.ToArray())
            {
                if (c is MonoBehaviour b && !b._destroyed) { Send(b, method, arg); }
            }
        }

        /// <summary>Calls a life-cycle or message method, found as the engine finds it.</summary>
        internal static void Send(Behaviour b, string method, object arg = null)
        {
            var type = b.GetType();
            if (!_methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && info == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == method && m.GetParameters().Length == (arg == null ? 0 : 1)) { info = m; break; }
                    }
                }
                _methods[(type, method)] = info;
            }
            if (info == null) { return; }
            try { info.Invoke(b, arg == null ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Log(e.InnerException); }
        }

        static void Log(System.Exception e)
        {
            lastException = e;
            System.Console.Error.WriteLine("[exception] " + e);
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }
    }

    public enum KeyCode { None, A, D, W }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _heldLastFrame = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

        /// <summary>The host presses (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) { _held.Add(key); } else { _held.Remove(key); }
        }

        internal static void BeginFrame()
        {
            _down.Clear();
            foreach (var k in _held) { if (!_heldLastFrame.Contains(k)) { _down.Add(k); } }
            _heldLastFrame.Clear();
            _heldLastFrame.UnionWith(_held);
        }

        internal static void ReleaseAll()
        {
            _held.Clear();
            _heldLastFrame.Clear();
            _down.Clear();
        }
    }

    public enum SystemLanguage { English, Korean, Chinese }

    public static class Application
    {
        /// <summary>
        /// Setting this has no effect here, since Step always advances a fixed 1/60 s, unlike
        /// Unity, where the player tries to run at the given rate.
        /// </summary>
        public static int targetFrameRate = -1;
        /// <summary>The device language; the host sets it.</summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;
    }

    public static class Resources
    {
        /// <summary>
        /// It does nothing and returns nothing here, unlike Unity, which unloads assets that
        /// nothing references and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    /// <summary>Saved values, kept in the file that PlayerPrefs.path names.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _path = "playerprefs.txt";

        public static string path
        {
            get => _path;
            set { _path = value; _values = null; }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) { return _values; }
                _values = new Dictionary<string, string>();
                if (System.IO.File.Exists(_path))
                {
                    foreach (var line in System.IO.File.ReadAllLines(_path))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) { _values[line.Substring(0, tab)] = System.Uri.UnescapeDataString(line.Substring(tab + 1)); }
                    }
                }
                return _values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value.ToString();
        /// <summary>
        /// Any stored text that parses as an int is returned, so a key written with SetString("k",
        /// "5") gives 5 here, unlike Unity, where a key stored as a string gives the default from
        /// GetInt.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var s) && int.TryParse(s, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var s) ? s : defaultValue;

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Values) { lines.Add(kv.Key + "\t" + System.Uri.EscapeDataString(kv.Value)); }
            System.IO.File.WriteAllLines(_path, lines);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, System.Action> _builders = new Dictionary<string, System.Action>();
        static string _active = "";
        static string _pending;

        /// <summary>The host registers the code that builds a scene, as the engine reads a scene file.</summary>
        public static void RegisterScene(string name, System.Action build) => _builders[name] = build;

        public static Scene GetActiveScene() => new Scene { name = _active };

        /// <summary>Loads the scene at the end of the frame.</summary>
        public static void LoadScene(string name)
        {
            System.Console.WriteLine("[scene] load " + name);
            _pending = name;
        }

        internal static void ResetPending() => _pending = null;

        internal static void LoadPending()
        {
            if (_pending == null) { return; }
            var name = _pending;
            _pending = null;
            foreach (var go in EngineLoop._objects.ToArray())
            {
                if (go.transform.parent == null && !go._dontDestroyOnLoad) { EngineLoop.DestroyNow(go); }
            }
            _active = name;
            EngineLoop._building = true;
            // An unregistered name throws KeyNotFoundException out of Step after the old scene's
            // roots are already destroyed, unlike Unity, which logs an error and keeps the current
            // scene.
            try { _builders[name](); }
            finally { EngineLoop._building = false; }
            EngineLoop.AwakeBuilt();
        }
    }
}
