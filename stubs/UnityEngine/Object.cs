// Stand-in for the Unity engine's object model (UnityEngine.CoreModule): objects with Unity's null rule,
// GameObjects with components and a transform tree, MonoBehaviour messages and a frame loop. No renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Every constructed Object, and every component copy made by Instantiate, joins the static
    /// Live list that FindObjectsOfType, Resources and LoadScene search; Destroy only queues an
    /// object until EngineLoop.Frame flushes the queue after Start and Update. A GameObject owns a
    /// component list headed by its Transform, and activation changes walk the transform tree so
    /// that MonoBehaviour.Send delivers Awake, OnEnable and OnDisable, finding each message method
    /// by reflection and caching it per type. Instantiate clones a tree while recording
    /// original-to-copy pairs, points copied fields at the copies, and only then activates the
    /// copy.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private static readonly List<Object> Pending = new List<Object>();
        internal bool destroyed;
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other) || other is null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>Destroys at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed || Pending.Contains(obj)) return;
            Pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            Pending.Remove(obj);
            obj.DestroyNow();
        }

        internal static void FlushDestroys()
        {
            while (Pending.Count > 0)
            {
                var obj = Pending[0];
                Pending.RemoveAt(0);
                if (!obj.destroyed) obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            var index = Live.FindIndex(o => ReferenceEquals(o, this));
            if (index >= 0) Live.RemoveAt(index);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroy = true;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            var map = new Dictionary<Object, Object>();
            var copy = original.CloneTree(map);
            foreach (var pair in map)
                if (pair.Value is Component c) c.RemapReferences(map);
            copy.transform.SetParent(parent, worldPositionStays);
            copy.StartAll();
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live.OfType<T>().Where(o => o is Component c ? c.gameObject.activeInHierarchy : !(o is GameObject g) || g.activeInHierarchy).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is sent to the new instance here, whereas Unity sends both to a
        /// ScriptableObject when it is created.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroy;
        private bool _active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => !destroyed && _active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _active) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) Propagate(activeInHierarchy);
        }

        /// <summary>Sends OnEnable (after a first Awake) or OnDisable through this tree.</summary>
        internal void Propagate(bool active)
        {
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
                if (active) mb.Activate(); else if (mb.enabled) mb.Send("OnDisable");
            foreach (var child in transform.children.ToList())
                if (child.gameObject._active) child.gameObject.Propagate(active);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(GetComponents<T>());
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        internal override void DestroyNow()
        {
            // OnDisable through the whole tree once, then OnDestroy; marked destroyed before the children and
            // components go, so neither hears OnDisable or OnDestroy a second time.
            if (activeInHierarchy) Propagate(false);
            foreach (var mb in components.OfType<MonoBehaviour>().ToList())
                if (mb.awoken) mb.Send("OnDestroy");
            destroyed = true;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var c in components.ToList()) c.DestroyNow();
            transform.parent?.children.Remove(transform);
            base.DestroyNow();
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            { layer = layer, _active = _active };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.CopyFrom(transform);
            foreach (var c in components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var clone = c.CloneFor(copy);
                map[c] = clone;
            }
            foreach (var child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void StartAll()
        {
            if (!activeInHierarchy) return;
            foreach (var mb in components.OfType<MonoBehaviour>().ToList()) mb.Activate();
            foreach (var child in transform.children.ToList()) child.gameObject.StartAll();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (!(this is Transform) && gameObject != null && !gameObject.destroyed)
            {
                if (this is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && gameObject.activeInHierarchy) mb.Send("OnDisable");
                    mb.Send("OnDestroy");
                }
                gameObject.components.Remove(this);
            }
            base.DestroyNow();
        }

        internal Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            Live.Add(copy);
            copy.gameObject = owner;
            if (copy is MonoBehaviour mb) mb.ResetLifecycle();
            foreach (var f in Fields(GetType()))
                if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(this) != null)
                    f.SetValue(copy, Activator.CreateInstance(f.FieldType, true));
            owner.components.Add(copy);
            return copy;
        }

        /// <summary>References into the copied tree point at the copies, as Instantiate does.</summary>
        internal void RemapReferences(Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(GetType()))
                if (f.GetValue(this) is Object o && map.TryGetValue(o, out var copy)) f.SetValue(this, copy);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.Name != "<gameObject>k__BackingField") yield return f;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy && mb.awoken) mb.Send(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken;
        internal bool started;

        internal void ResetLifecycle() { awoken = false; started = false; }

        internal void Activate()
        {
            if (!awoken) { awoken = true; Send("Awake"); }
            if (enabled && !destroyed) Send("OnEnable");
        }

        /// <summary>Calls a Unity message by name, as the engine does; an exception is logged, never thrown.</summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = GetType(); t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Messages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent is null ? this : _parent.root;
        public int childCount => children.Count;
        /// <summary>
        /// A plain stored value, so moving a parent does not move its children and a child's value
        /// is not relative to its parent, unlike Unity, where position is world space derived from
        /// the hierarchy.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// worldPositionStays is ignored and position and rotation keep their stored values, while
        /// Unity adjusts the local values to keep the world pose when it is true.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            if (was != gameObject.activeInHierarchy) gameObject.Propagate(gameObject.activeInHierarchy);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>A child by name, or a path of names separated by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (current is null) return null;
            }
            return current;
        }

        /// <summary>
        /// Only subtracts position and ignores rotation and scale, unlike Unity, which applies the
        /// full inverse of the transform.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal virtual void CopyFrom(Transform other)
        {
            position = other.position;
            localRotation = other.localRotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>The size that the anchors and sizeDelta give inside the parent; a root spans the 1920x1080 canvas.</summary>
        public Rect rect
        {
            get
            {
                var parentSize = parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : new Vector2(1920f, 1080f);
                float w = parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override void CopyFrom(Transform other)
        {
            base.CopyFrom(other);
            if (!(other is RectTransform r)) return;
            anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot;
            anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogException(Exception e) => Console.WriteLine("[Exception] " + e);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>Stand-in only: the engine's player loop, driven by the host one frame at a time.</summary>
    public static class EngineLoop
    {
        /// <summary>Advances time, updates devices and input actions, runs Start/Update, then the pending destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            InputSystem.InputSystem.Update();
            // Only Start and Update are sent here; Unity's player loop also sends FixedUpdate and
            // LateUpdate and runs coroutines.
            foreach (var mb in Object.Live.OfType<MonoBehaviour>().ToList())
            {
                if (mb.destroyed || !mb.enabled || !mb.awoken || !mb.gameObject.activeInHierarchy) continue;
                if (!mb.started) { mb.started = true; mb.Send("Start"); }
                if (!mb.destroyed) mb.Send("Update");
            }
            Object.FlushDestroys();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { name = "InitSceneLaunchOptions" };
        public static event Events.UnityAction<Scene, Scene> activeSceneChanged;
        /// <summary>Loads a new scene: everything that is not DontDestroyOnLoad goes.</summary>
        public static void LoadScene(string name)
        {
            // The old scene's objects are destroyed at once inside this call, whereas Unity
            // completes LoadScene on the next frame; any name is accepted here, where Unity logs
            // an error for a scene that is not in the build.
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent is null && !g.dontDestroy).ToList())
                if (!go.destroyed) Object.DestroyImmediate(go);
            var previous = _active;
            _active = new Scene { name = name };
            activeSceneChanged?.Invoke(previous, _active);
        }
    }
}
