/*
 * Stand-in for IL2CPP's managed side (Il2CppSystem, Il2CppInterop.Runtime): the game's list,
 * dictionary and type wrappers, here the BCL's own, and the cast between interop objects.
 */
namespace Il2CppSystem
{
    public sealed record Type(System.Type Managed);
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }

        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull { }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        /// Null when the object is not a T.
        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}
