/*
 * Where the player is, as far as a press cares: Press.Decide refuses everywhere but a store.
 */
namespace LootAllPreDisaster.Core;

public enum Place
{
    NoGame,
    AfterDisaster,
    Home,
    Store,
}
