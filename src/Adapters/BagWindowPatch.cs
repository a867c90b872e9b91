/*
 * Apply looks up the game's three-parameter SendAction, attaches AfterOpen after it and records in
 * IsHooked whether that worked. From then on, each time the game opens a bag window, AfterOpen
 * copies the owner ids out of the game's bag list into a managed list. It hands that list to
 * whatever handler is stored in Opened, which starts as a no-op.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameCore.HotUpdate.ReduxUI;
using HarmonyLib;

namespace LootAllPreDisaster.Adapters;

// Observes the opening of bag windows, by a postfix on the three-parameter
// Ac_BackpackUI_OpenUI.SendAction, and reports the owners of their bags.

internal static class BagWindowPatch
{
    /// The owners of the bag windows the game has just decided to open, in the game's own order.
    public static Action<IReadOnlyList<long>> Opened = _ => { };

    /// <summary>
    /// Stays false when patching failed; LootController then closes the bag screen itself after
    /// each take.
    /// </summary>
    public static bool IsHooked { get; private set; }

    private static Action<string> _log = _ => { };
    private static bool _hasReportedFailure;

    public static void Apply(HarmonyLib.Harmony harmony, Action<string> log)
    {
        _log = log;
        try
        {
            // SingleOrDefault throws when more than one three-parameter SendAction exists, and a
            // missing one becomes MissingMethodException. Both end in the catch below and leave
            // IsHooked false.
            var method = typeof(Ac_BackpackUI_OpenUI)
                             .GetMethods()
                             .SingleOrDefault(m => m.Name == "SendAction" && m.GetParameters().Length == 3)
                      ?? throw new MissingMethodException(
                             "Ac_BackpackUI_OpenUI.SendAction(bags, waits, container)"
                         );
            harmony.Patch(method, postfix: new HarmonyMethod(typeof(BagWindowPatch), nameof(AfterOpen)));
            IsHooked = true;
            log("bag windows hooked: a window that shows after its container was emptied is closed");
        }
        catch (Exception ex)
        {
            log($"could not hook bag windows, a window may stay open after its container is emptied: {ex.Message}");
        }
    }

    /// <summary>
    /// Harmony binds __0 to the patched method's first argument, the bag list. A null list reports
    /// no owners, and null bags are skipped, so the owners keep the game's order with the gaps
    /// removed.
    /// </summary>
    private static void AfterOpen(Il2CppSystem.Collections.Generic.List<Data_Bag> __0)
    {
        try
        {
            var owners = new List<long>();
            var count = __0 is null ? 0 : __0.Count;
            for (var i = 0; i < count; i++)
            {
                var bag = __0[i];
                if (bag is not null) owners.Add(bag.OwnerId);
            }

            Opened(owners);
        }
        catch (Exception ex)
        {
            // This runs inside the game's own action dispatch: an exception must not
            // propagate there. Report it once, then leave the open window alone.
            if (_hasReportedFailure) return;
            _hasReportedFailure = true;
            _log($"handling a bag window failed (reported once): {ex}");
        }
    }
}
