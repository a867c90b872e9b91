/*
 * Turns the current place and a lazily built plan into a press decision.
 */
using System;

namespace LootAllPreDisaster.Core;

// A press is refused everywhere but the store; there the plan is built and a run starts unless it is empty.
public static class Press
{
    /// <summary>
    /// The plan delegate is invoked only for the store, so no other place builds a plan; an unknown
    /// place throws.
    /// </summary>
    public static PressDecision Decide(Place place, Func<RunPlan> plan) => place switch
    {
        Place.NoGame => new PressDecision.Refuse(Texts.NoGame),
        Place.AfterDisaster => new PressDecision.Refuse(Texts.AfterDisaster),
        Place.Home => new PressDecision.Refuse(Texts.AtHome),
        Place.Store => FromPlan(plan()),
        _ => throw new ArgumentOutOfRangeException(nameof(place), place, null),
    };

    private static PressDecision FromPlan(RunPlan plan) =>
        plan.IsEmpty ? new PressDecision.Refuse(Texts.NothingLeft) : new PressDecision.Start(plan);
}
