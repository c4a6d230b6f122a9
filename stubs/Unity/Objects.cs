// Stand-in for Unity's scene objects: Object, GameObject, Component, Transform, MonoBehaviour,
// ScriptableObject, the serialization attributes, and the components the game puts on its objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();

        // Components of type T on the active objects of the loaded scene, in the order they were made.
        public static T[] FindObjectsOfType<T>() =>
            Player.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();

        // Copies the object with its components and children under parent, as Unity copies a prefab.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.SetActive(original.activeSelf);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            // The copy is still unparented when its local position is set, and the parent setter
            // keeps that as its world position. So the clone sits at the original's local position
            // in world space, unlike Unity, whose Instantiate(original, parent) keeps the local
            // position under the new parent.
            copy.transform.parent = parent;
            foreach (var c in original.components.Where(c => !(c is Transform)))
                copy.Attach(c.Copy());
            foreach (var child in original.transform.children.ToList())
                Instantiate(child.gameObject, copy.transform);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// Of the component types given, only RectTransform is acted on and the rest are ignored,
        /// unlike Unity, which adds each one.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Player.objects.Add(this);
            // A RectTransform, as UI objects have, takes the Transform's place.
            Attach(transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => activeSelf = value;

        // The first active object of that name in the loaded scene.
        public static GameObject Find(string name) => Player.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.type) == null)
                    AddComponent(required.type);
            var component = (Component)Activator.CreateInstance(type);
            // Unity's serializer gives serialized events, lists and arrays an empty value.
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.GetValue(component) == null && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    var t = field.FieldType;
                    if (t.IsArray)
                        field.SetValue(component, Array.CreateInstance(t.GetElementType(), 0));
                    else if (typeof(Events.UnityEvent).IsAssignableFrom(t) || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                        field.SetValue(component, Activator.CreateInstance(t));
                }
            return Attach(component);
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Player.Send(component, "Awake");
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Skips inactive objects unless includeInactive, as Unity does.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default;
            T found = GetComponent<T>();
            foreach (var child in transform.children)
                if (found == null)
                    found = child.gameObject.GetComponentInChildren<T>(includeInactive);
            return found;
        }

        public void SendMessage(string methodName)
        {
            foreach (var c in components.ToList())
                Player.Send(c, methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        internal virtual Component Copy() => (Component)MemberwiseClone();
        // What the engine itself does with the component each frame.
        internal virtual void EngineUpdate() { }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        // Keeps the world position and rotation.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A null relativeTo throws here, unlike Unity, which then moves in world space.
        /// </summary>
        public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo.rotation * translation;
        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component { }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal override Component Copy()
        {
            var copy = (MonoBehaviour)base.Copy();
            copy.started = false;
            return copy;
        }

        // Runs to the first yield at once, then on from frame to frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (Player.Step(coroutine))
                Player.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable is called here, unlike Unity's CreateInstance.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type);
    }

    public class Sprite : Object { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName, fileName;
        public int order;
    }

    // Records its transform's world position each frame that it has moved, and forgets points older than time.
    public class TrailRenderer : Component
    {
        public float time = 5;
        readonly List<(Vector3 position, float time)> points = new List<(Vector3, float)>();
        public int positionCount => points.Count;

        public int GetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, points.Count);
            for (int i = 0; i < count; i++)
                positions[i] = points[i].position;
            return count;
        }

        public void SetPositions(Vector3[] positions)
        {
            points.Clear();
            points.AddRange(positions.Select(p => (p, Time.time)));
        }

        internal override void EngineUpdate()
        {
            points.RemoveAll(p => Time.time - p.time > time);
            // Any movement adds a point here, unlike Unity, which adds one only after the object
            // has moved minVertexDistance.
            if (points.Count == 0 || Vector3.Distance(points[points.Count - 1].position, transform.position) > 0)
                points.Add((transform.position, Time.time));
        }
    }

    public class LineRenderer : Component
    {
        Vector3[] points = new Vector3[0];

        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, value);
        }

        public void SetPositions(Vector3[] positions) => Array.Copy(positions, points, Math.Min(positions.Length, points.Length));
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform;
    }

    // No physics world stands in: a cast hits no collider.
    public static class Physics2D
    {
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity) => new RaycastHit2D();
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GUI
    {
        // What OnGUI labelled this frame, for the player to show.
        public static readonly List<string> labels = new List<string>();
        public static void Label(Rect position, string text) => labels.Add(text);
    }

    public static class Screen
    {
        /// <summary>
        /// The sizes are fixed and settable here, unlike Unity, where Screen.width and height are
        /// read-only and give the real screen size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is fixed here, unlike Unity, where it is measured each frame.
        /// </summary>
        public static float deltaTime = 0.02f, unscaledDeltaTime = 0.02f, time;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }
}
