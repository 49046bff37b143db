// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, components) and its
// frame loop: plain C# objects, Awake on AddComponent, Update once a frame. Not the real engine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public string name { get; set; } = "";

        // Unity's null test: a destroyed object compares equal to null and tests false.
        public static implicit operator bool(Object? obj) => !ReferenceEquals(obj, null) && !obj.m_destroyed;

        public static bool operator ==(Object? a, Object? b) =>
            ReferenceEquals(a, b) || (!a && ReferenceEquals(b, null)) || (!b && ReferenceEquals(a, null));

        public static bool operator !=(Object? a, Object? b) => !(a == b);

        public override bool Equals(object? other) => other is Object obj ? this == obj : other == null && !this;

        public override int GetHashCode() => base.GetHashCode();

        // A copy of a component: its whole GameObject is copied and the matching component of the
        // copy is returned. Awake runs on the copies, as it does in Unity.
        public static T Instantiate<T>(T original) where T : Component
        {
            // The copy keeps the original's name in this stub, whereas Unity appends "(Clone)".
            GameObject copy = original.gameObject.Copy();
            return (T)copy.m_components[original.gameObject.m_components.IndexOf(original)];
        }

        /// <summary>
        /// Does nothing in this stub, which has no scene loads to survive.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        // OnDestroy runs on each component destroyed.
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            // The object counts as destroyed at once in this stub, while Unity waits until the end
            // of the current frame.
            obj.m_destroyed = true;
            IEnumerable<Component> components = obj is GameObject go ? go.m_components : obj is Component one ? new[] { one } : Array.Empty<Component>();
            foreach (Component c in components)
            {
                c.m_destroyed = true;
                FrameLoop.Call(c, "OnDestroy");
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public GameObject(string name) => this.name = name;

        public bool activeSelf => m_active;

        /// <summary>
        /// Calls no OnEnable or OnDisable in this stub, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            FrameLoop.Awake(component);
            return component;
        }

        public T GetComponent<T>() where T : class => m_components.OfType<T>().FirstOrDefault();

        internal void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
            FrameLoop.Add(component);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { m_active = m_active };
            var clones = m_components.Select(c => (Component)c.MemberwiseCloneComponent()).ToList();
            foreach (Component clone in clones) copy.Attach(clone);
            foreach (Component clone in clones) FrameLoop.Awake(clone);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;

        internal object MemberwiseCloneComponent() => MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Time
    {
        /// <summary>
        /// The clock is read on every call, so unscaledTime moves within a frame here, while
        /// Unity's holds still from the start of each frame.
        /// </summary>
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        // Real seconds since the engine started.
        public static float unscaledTime => (float)s_clock.Elapsed.TotalSeconds;
    }

    // The host's frame loop: Awake when a component is added, Update on every live, enabled
    // behaviour once a frame.
    public static class FrameLoop
    {
        private static readonly List<Component> s_components = new List<Component>();

        public static int FrameCount { get; private set; }

        internal static void Add(Component component) => s_components.Add(component);

        internal static void Awake(Component component) => Call(component, "Awake");

        public static void RunFrame()
        {
            FrameCount++;
            s_components.RemoveAll(c => !c);
            foreach (Component component in s_components.ToList())
            {
                if (component && component is Behaviour { enabled: true } && component.gameObject.activeSelf) Call(component, "Update");
            }
        }

        internal static void Call(Component component, string message)
        {
            MethodInfo? method = null;
            for (Type? type = component.GetType(); type != null && method == null; type = type.BaseType)
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (method == null) return;
            try { method.Invoke(component, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine("Exception in " + component.GetType().Name + "." + message + ": " + e.InnerException); }
        }
    }
}
