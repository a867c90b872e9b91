/*
 * The outcome of a press: either a refusal message or a plan to start.
 */
namespace LootAllPreDisaster.Core;

public abstract record PressDecision
{
    public sealed record Refuse(Text Message) : PressDecision;

    public sealed record Start(RunPlan Plan) : PressDecision;
}
