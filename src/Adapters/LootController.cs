/*
 * Drives a looting run from the menu button and the per-frame ticker. OnClick ends any run in
 * progress and asks Press.Decide for a refusal or a plan. Begin stores a new LootRun in
 * OrderPatch, empties the containers already due and lines up the planned actions. Tick then
 * rechecks the run every quarter second, emptying containers as they become due. It also lets
 * BagWindowWatch close, on each frame, a bag window that opened over an emptied container.
 */
using System.Linq;
using ExiledToolkit;
using LootAllPreDisaster.Core;

namespace LootAllPreDisaster.Adapters;

internal sealed class LootController
{
    private const float TickSeconds = 0.25f;

    public LootController(GameStore store, Func<LootSettings> settings, Action<string> log)
    {
        _store = store;
        _settings = settings;
        _log = log;
    }

    // The run lives in OrderPatch, which reads it too; every method here reads and
    // writes it through this one door.
    private static LootRun Run
    {
        get => OrderPatch.Run;
        set => OrderPatch.Run = value;
    }

    public bool IsShown() => _store.IsBeforeDisaster();

    public void OnClick()
    {
        var settings = _settings();
        // A fresh press starts clean: whatever run was going is ended and stopped.
        var wasActive = Run.IsActive;
        Run.End();
        // Stop runs only when a run was active, so a press with nothing running leaves the
        // player's own actions alone.
        if (wasActive) _store.Stop();

        // The plan is passed as a delegate, so ReadStore and planning run only if Press.Decide
        // invokes it. The settings are read once and shared by the plan and the run.
        switch (Press.Decide(_store.Locate(), () => RunPlanner.Plan(_store.ReadStore(), _store.RolePosition(), settings)))
        {
            case PressDecision.Refuse refuse:
                Toast(refuse.Message, ToastKind.Info);
                break;
            case PressDecision.Start start:
                Begin(start.Plan, settings);
                break;
            default:
                throw new InvalidOperationException("unknown press decision");
        }
    }

    public void Tick(float now)
    {
        // _now is kept because bag window openings arrive outside Tick and are stamped with the
        // latest frame time.
        _now = now;
        if (Run.IsActive && now >= _nextTick) TickRun(now);
        CloseEmptiedWindow(now);
    }

    /// A bag window the game has just decided to open, with its owners in the game's own order.
    public void OnBagWindowOpened(IReadOnlyList<long> bagOwners)
    {
        if (Run.IsActive) _window.Opened(bagOwners, _now);
    }

    private void TickRun(float now)
    {
        // The next tick is scheduled first, so every early return below still waits 0.25 seconds
        // before checking again.
        _nextTick = now + TickSeconds;

        if (_store.Locate() != Place.Store)
        {
            EndRun("the player left the store");
            return;
        }

        // false means storage filled and the run was already stopped, so completion is not
        // checked.
        if (!TakeDue()) return;

        if (Run.IsOver(_store.IsTargetQueued, _store.IsSearched, now)) EndRun("done");
    }

    private void Begin(RunPlan plan, LootSettings settings)
    {
        _log(
            $"press: mode {(int)settings.Mode}; {plan.Queue.Count} actions, {plan.Searches.Count} searches, " +
            $"{plan.Rewards} interactions, {plan.Leftovers.Count} containers searched before"
        );
        OrderPatch.RoleId = _store.RoleId();
        Run = new LootRun(plan, settings);

        // Containers due at once are emptied before any action is lined up. If storage is already
        // full, the queue never starts.
        if (!TakeDue()) return;

        // An empty queue skips TryStart, so a press with only leftover containers still ends in
        // the start message.
        if (plan.Queue.Count > 0 && !StartActions(plan.Queue))
        {
            EndRun("the actions could not be lined up");
            Toast(Texts.Failed, ToastKind.Error);
            return;
        }

        Toast(Texts.Started(plan.Searches.Count + plan.Leftovers.Count, plan.Rewards), ToastKind.Info);
    }

    private bool StartActions(IReadOnlyList<QueuedAction> queue)
    {
        // IsRunStarting is true only while TryStart runs, and the finally block resets it even
        // when TryStart throws.
        OrderPatch.IsRunStarting = true;
        try
        {
            return _store.TryStart(queue);
        }
        finally
        {
            OrderPatch.IsRunStarting = false;
        }
    }

    private bool TakeDue()
    {
        foreach (var containerId in Run.DueForTake(_store.IsSearched))
        {
            var stacks = _store.Take(containerId);
            // When the bag window is hooked, the window watch closes it.
            if (!BagWindowPatch.IsHooked) _store.CloseBagScreen();
            // The first container that keeps items stops the player's actions and warns with the
            // message that matches whether a trunk exists. The remaining due containers are left
            // untouched.
            if (Run.Took(containerId, stacks) == TakeOutcome.StorageFull)
            {
                _store.Stop();
                _log($"container {containerId} kept {stacks} stacks: storage full, run stopped");
                Toast(_store.HasTrunk() ? Texts.TrunkAndBagFull : Texts.BagFull, ToastKind.Warning);
                return false;
            }
        }

        return true;
    }

    private void CloseEmptiedWindow(float now)
    {
        if (_window.ShouldClose(
                _store.IsBagScreenOpen,
                Run.WasTakenFrom,
                containerId => Run.DueForTake(_store.IsSearched).Contains(containerId),
                now
            )) CloseBagScreen();
    }

    /// Closes a bag window that showed after its container was emptied.
    private void CloseBagScreen()
    {
        _store.CloseBagScreen();
        _log("closed a bag window that showed after its container was emptied");
    }

    private void EndRun(string why)
    {
        Run.End();
        _log("run ended: " + why);
    }

    private static void Toast(Text text, ToastKind kind) =>
        Toasts.Show(new ToastRequest(Texts.Source.Pick(GameLanguage.IsChinese()), text.Pick(GameLanguage.IsChinese()))
                    {
                        Kind = kind
                    }
                   );

    private readonly GameStore _store;
    private readonly Func<LootSettings> _settings;
    private readonly Action<string> _log;
    private float _now;
    private float _nextTick;
    private readonly BagWindowWatch _window = new();
}
