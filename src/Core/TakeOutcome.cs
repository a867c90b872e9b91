/*
 * What LootRun.Took makes of a take: the container was emptied, or items stayed because storage is full.
 */
namespace LootAllPreDisaster.Core;

public enum TakeOutcome
{
    Emptied,
    StorageFull,
}
