/*
 * Tracks one bag window at a time, using the owner ids of its bags and the time it opened, and
 * decides on each check whether to close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LootAllPreDisaster.Core;

// Watches a bag window the run opened and tells when to close it; after WaitSeconds it gives up on it.
public sealed class BagWindowWatch
{
    public const float WaitSeconds = 2f;

    private IReadOnlyList<long>? _bagOwners;
    private float _openedAt;

    public void Opened(IReadOnlyList<long> bagOwners, float now)
    {
        _bagOwners = bagOwners;
        _openedAt = now;
    }

    // Close once the window is shown and something was taken from one of its bags.
    public bool ShouldClose(Func<bool> isWindowShown, Func<long, bool> wasTakenFrom, Func<long, bool> isDueForTake, float now)
    {
        if (_bagOwners is not { } bagOwners)
        {
            return false;
        }

        // After two seconds the watch drops the window without closing it. Example: opened at
        // 10.0, a check at 12.1 clears it and returns false.
        if (now - _openedAt > WaitSeconds)
        {
            _bagOwners = null;
            return false;
        }

        // A window still being clicked through with its container due is not finished, and one nothing was taken from never was.
        var taken = bagOwners.Any(wasTakenFrom);
        if (!isWindowShown() || !taken && bagOwners.Any(isDueForTake))
        {
            return false;
        }

        _bagOwners = null;
        return taken;
    }
}
