// Stand-in for the Unity engine, written for this project from its callers; not Unity's code.
// Objects, components, Unity's null and a plain player loop that the host drives with
// EngineLoop.Frame(), a stand-in-only call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (Alive(obj))
                EngineLoop.toDestroy.Add(obj);
        }

        internal virtual void Kill()
        {
            destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public Transform transform { get; }
        public int layer { get; set; }
        /// <summary>
        /// Any tag is accepted here, while Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable and stops the
        /// object's coroutines on deactivation.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even on an inactive object, unlike Unity, which waits until the
            // object is active.
            EngineLoop.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            // Inactive children are included here, unlike Unity's default.
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal override void Kill()
        {
            if (destroyed)
                return;
            base.Kill();
            all.Remove(this);
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Kill();
            transform.parent = null;
            foreach (Component component in components.ToArray())
                component.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal override void Kill()
        {
            base.Kill();
            gameObject.components.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>
        /// Positions are stored per transform, so moving a parent leaves its children in place,
        /// unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // A coroutine starts here even on an inactive object, where Unity logs an error
            // instead.
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            EngineLoop.Resume(coroutine);
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset()
        {
        }
    }

    // Stand-in only: what the host drives instead of Unity's player loop.
    public static class EngineLoop
    {
        public const float frameTime = 1f / 60f;
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> toDestroy = new List<Object>();

        public static int runningCoroutines => coroutines.Count;

        // Start before a behaviour's first Update, Update, coroutines, LateUpdate, then Destroy.
        public static void Frame()
        {
            // Time advances by a fixed 1/60 s per frame, not by measured time as in Unity.
            Time.time += frameTime;
            foreach (MonoBehaviour behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in Live())
                Call(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutines.Remove(coroutine);
                if (coroutine.owner)
                    Resume(coroutine);
            }
            foreach (MonoBehaviour behaviour in Live().Where(b => b.started))
                Call(behaviour, "LateUpdate");
            Object[] destroyed = toDestroy.ToArray();
            toDestroy.Clear();
            foreach (Object obj in destroyed)
                obj.Kill();
        }

        internal static void Clear()
        {
            foreach (GameObject g in GameObject.all.ToArray())
                g.Kill();
            coroutines.Clear();
            toDestroy.Clear();
        }

        static List<MonoBehaviour> Live()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
        }

        internal static void Call(Component component, string method)
        {
            try
            {
                if (component)
                    component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // An exception ends its own coroutine only, as in Unity.
        internal static void Resume(Coroutine coroutine)
        {
            try
            {
                // Any yielded value other than a CustomYieldInstruction waits one frame here,
                // while Unity honours WaitForSeconds and nested IEnumerators.
                if (coroutine.routine.Current is CustomYieldInstruction wait && wait.keepWaiting || coroutine.routine.MoveNext())
                    coroutines.Add(coroutine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
