// Stand-in for the Unity engine: objects, messages and input. Positions are world positions.
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    public string name = "";
    internal bool destroyed;

    // As in Unity, a null or destroyed object tests false.
    public static implicit operator bool(Object? o) => o is { destroyed: false };

    public static T[] FindObjectsOfType<T>() where T : Component =>
        GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal static readonly List<GameObject> all = [];
    internal readonly List<Component> components = [];
    public readonly Transform transform;
    // New objects go into the loaded scene.
    public readonly Scene scene = Scene.active;
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent!.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        all.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this, name = name };
        components.Add(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.Wake();
        return component;
    }

    // Behaviours wake when their object is first active.
    public void SetActive(bool value)
    {
        activeSelf = value;
        GetComponentsInChildren<MonoBehaviour>(false).ToList().ForEach(b => b.Wake());
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive) => includeInactive || activeInHierarchy
        ? components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
        : [];

    internal void Destroy()
    {
        all.Remove(this);
        destroyed = true;
        components.ForEach(c => c.destroyed = true);
    }
}

public class Component : Object
{
    public GameObject gameObject = null!;
    // As in Unity, a destroyed component can't be used.
    public Transform transform => this ? gameObject.transform : throw new InvalidOperationException($"{name} was destroyed");
}

public class Transform : Component
{
    public Vector3 position;
    public Transform? parent;
    internal readonly List<Transform> children = [];

    public Transform Find(string name) => children.FirstOrDefault(c => c.name == name)!;

    // Positions are world positions: the object stays where it is.
    public void SetParent(Transform? parent, bool worldPositionStays)
    {
        this.parent?.children.Remove(this);
        this.parent = parent;
        parent?.children.Add(this);
    }
}

public class MonoBehaviour : Component
{
    bool awake;

    internal void Wake()
    {
        if (!awake) Send("Awake");
        awake = true;
    }

    // The engine calls its messages by name, private methods too.
    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

    // Host side: one frame, the key pressed in it down for that frame only.
    public static void Frame(KeyCode? pressed = null)
    {
        Input.down = pressed;
        foreach (var behaviour in FindObjectsOfType<MonoBehaviour>().Where(b => b)) behaviour.Send("Update");
        Input.down = null;
    }
}

public class ScriptableObject : Object;

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);

    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

public static class Input
{
    internal static KeyCode? down;

    public static bool GetKeyDown(KeyCode key) => key == down;
}
