/*
 * Apply attaches AfterOrder after the game's ActionManager.AddAgentOrder, which every new order of
 * any agent passes with its owner id and whether the player gave it. OrderPatch also holds the
 * current run, its role and whether the mod is lining its own actions up, so that an order the
 * player gives their character during a run ends that run.
 */
using System.Linq;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using LootAllPreDisaster.Core;

namespace LootAllPreDisaster.Adapters;

internal static class OrderPatch
{
    /// The run in progress; LootController reads and writes it through its Run property.
    public static LootRun Run { get; set; } = LootRun.None;

    /// The leading role the run belongs to.
    public static long RoleId { get; set; }

    /// True while the mod itself hands its actions to the game, so its own order does not end the run.
    public static bool IsRunStarting { get; set; }

    private static Action<string> _log = _ => { };
    private static bool _hasReportedFailure;

    public static void Apply(HarmonyLib.Harmony harmony, Action<string> log)
    {
        _log = log;
        try
        {
            var method = typeof(ActionManager)
                             .GetMethods()
                             .SingleOrDefault(m => m.Name == "AddAgentOrder" && m.GetParameters().Length >= 2)
                      ?? throw new MissingMethodException("ActionManager.AddAgentOrder(owner, fromPlayer, ...)");
            harmony.Patch(method, postfix: new HarmonyMethod(typeof(OrderPatch), nameof(AfterOrder)));
            log("orders hooked: an order you give your character during a run ends the run");
        }
        catch (Exception ex)
        {
            log($"could not hook orders, your own order will not end a run: {ex.Message}");
        }
    }

    /// <summary>
    /// Harmony binds __0 to the order's owner id and __1 to whether the player gave it.
    /// </summary>
    private static void AfterOrder(long __0, bool __1)
    {
        try
        {
            if (!Interruption.EndsRun(new NewOrder(__0, __1), Run.IsActive, RoleId, IsRunStarting)) return;
            Run.End();
            _log("run ended: the player gave their character an order");
        }
        catch (Exception ex)
        {
            // This runs inside the game's order dispatch: report once and never throw there.
            if (_hasReportedFailure) return;
            _hasReportedFailure = true;
            _log($"handling an order failed (reported once): {ex}");
        }
    }
}
