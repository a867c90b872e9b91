namespace LootAllPreDisaster.Core;

using System.Collections.Generic;

/// <summary>
/// One furniture of the region.
/// </summary>
public sealed record StoreFurniture(
    long Id,
    int WalkActionId,
    Spot Position,
    bool HasSearched,
    int ItemCount,
    IReadOnlyList<FurnitureFunc> Funcs);
