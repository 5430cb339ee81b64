// Plain stand-in of the Unity engine (not Unity): objects, components, messages and coroutines.
// Awake runs on AddComponent, Start before the component's first frame, Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;
        /// <summary>
        /// Unlike Unity, which makes a destroyed object compare equal to null, this stub has no ==
        /// overload, so a destroyed object stays non-null to game code.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static void Destroy(Object obj)
        {
            if (obj != null) EngineHost.toDestroy.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.keptOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return EngineHost.objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => new Object[] { go }.Concat(go.components))
                .Where(o => type.IsInstanceOfType(o)).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        public string tag = "Untagged";
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            EngineHost.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(required.type) == null) AddComponent(required.type);
            Component c = (Component)Activator.CreateInstance(type);
            // Like the serializer: inspector data of a [Serializable] class type exists before Awake.
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(c) == null && f.FieldType.IsSerializable && !f.FieldType.IsArray && f.FieldType != typeof(string))
                    f.SetValue(c, Activator.CreateInstance(f.FieldType, true));
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour)
            {
                // Awake runs even on an inactive GameObject here; Unity holds Awake back until the
                // object becomes active.
                c.Invoke("Awake");
                EngineHost.toStart.Add((MonoBehaviour)c);
            }
            return c;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineHost.objects.FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            // The options are ignored: Unity logs an error under RequireReceiver when no component
            // has the method, while here nothing is reported.
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToList())
                m.Invoke(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

        internal void Invoke(string methodName)
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = this, routine = routine };
            c.Step();
            if (!c.done) EngineHost.coroutines.Add(c);
            return c;
        }

        public void StopAllCoroutines() { EngineHost.coroutines.ForEach(c => c.done |= c.owner == this); }
    }

    /// <summary>A running coroutine: yield null waits a frame, yield a Coroutine waits until that one ends.</summary>
    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal Coroutine waitingFor;
        internal bool done;

        internal void Step()
        {
            // Deactivating the GameObject does not stop the coroutine here, unlike Unity, where
            // deactivation stops it.
            if (done || owner.destroyed || owner.gameObject.destroyed) done = true;
            else if (waitingFor == null || waitingFor.done)
            {
                done = !routine.MoveNext();
                waitingFor = done ? null : routine.Current as Coroutine;
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
}
