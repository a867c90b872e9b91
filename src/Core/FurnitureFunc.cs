/*
 * Models the two kinds of furniture func the planner acts on, each carrying the action ids queued
 * when it is due.
 */
namespace LootAllPreDisaster.Core;

using System.Collections.Generic;

/// <summary>
/// A function of a furniture that yields to the walking player.
/// </summary>
public abstract record FurnitureFunc(int FuncId, IReadOnlyList<int> ActionIds)
{
    /// <summary>
    /// A search of the furniture's container.
    /// </summary>
    public sealed record Search(int FuncId, IReadOnlyList<int> ActionIds) : FurnitureFunc(FuncId, ActionIds);

    /// <summary>
    /// A daily reward, spent once UsedToday reaches DailyMax.
    /// </summary>
    public sealed record Reward(
        int FuncId, IReadOnlyList<int> ActionIds, int DailyMax, int UsedToday)
        : FurnitureFunc(FuncId, ActionIds)
    {
        /// <summary>
        /// Reaching or passing the cap counts as spent, so a DailyMax of 0 is spent at once.
        /// </summary>
        public bool IsUsedUp => UsedToday >= DailyMax;
    }
}
