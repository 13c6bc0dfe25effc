// Stand-in for the Unity engine and its Input System's InputValue: a scene of GameObjects,
// messages sent by name, and plain physics (no rotation, unit spheres, mass 1).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeField : Attribute { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator /(Vector2 v, float d) => new Vector2(v.x / d, v.y / d);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
        public static float Magnitude(Vector3 v) => v.magnitude;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static float Exp(float power) => MathF.Exp(power);
    }

    public static class Random
    {
        private static readonly System.Random Source = new System.Random();
        public static float Range(float min, float max) => min + (float)Source.NextDouble() * (max - min);
        public static int Range(int min, int max) => Source.Next(min, max);
    }

    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public class Collision { public GameObject gameObject; }

    public class GameObject
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        public string name, tag;
        public bool activeSelf = true, started;
        public readonly Transform transform;

        public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; All.Add(this); }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        internal Component Add(Component component) { component.gameObject = this; Components.Add(component); return component; }
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string value) => tag == value;

        /// <summary>
        /// Components are searched by method name, private methods included; where none has the
        /// method this stub does nothing, whereas Unity by default logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var component in Components.ToArray())
                component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.Invoke(component, value == null ? null : new[] { value });
        }
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        public Transform parent;
        public Vector3 localPosition;

        public Vector3 position
        {
            get => localPosition + (parent?.position ?? Vector3.zero);
            set => localPosition = value - (parent?.position ?? Vector3.zero);
        }

        public IEnumerator GetEnumerator() => GameObject.All.Select(g => g.transform).Where(t => t.parent == this).GetEnumerator(); // children
        public Transform Find(string name) => this.Cast<Transform>().FirstOrDefault(child => child.gameObject.name == name);
        public Vector3 InverseTransformDirection(Vector3 direction) => direction;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// The clone's components are shallow member copies and its transform starts at local zero,
        /// while Unity copies serialized fields and keeps the original's local position.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clone = new GameObject(original.name) { tag = original.tag };
            foreach (var component in original.Components)
                clone.Add(component.Copy());
            clone.transform.parent = parent;
            clone.SendMessage("Awake");
            return clone;
        }

        /// <summary>
        /// Only deactivates and unparents; Unity destroys the object after the current update.
        /// </summary>
        public static void Destroy(GameObject obj) { obj.SetActive(false); obj.transform.parent = null; }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public void AddForce(Vector3 force) => linearVelocity += force * 0.02f; // over a fixed step of 0.02 s
    }

    public static class Physics
    {
        public static void Simulate(float step)
        {
            // Unlike Unity's Physics.Simulate, this also sends Start.
            foreach (var g in GameObject.All.Where(g => g.activeSelf && !g.started).ToList()) { g.started = true; g.SendMessage("Start"); }
            var bodies = GameObject.All.Where(g => g.activeSelf && g.GetComponent<Rigidbody>() != null).ToList();
            foreach (var body in bodies)
                body.transform.localPosition += body.GetComponent<Rigidbody>().linearVelocity * step;
            // OnCollisionEnter is sent on every step that siblings overlap, not only when contact
            // begins as in Unity.
            for (var i = 0; i < bodies.Count; i++)
                foreach (var other in bodies.Skip(i + 1))
                    if (other.transform.parent == bodies[i].transform.parent && Vector3.Distance(other.transform.position, bodies[i].transform.position) < 1)
                    {
                        bodies[i].SendMessage("OnCollisionEnter", new Collision { gameObject = other });
                        other.SendMessage("OnCollisionEnter", new Collision { gameObject = bodies[i] });
                    }
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputValue
    {
        private readonly object _value;
        public InputValue(object value) => _value = value;
        public T Get<T>() => (T)_value;
        public bool isPressed => _value is true;
    }
}
