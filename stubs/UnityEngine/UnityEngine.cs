// Stand-in for UnityEngine: game objects with components and a transform tree, Unity's messages
// (Awake on AddComponent, SendMessage, OnDisable and OnDestroy on Destroy) and a real clock. Not Unity.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Runs OnDisable, then OnDestroy, on the object's components and its children's, and takes
        /// it out of its parent.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Only game objects are handled, so a component passed here stays, where Unity would
            // remove it. The work also happens at once, where Unity waits for the end of the
            // frame.
            GameObject gameObject = obj as GameObject;
            if (gameObject == null)
            {
                return;
            }

            gameObject.Broadcast("OnDisable");
            gameObject.Broadcast("OnDestroy");
            gameObject.transform.SetParent(null);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform { get; private set; }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in _components)
            {
                T found = component as T;
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// Calls the named parameterless method, public or private, on each component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // A component without the method is skipped silently, whereas Unity's SendMessage by
            // default logs an error when nothing receives the message.
            foreach (Component component in _components.ToArray())
            {
                Call(component, methodName);
            }
        }

        internal void Broadcast(string methodName)
        {
            SendMessage(methodName);
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                transform.GetChild(i).gameObject.Broadcast(methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                    return;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public void SetParent(Transform newParent)
        {
            if (parent != null)
            {
                parent._children.Remove(this);
            }

            parent = newParent;
            if (newParent != null)
            {
                newParent._children.Add(this);
            }
        }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)Clock.Elapsed.TotalSeconds; }
        }
    }
}
