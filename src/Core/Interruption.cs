/*
 * A new order cancels the active run only if the player gives it to the run's role after startup.
 */
namespace LootAllPreDisaster.Core;

// Once a run has started, an order the player gives their own character ends it.
public static class Interruption
{
    public static bool EndsRun(NewOrder order, bool isRunActive, long roleId, bool isRunStarting)
        => isRunActive && !isRunStarting && order.IsFromPlayer && order.OwnerId == roleId;
}
