// Stand-in for the Unity engine: a plain replacement, written from what src/Game.cs calls, so that
// the game builds and runs its frames here. It is not Unity and draws nothing; example/ draws.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static readonly List<Object> toDestroy = new List<Object>();
        internal bool destroyed;
        public string name;

        // A destroyed object counts as false, as in Unity.
        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            toDestroy.Add(obj);
        }

        internal static void DestroyPending()
        {
            foreach (Object obj in toDestroy.ToArray())
            {
                obj.DestroyNow();
            }
            toDestroy.Clear();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal bool awoken, started;

        internal void Call(string message)
        {
            GetType().GetMethod(message, AnyInstance, null, System.Type.EmptyTypes, null)?.Invoke(this, null);
        }

        public void StartCoroutine(string methodName)
        {
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, AnyInstance).Invoke(this, null));
        }

        // Runs the routine at once up to its first yield.
        public void StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
        }

        // The calling coroutine stops too, once its current step ends; those started after run.
        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Engine.coroutines.Where(c => c.owner == this))
            {
                coroutine.stopped = true;
            }
        }
    }

    internal class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal bool stopped;
        object waitingOn;
        int yieldFrame;
        bool yieldedAtEndOfFrame;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool Done { get { return stopped || routines.Count == 0; } }

        internal bool Ready(bool endOfFrame)
        {
            // Deactivating or destroying the object stops its coroutines.
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                stopped = true;
            }
            if (Done)
            {
                return false;
            }
            if (waitingOn is WaitForEndOfFrame)
            {
                return endOfFrame && (Time.frameCount > yieldFrame || !yieldedAtEndOfFrame);
            }
            return !endOfFrame && Time.frameCount > yieldFrame && Time.time >= resumeTime;
        }

        internal void Step()
        {
            while (!Done)
            {
                IEnumerator routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                if (routine.Current is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                waitingOn = routine.Current;
                yieldFrame = Time.frameCount;
                yieldedAtEndOfFrame = Engine.atEndOfFrame;
                resumeTime = waitingOn is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                return;
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // A UI object's transform is its RectTransform. Added to a new object, before its parent
        // is set.
        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T) == typeof(RectTransform) || typeof(UI.Graphic).IsAssignableFrom(typeof(T)))
            {
                if (!(transform is RectTransform))
                {
                    components.Remove(transform);
                    transform = Add(new RectTransform());
                }
                if (transform is T rect)
                {
                    return rect;
                }
            }
            return Add(new T());
        }

        T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (Component component in components)
            {
                component.DestroyNow();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            transform.SetParent(null);
            Engine.objects.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;

        // No rotation or scale here: the position is the parent's plus the local one.
        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        // Enumerating a transform gives its children.
        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        // The anchors sit at the centre unless the scene stretches them.
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        // (anchorMax - anchorMin) x the parent's size + sizeDelta.
        Vector2 Size()
        {
            Vector2 parentSize = parent is RectTransform rect ? rect.Size() : new Vector2(0, 0);
            return new Vector2((anchorMax.x - anchorMin.x) * parentSize.x + sizeDelta.x, (anchorMax.y - anchorMin.y) * parentSize.y + sizeDelta.y);
        }

        // Bottom-left, top-left, top-right, bottom-right, with the pivot at the centre.
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 centre = position;
            Vector2 size = Size();
            float halfWidth = size.x / 2, halfHeight = size.y / 2;
            corners[0] = new Vector3(centre.x - halfWidth, centre.y - halfHeight, centre.z);
            corners[1] = new Vector3(centre.x - halfWidth, centre.y + halfHeight, centre.z);
            corners[2] = new Vector3(centre.x + halfWidth, centre.y + halfHeight, centre.z);
            corners[3] = new Vector3(centre.x + halfWidth, centre.y - halfHeight, centre.z);
        }

        // Nothing is cached here, so there is nothing to update.
        public void ForceUpdateRectTransforms()
        {
        }
    }

    // The engine's frame loop: example/ and the tests run it in the engine's place.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool atEndOfFrame;

        // One frame: Awake and Start, once before a behaviour's first Update; Update; the
        // coroutines; the end of the frame, after which destroyed objects go and a loaded scene comes.
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            List<MonoBehaviour> behaviours = Awake();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy))
            {
                behaviour.Call("Update");
            }
            RunCoroutines(false);
            atEndOfFrame = true;
            RunCoroutines(true);
            atEndOfFrame = false;
            Object.DestroyPending();
            SceneManagement.SceneManager.LoadPending();
        }

        // Awake runs once on each active behaviour, when its scene is loaded or before its Start.
        internal static List<MonoBehaviour> Awake()
        {
            List<MonoBehaviour> behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.awoken))
            {
                behaviour.awoken = true;
                behaviour.Call("Awake");
            }
            return behaviours;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.Ready(endOfFrame))
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(c => c.Done);
        }
    }
}
