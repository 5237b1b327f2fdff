// Stand-in for the Unity engine (UnityEngine): a plain object model of game objects, components and
// a frame loop, so the plug-in and its host can run without the engine. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private string _name;
    internal bool m_destroyed;

    public virtual string name { get => _name; set => _name = value; }

    // A destroyed object reads as false and compares equal to null, as the engine's objects do.
    public static implicit operator bool(Object obj) => obj is not null && !obj.m_destroyed;
    public static bool operator ==(Object a, Object b) => (bool)a || (bool)b ? ReferenceEquals(a, b) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    internal Object Copy() => (Object)MemberwiseClone();

    internal virtual void Kill() => m_destroyed = true;

    /// <summary>Destroys at once, calling OnDestroy on the object's behaviours and its children's.</summary>
    public static void Destroy(Object obj)
    {
        // Unity destroys only after the current frame's updates, so there the object reads as
        // alive until then; here it is dead before this call returns.
        if (obj is GameObject go && go)
        {
            go.transform.SetParent(null);
            go.Kill();
        }
        else if (obj is Component component && component)
        {
            component.gameObject.m_components.Remove(component);
            component.Kill();
        }
    }

    /// <summary>A copy of the whole hierarchy; its behaviours wake when the copy is active.</summary>
    public static GameObject Instantiate(GameObject original, Transform parent = null, bool worldPositionStays = false)
    {
        // worldPositionStays is ignored, so the copy keeps its localPosition, which Unity does
        // only when the argument is false.
        GameObject copy = original.Clone(parent);
        if (copy.activeInHierarchy)
        {
            copy.Wake();
        }
        return copy;
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> m_components = new();
    private bool _active = true;

    public Transform transform { get; private set; }
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    private GameObject()
    {
    }

    public GameObject(string name = "GameObject", params Type[] components)
    {
        this.name = name;
        bool rect = components.Contains(typeof(RectTransform));
        transform = (Transform)Attach(rect ? new RectTransform() : new Transform());
        foreach (Type type in components.Where(t => t != typeof(RectTransform)))
        {
            AddComponent(type);
        }
    }

    public void SetActive(bool value)
    {
        // Only Awake runs here, whereas Unity also calls OnEnable on activation or OnDisable on
        // deactivation.
        _active = value;
        if (activeInHierarchy)
        {
            Wake();
        }
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        Component component = Attach((Component)Activator.CreateInstance(type, true));
        if (activeInHierarchy && component is MonoBehaviour behaviour)
        {
            behaviour.Wake();
        }
        return component;
    }

    public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t; t = t.parent)
        {
            T found = t.gameObject.GetComponent<T>();
            if (found != null)
            {
                return found;
            }
        }
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        if (!includeInactive && !activeInHierarchy)
        {
            return Array.Empty<T>();
        }
        return m_components.OfType<T>()
            .Concat(transform.m_children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
            .ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    private Component Attach(Component component)
    {
        component.m_gameObject = this;
        m_components.Add(component);
        if (component is MonoBehaviour behaviour)
        {
            Engine.s_behaviours.Add(behaviour);
        }
        return component;
    }

    /// <summary>Awake for every behaviour not yet awake in this active object and its active children.</summary>
    internal void Wake()
    {
        foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToList())
        {
            behaviour.Wake();
        }
        foreach (Transform child in transform.m_children.ToList())
        {
            if (child.gameObject.activeSelf)
            {
                child.gameObject.Wake();
            }
        }
    }

    internal GameObject Clone(Transform parent)
    {
        GameObject copy = new GameObject { name = name, _active = _active };
        foreach (Component component in m_components)
        {
            Component clone = (Component)component.Copy();
            clone.m_destroyed = false;
            if (clone is MonoBehaviour behaviour)
            {
                behaviour.m_awake = false;
            }
            if (clone is Transform t)
            {
                t.m_children = new List<Transform>();
                t.m_parent = null;
                copy.transform = t;
            }
            copy.Attach(clone);
        }
        foreach (Transform child in transform.m_children)
        {
            child.gameObject.Clone(copy.transform);
        }
        copy.transform.SetParent(parent);
        return copy;
    }

    internal override void Kill()
    {
        foreach (Component component in m_components.ToList())
        {
            component.Kill();
        }
        foreach (Transform child in transform.m_children.ToList())
        {
            child.gameObject.Kill();
        }
        base.Kill();
    }
}

public class Component : Object
{
    internal GameObject m_gameObject;

    public GameObject gameObject => m_gameObject;
    public Transform transform => m_gameObject.transform;
    public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
}

public class Transform : Component
{
    internal List<Transform> m_children = new();
    internal Transform m_parent;

    /// <summary>Offset from the parent; there is no rotation or scale.</summary>
    public Vector3 localPosition;

    public Transform parent => m_parent;
    public Vector3 position
    {
        get => m_parent ? m_parent.position + localPosition : localPosition;
        set => localPosition = m_parent ? value - m_parent.position : value;
    }

    public void SetParent(Transform parent, bool worldPositionStays = true)
    {
        // worldPositionStays is ignored and localPosition is kept, so the world position moves,
        // unlike Unity's default, which keeps the world position.
        m_parent?.m_children.Remove(this);
        m_parent = parent;
        parent?.m_children.Add(this);
    }

