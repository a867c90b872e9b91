/*
 * Lists what a run will do: queued furniture actions, searched containers, a reward count and
 * leftover containers.
 */
using System.Collections.Generic;

namespace LootAllPreDisaster.Core;

// Empty when nothing is queued and nothing is left over, so a press has nothing to do.
public sealed record RunPlan(
    IReadOnlyList<QueuedAction> Queue,
    IReadOnlyList<long> Searches,
    int Rewards,
    IReadOnlyList<long> Leftovers)
{
    public bool IsEmpty => Queue.Count == 0 && Leftovers.Count == 0;
}
