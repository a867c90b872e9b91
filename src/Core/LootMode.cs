/*
 * How a press loots the store. The number is what the config stores and what the log prints.
 */
namespace LootAllPreDisaster.Core;

public enum LootMode
{
    WalkAndOpen = 1,
    WalkAndTake = 2,
    TakeInPlace = 3,
}
