// Stand-in for the Unity engine (UnityEngine): objects, game objects with a transform tree,
// components and behaviours, with the lifecycle that Engine.Frame drives. Only what this
// project calls; there is no renderer, so a transform holds its layout values and nothing more.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public string name { get; set; }

        /// <summary>
        /// Destruction happens at once here, along with the object's children and components. Unity
        /// only marks the object and destroys it after the current frame's Update loop, so it stays
        /// usable until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object) obj != null && !obj._destroyed)
            {
                obj._destroyed = true;
                Live.Remove(obj);
                obj.Destroyed();
            }
        }

        internal virtual void Destroyed()
        {
        }

        /// <summary>
        /// This is empty in this stub, which has no scenes to load. Unity keeps the target alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Live components of the type on active game objects, oldest first.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return Live.OfType<T>().Where(c => c.gameObject.activeInHierarchy).ToArray();
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            var aNull = (object) a == null || a._destroyed;
            var bNull = (object) b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return o != null;
        }

        /// <summary>
        /// Equals compares references only here, so a destroyed object is not equal to null.
        /// Unity's Equals treats a destroyed object as null, just as == does.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform) Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here. Unity also calls OnEnable or OnDisable on the object's
        /// enabled behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            _active = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T) AddComponent(typeof(T));
        }

        /// <summary>
        /// Awake runs here even when the game object is inactive, and OnEnable never runs. Unity
        /// runs Awake at once only for an active game object, followed by OnEnable.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var component = Attach(type);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        private Component Attach(Type type)
        {
            var component = (Component) Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!_active && !includeInactive)
            {
                return;
            }
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        internal override void Destroyed()
        {
            foreach (var child in transform.Children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (var component in Components.ToArray())
            {
                Destroy(component);
            }
            transform.SetParent(null);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal override void Destroyed()
        {
            gameObject.Components.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }
    }

    /// <summary>Layout values only: nothing here lays out or draws.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Engine.Routines.Add(coroutine);
            // As in Unity, the routine runs up to its first yield at once.
            coroutine.Step();
            return coroutine;
        }

        internal override void Destroyed()
        {
            base.Destroyed();
            Call("OnDestroy");
        }

        /// <summary>Calls a message method such as Update, private or not; an exception is logged, as Unity does.</summary>
        internal void Call(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return;
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running routine: yield null waits for a later frame, WaitForEndOfFrame for the end of a frame.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour _owner;
        private readonly IEnumerator _routine;
        private object _wait;
        private int _frame;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        /// <summary>
        /// A routine stops here only when its owner is destroyed. Unity also stops a behaviour's
        /// coroutines when its game object is deactivated.
        /// </summary>
        internal bool Ready(bool endOfFrame)
        {
            if (_owner == null)
            {
                Done = true;
            }
            return !Done && (_wait is WaitForEndOfFrame ? endOfFrame : !endOfFrame && Time.frameCount > _frame);
        }

        internal void Step()
        {
            _frame = Time.frameCount;
            try
            {
                Done = !_routine.MoveNext();
                _wait = Done ? null : _routine.Current;
            }
            catch (Exception e)
            {
                Done = true;
                Debug.LogException(e);
            }
        }
    }
}
