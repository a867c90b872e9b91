/*
 * Holds the chosen loot mode and derives from it whether a run takes contents and whether it
 * walks.
 */
namespace LootAllPreDisaster.Core;

public sealed record LootSettings(LootMode Mode)
{
    // Any value other than 2 or 3 falls back to walking and opening.
    public static LootMode ModeFrom(int value) => value switch
    {
        2 => LootMode.WalkAndTake,
        3 => LootMode.TakeInPlace,
        _ => LootMode.WalkAndOpen,
    };

    public bool TakesContents => Mode != LootMode.WalkAndOpen;
    public bool Walks => Mode != LootMode.TakeInPlace;
}
