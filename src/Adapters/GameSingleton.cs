/*
 * Lets the mod read game singletons without ever causing one to be created as a side effect.
 */
using GameCore.HotUpdate;

namespace LootAllPreDisaster.Adapters;

internal static class GameSingleton
{
    // Reading Instance of a singleton that was never created would create one, so
    // only an existing instance is returned.
    public static T? Existing<T>() where T : BaseSingleton<T>, new() =>
        BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance : null;
}
