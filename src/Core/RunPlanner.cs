/*
 * Builds a run plan from a region's furniture in two passes. The first keeps each furniture's due
 * funcs and, when contents are taken, notes searched containers still holding items. The second
 * visits kept furniture nearest-first from the start spot, queuing an optional walk plus each
 * func's actions and counting searches and other funcs apart.
 */
namespace LootAllPreDisaster.Core;

using System.Collections.Generic;
using System.Linq;

/// <summary>Orders the loot run: a due func refreshes its container, a spent one leaves it alone.</summary>
public static class RunPlanner
{
    public static RunPlan Plan(
        IEnumerable<StoreFurniture> store, Spot from, LootSettings settings)
    {
        var visits = new List<Visit>();
        var leftovers = new List<long>();
        foreach (var furniture in store)
        {
            // Furniture with no due func gets no visit but can still be listed as a leftover
            // below.
            var due = furniture.Funcs.Where(func => IsDue(func, furniture)).ToList();
            if (due.Count > 0)
            {
                visits.Add(new Visit(furniture, due));
            }

            if (settings.TakesContents && IsLeftover(furniture))
            {
                leftovers.Add(furniture.Id);
            }
        }

        var actions = new List<QueuedAction>();
        var searched = new List<long>();
        // Counts queued non-search funcs; IsDue lets only rewards through besides searches.
        var rewards = 0;
        foreach (var (furniture, funcs) in WalkingOrder(visits, from))
        {
            foreach (var func in funcs)
            {
                // The walk is queued before every func; furniture without a walk action gets none.
                if (settings.Walks && furniture.WalkActionId > 0)
                {
                    actions.Add(new QueuedAction(furniture.WalkActionId, furniture.Id));
                }

                actions.AddRange(func.ActionIds.Select(actionId => new QueuedAction(actionId, furniture.Id)));
                if (func is FurnitureFunc.Search)
                {
                    searched.Add(furniture.Id);
                }
                else
                {
                    rewards++;
                }
            }
        }

        return new RunPlan(actions, searched, rewards, leftovers);
    }

    /// <summary>
    /// A func with no actions is never due, so no visit is ever empty of actions.
    /// </summary>
    private static bool IsDue(FurnitureFunc func, StoreFurniture furniture) => func switch
    {
        { ActionIds.Count: 0 } => false,
        FurnitureFunc.Search => !furniture.HasSearched,
        FurnitureFunc.Reward reward => !reward.IsUsedUp,
        _ => false,
    };

    /// <summary>Already searched, still holding items, and searchable.</summary>
    private static bool IsLeftover(StoreFurniture furniture) =>
        furniture.HasSearched
            && furniture.ItemCount > 0
            && furniture.Funcs.Any(func => func is FurnitureFunc.Search);

    /// <summary>Nearest-first, each step measured from the previous stop.</summary>
    private static IEnumerable<Visit> WalkingOrder(List<Visit> visits, Spot from)
    {
        // Works on a copy so the caller's list is untouched; each step re-sorts the rest, giving a
        // greedy nearest-next order, not a shortest tour.
        var left = visits.ToList();
        var at = from;
        while (left.Count > 0)
        {
            // Example: from (0,0,0), visits at (3,0,0) and (1,0,0) give squared distances 9 and 1,
            // so (1,0,0) goes first, then (3,0,0) at 4; ties keep the earlier visit since OrderBy
            // is stable.
            var next = left.OrderBy(visit => visit.Furniture.Position.DistanceSquaredTo(at)).First();
            left.Remove(next);
            at = next.Furniture.Position;
            yield return next;
        }
    }

    private sealed record Visit(StoreFurniture Furniture, List<FurnitureFunc> Funcs);
}

public readonly record struct Spot(float X, float Y, float Z)
{
    /// <summary>
    /// Skips the square root, since ordering by squared distance matches ordering by distance.
    /// </summary>
    public float DistanceSquaredTo(Spot other)
    {
        var dx = this.X - other.X;
        var dy = this.Y - other.Y;
        var dz = this.Z - other.Z;

        return (dx * dx) + (dy * dy) + (dz * dz);
    }
}
