/*
 * Stand-in for the Unity engine (UnityEngine), not the engine: vectors, time, MonoBehaviour and one
 * call that runs a frame. No scene and no rendering.
 */
using System.Reflection;

namespace UnityEngine;

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 zero => default;
}

public struct Quaternion
{
    public static Quaternion identity => default;
}

public static class Time
{
    public static float realtimeSinceStartup { get; private set; }

    /// The game's own work of a frame, done before the components' Update.
    public static event Action<float>? GameFrame;

    /// Runs one frame: time moves on, the game does its work, then each added component gets its Update.
    public static void RunFrame(float seconds = 0.1f)
    {
        realtimeSinceStartup += seconds;
        GameFrame?.Invoke(seconds);
        foreach (var component in MonoBehaviour.Added.ToList())
            component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
    }
}

public class MonoBehaviour
{
    internal static readonly List<MonoBehaviour> Added = [];

    public MonoBehaviour(IntPtr pointer) { }

    internal static T Add<T>() where T : MonoBehaviour
    {
        var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero)!;
        Added.Add(component);
        return component;
    }
}
