// Stand-in for the Unity engine, which cannot run here: objects, components, the frame loop,
// coroutines, input and scene loading, only as far as the game's scripts and the console start
// call them. Own code written from those callers; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Instantiate(original, position, rotation, null);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject g = Clone(original, parent, original.name + "(Clone)");
            g.transform.position = position;
            g.transform.rotation = rotation;
            return g;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            GameObject g = Clone(original, parent, original.name + "(Clone)");
            if (worldPositionStays)
                g.transform.position = original.transform.position;
            return g;
        }

        /// <summary>Copies the object, its children and its components' field values; each copy
        /// starts afresh (no Start run, no coroutines).</summary>
        static GameObject Clone(GameObject original, Transform parent, string name)
        {
            GameObject g = new GameObject(name);
            g.layer = original.layer;
            g.activeSelf = original.activeSelf;
            g.transform.SetParent(parent, false);
            g.transform.localPosition = original.transform.localPosition;
            g.transform.rotation = original.transform.rotation;
            foreach (Component c in original.components.Skip(1))
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = g;
                if (copy is MonoBehaviour b)
                    b.ResetState();
                g.components.Add(copy);
            }
            foreach (Transform child in original.transform.children.ToList())
                Clone(child.gameObject, g.transform, child.gameObject.name);
            return g;
        }

        /// <summary>Takes a game object and its children out of the scene at the end of the frame;
        /// the scripts destroy nothing else.</summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g)
                Engine.destroyed.Add(g);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Components on this object and its active descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy)
                return new T[0];
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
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

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>().FirstOrDefault();
        }
    }

    /// <summary>Positions are kept relative to the parent; rotations are not composed through
    /// parents, so localRotation is the same as rotation.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public Quaternion localRotation
        {
            get { return rotation; }
            set { rotation = value.normalized; }
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        internal bool IsBelow(Transform t)
        {
            return this == t || (parent != null && parent.IsBelow(t));
        }

        public Transform Find(string childName)
        {
            return children.FirstOrDefault(c => c.gameObject.name == childName);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        List<(IEnumerator routine, float resumeAt)> coroutines = new List<(IEnumerator, float)>();

        internal void ResetState()
        {
            started = false;
            coroutines = new List<(IEnumerator, float)>();
        }

        /// <summary>Runs the routine to its first yield at once.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            coroutines.Add((routine, 0));
            Resume(routine);
        }

        public void StopAllCoroutines()
        {
            coroutines.Clear();
        }

        /// <summary>Runs the routine to its next yield, unless it was stopped meanwhile.</summary>
        void Resume(IEnumerator routine)
        {
            bool more = routine.MoveNext();
            int at = coroutines.FindIndex(c => c.routine == routine);
            if (at < 0)
                return;
            if (!more)
                coroutines.RemoveAt(at);
            else
                coroutines[at] = (routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0.001f));
        }

        internal void ResumeCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (coroutines.Contains(c) && Time.time >= c.resumeAt - 0.0001f)
                    Resume(c.routine);
            }
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Input
    {
        internal static readonly HashSet<string> down = new HashSet<string>();
        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button)
        {
            return down.Contains("mouse" + button);
        }

        public static bool GetKeyDown(string name)
        {
            return down.Contains(name);
        }
    }

    public static class Application
    {
        /// <summary>Loads the scene at that build index at the end of the frame.</summary>
        public static void LoadLevel(int index)
        {
            Engine.pendingLevel = index;
        }
    }

    /// <summary>The host's side: the scenes by build index, the objects of the loaded one, frames
    /// and the presses the player makes.</summary>
    public static class Engine
    {
        public static readonly List<Action> scenes = new List<Action>();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> destroyed = new HashSet<GameObject>();
        internal static int? pendingLevel;
        static readonly HashSet<string> pressed = new HashSet<string>();

        public static IReadOnlyList<GameObject> Objects => objects;
        public static int loadedLevel { get; private set; }

        public static IEnumerable<T> Active<T>()
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
        }

        /// <summary>Removes every object and builds the scene registered for that build index.</summary>
        public static void LoadScene(int index)
        {
            objects.Clear();
            destroyed.Clear();
            pendingLevel = null;
            loadedLevel = index;
            scenes[index]();
        }

        /// <summary>Mouse button 0 or 1 pressed with the pointer at a screen point, for the next frame.</summary>
        public static void PressMouse(int button, Vector3 screenPoint)
        {
            Input.mousePosition = screenPoint;
            pressed.Add("mouse" + button);
        }

        public static void PressKey(string name)
        {
            pressed.Add(name);
        }

        /// <summary>Start, then Update on active behaviours, agents move, coroutines resume,
        /// destroyed objects go and a requested scene loads.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.down.UnionWith(pressed);
            pressed.Clear();

            List<MonoBehaviour> behaviours = Active<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy))
                b.Call("Update");
            foreach (AI.NavMeshAgent agent in Active<AI.NavMeshAgent>())
                agent.Move(deltaTime);
            foreach (MonoBehaviour b in Active<MonoBehaviour>())
                b.ResumeCoroutines();

            Input.down.Clear();
            foreach (GameObject g in destroyed)
            {
                g.transform.SetParent(null, false);
                objects.RemoveAll(o => o.transform.IsBelow(g.transform));
            }
            destroyed.Clear();
            if (pendingLevel != null)
                LoadScene(pendingLevel.Value);
        }
    }
}