    /// <summary>Finds a descendant by a path of names such as "Cancel/Text".</summary>
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (string part in path.Split('/'))
        {
            t = t.m_children.FirstOrDefault(c => c.name == part);
            if (!t)
            {
                return null;
            }
        }
        return t;
    }
}

public sealed class RectTransform : Transform
{
    public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;

    /// <summary>
    /// The rect always starts at the origin with sizeDelta as its size, whereas Unity's starts at
    /// minus pivot times size and widens with stretched anchors.
    /// </summary>
    public Rect rect => new Rect(0f, 0f, sizeDelta.x, sizeDelta.y);
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool m_awake;

    internal void Wake()
    {
        if (!m_awake && this)
        {
            m_awake = true;
            // Start is never called in this stub, whereas Unity calls it once before a behaviour's
            // first Update.
            Engine.Call(this, "Awake");
        }
    }

    internal override void Kill()
    {
        // OnDestroy runs only for behaviours that woke, as in the engine.
        if (m_awake)
        {
            Engine.Call(this, "OnDestroy");
        }
        Engine.s_behaviours.Remove(this);
        base.Kill();
    }
}

/// <summary>
/// The engine's loop: the host calls Step once a frame.
/// </summary>
public static class Engine
{
    internal static readonly List<MonoBehaviour> s_behaviours = new();
    private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();

    /// <summary>Advances Time, calls Update and then LateUpdate on live, active behaviours, and
    /// ends the frame's key presses.</summary>
    public static void Step(float deltaTime = 0.02f)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        foreach (string message in new[] { "Update", "LateUpdate" })
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (behaviour && behaviour.m_awake && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, message);
                }
            }
        }
        Input.EndFrame();
    }

    /// <summary>Calls a message method, private ones too, as the engine does.</summary>
    internal static void Call(MonoBehaviour behaviour, string message)
    {
        Type type = behaviour.GetType();
        if (!s_messages.TryGetValue((type, message), out MethodInfo method))
        {
            for (Type t = type; method == null && t != null; t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            s_messages[(type, message)] = method;
        }
        // An exception from a message escapes here and ends the frame, whereas Unity logs it and
        // goes on with the other behaviours.
        method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}

public static class Time
{
    public static float time;
    public static float deltaTime;
}

/// <summary>Keys and buttons that the host presses; each press lasts one frame.</summary>
public static class Input
{
    private static readonly HashSet<string> s_down = new();

    public static void Press(string button) => s_down.Add(button);
    public static void Press(KeyCode key) => Press(key.ToString());
    /// <summary>
    /// An unpressed name reads false here, whereas Unity throws for a button that is not set up in
    /// its input settings.
    /// </summary>
    public static bool GetButtonDown(string button) => s_down.Contains(button);
    public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && s_down.Contains(key.ToString());

    internal static void EndFrame() => s_down.Clear();
}

public enum KeyCode
{
    None, Return,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => new(0f, 0f);
    public static Vector2 one => new(1f, 1f);
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => new(0f, 0f, 0f);
    public static Vector3 up => new(0f, 1f, 0f);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        Vector3 toTarget = target - current;
        float distance = toTarget.magnitude;
        return distance <= maxDistanceDelta ? target : current + toTarget / distance * maxDistanceDelta;
    }

    /// <summary>
    /// Unity prints two decimals, as (1.00, 0.50, 0.00); this prints at most one and drops zeros,
    /// as (1, 0.5, 0).
    /// </summary>
    public override string ToString() => $"({x:0.#}, {y:0.#}, {z:0.#})";
}

public record struct Rect(float x, float y, float width, float height);

public record struct Color(float r, float g, float b, float a);

public record struct Bounds(Vector3 center, Vector3 size)
{
    public Vector3 max => center + size / 2f;
}

public static class Mathf
{
    public static float Max(float a, float b) => Math.Max(a, b);
    /// <summary>
    /// Math.Clamp throws when min exceeds max, which Unity's Mathf.Clamp never does.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
}

public class Sprite : Object
{
}

public class Material : Object
{
}

/// <summary>A box of the given size around its transform.</summary>
public class MeshRenderer : Component
{
    public Vector3 size = new(1f, 1f, 1f);

    public Bounds bounds => new(transform.position, size);
}

/// <summary>Looks along +z from its position, with no rotation.</summary>
public class Camera : Behaviour
{
    /// <summary>
    /// Unity finds the enabled camera tagged MainCamera; here it is a plain field, null until the
    /// host sets it.
    /// </summary>
    public static Camera main;

    public float fieldOfView = 60f;
    public int pixelWidth = 1920;
    public int pixelHeight = 1080;

    /// <summary>Pixels from the bottom left, with z the depth in front of the camera.</summary>
    public Vector3 WorldToScreenPoint(Vector3 point)
    {
        Vector3 d = point - transform.position;
        float focal = pixelHeight / 2f / MathF.Tan(fieldOfView * MathF.PI / 360f);
        return new(pixelWidth / 2f + d.x / d.z * focal, pixelHeight / 2f + d.y / d.z * focal, d.z);
    }
}
