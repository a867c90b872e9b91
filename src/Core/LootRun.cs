/*
 * Tracks one loot run. It holds the queued furniture ids as targets, the containers still to take
 * from when the mode takes contents, and those already taken from. Took records each take, and
 * IsOver is polled until the run settles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LootAllPreDisaster.Core;

// A run is over once it has ended, or once none of its targets is queued and nothing is due for taking,
// held over a settle period.
public sealed class LootRun
{
    public const float SettleSeconds = 1f;

    /// <summary>
    /// None is never active, so IsOver on it returns true and DueForTake on it is empty.
    /// </summary>
    public static readonly LootRun None = new();

    private readonly HashSet<long> _targets;
    private readonly HashSet<long> _takenFrom = [];

    private readonly List<long> _toTake;
    private float? _idleSince;

    public LootRun(RunPlan plan, LootSettings settings)
    {
        _targets = plan.Queue.Select(action => action.FurnitureId).ToHashSet();
        // Distinct drops repeats, so a container that is both left over and searched is taken from
        // only once.
        _toTake = settings.TakesContents
            ? plan.Leftovers.Concat(plan.Searches).Distinct().ToList()
            : [];
        IsActive = true;
    }

    private LootRun()
    {
        _targets = [];
        _toTake = [];
    }

    public bool IsActive { get; private set; }

    // The searched containers still to take from; none once the run has ended.
    public IReadOnlyList<long> DueForTake(Func<long, bool> isSearched) =>
        IsActive ? _toTake.Where(isSearched).ToList() : [];

    public bool WasTakenFrom(long containerId) => _takenFrom.Contains(containerId);

    // Items left behind mean storage is full, which ends the run.
    public TakeOutcome Took(long containerId, int itemsLeft)
    {
        _toTake.Remove(containerId);
        _takenFrom.Add(containerId);

        // Example: 0 items left gives Emptied; 3 left ends the run and gives StorageFull.
        if (itemsLeft <= 0)
        {
            return TakeOutcome.Emptied;
        }

        End();
        return TakeOutcome.StorageFull;
    }

    public bool IsOver(Func<long, bool> isTargetQueued, Func<long, bool> isSearched, float now)
    {
        if (!IsActive)
        {
            return true;
        }

        if (_targets.Any(isTargetQueued) || DueForTake(isSearched).Count > 0)
        {
            _idleSince = null;
            return false;
        }

        // The idle start is kept from the first idle check. Idle checks at 5.0 and 6.0 end the
        // run, and any busy check in between resets the start.
        _idleSince ??= now;
        return now - _idleSince >= SettleSeconds;
    }

    public void End() => IsActive = false;
}
