/*
 * The rules in src/Core that the jobs rest on: planning, the run, the bag window watch, the press,
 * the mode, the interruption and the start message.
 */
using LootAllPreDisaster.Core;

namespace LootAllPreDisaster.Tests;

public class CoreRulesTests
{
    private static readonly FurnitureFunc Search = new FurnitureFunc.Search(10, [2]);

    /// <summary>
    /// A shelf stands on the x axis, so its x is its distance from the origin; a shelf given no
    /// funcs gets the Search func.
    /// </summary>
    private static StoreFurniture Shelf(long id, float x, bool searched = false, int items = 0, params FurnitureFunc[] funcs) =>
        new(id, 1, new Spot(x, 0, 0), searched, items, funcs.Length > 0 ? funcs : [Search]);

    [Fact]
    public void PlannerQueuesOnlyDueFuncsNearestFirstWithAWalkBeforeEach()
    {
        var store = new[]
        {
            Shelf(1, 9),
            Shelf(2, 1, funcs: [Search, new FurnitureFunc.Reward(20, [3], DailyMax: 1, UsedToday: 0)]),
            Shelf(3, 4, searched: true, items: 2),
            Shelf(4, 2, funcs: [new FurnitureFunc.Reward(20, [3], DailyMax: 1, UsedToday: 1), new FurnitureFunc.Search(11, [])]),
        };

        var plan = RunPlanner.Plan(store, new Spot(0, 0, 0), new LootSettings(LootMode.WalkAndOpen));

        // Shelf 2 at x 1 comes first and gets a walk before each of its two due funcs (search 2,
        // then reward 3); shelf 1 at x 9 follows. Shelf 4 at x 2 is skipped because its reward is
        // used up (1 of 1) and its search has no action ids; shelf 3 is skipped because it was
        // searched earlier and this mode does not take contents.
        Assert.Equal([new(1, 2), new(2, 2), new(1, 2), new(3, 2), new(1, 1), new(2, 1)], plan.Queue);
        Assert.Equal([2L, 1L], plan.Searches);
        Assert.Equal(1, plan.Rewards);
        Assert.Empty(plan.Leftovers);
    }

    [Fact]
    public void PlannerListsLeftoversOnlyWhenContentsAreTakenAndWalksOnlyWhenTheModeWalks()
    {
        var store = new[] { Shelf(1, 1), Shelf(3, 4, searched: true, items: 2), Shelf(5, 2, searched: true) };

        var inPlace = RunPlanner.Plan(store, default, new LootSettings(LootMode.TakeInPlace));
        var leftoversOnly = RunPlanner.Plan([store[1]], default, new LootSettings(LootMode.WalkAndTake));

        // TakeInPlace queues the search of shelf 1 with no walk. Only shelf 3 is a leftover: it
        // was searched and still holds 2 items, while shelf 5 was searched but is empty.
        Assert.Equal([new QueuedAction(2, 1)], inPlace.Queue);
        Assert.Equal([3L], inPlace.Leftovers);
        Assert.False(leftoversOnly.IsEmpty);
        // The same searched shelf alone gives work in WalkAndTake, as a leftover, but nothing at
        // all in WalkAndOpen.
        Assert.True(RunPlanner.Plan([store[1]], default, new LootSettings(LootMode.WalkAndOpen)).IsEmpty);
    }

    [Fact]
    public void RunTakesSearchedContainersAndEndsWhenStorageIsFull()
    {
        var plan = new RunPlan([new QueuedAction(2, 1), new QueuedAction(2, 2)], [1, 2], 0, [3]);
        var run = new LootRun(plan, new LootSettings(LootMode.WalkAndTake));
        bool Searched(long id) => id != 2;

        // Leftover 3 comes before search 1; search 2 is not yet searched by Searched, so it is not
        // due.
        Assert.Equal([3L, 1L], run.DueForTake(Searched));
        Assert.Equal(TakeOutcome.Emptied, run.Took(3, 0));
        Assert.Equal([1L], run.DueForTake(Searched));
        Assert.True(run.WasTakenFrom(3));
        // Took is given the id and the count left behind: 0 left reads as emptied, 2 left as
        // storage full, which ends the run so that nothing is due any more.
        Assert.Equal(TakeOutcome.StorageFull, run.Took(1, 2));
        Assert.False(run.IsActive);
        Assert.Empty(run.DueForTake(_ => true));
        Assert.Empty(new LootRun(plan, new LootSettings(LootMode.WalkAndOpen)).DueForTake(_ => true));
    }

    [Fact]
    public void RunIsOverAfterASettlePeriodThatABusyCheckResets()
    {
        var run = new LootRun(new RunPlan([new QueuedAction(2, 1)], [1], 0, []), new LootSettings(LootMode.WalkAndOpen));
        var queued = false;

        Assert.False(run.IsOver(_ => queued, _ => true, 5.0f));
        queued = true;
        // A busy check at 5.5 restarts the settle wait, so the quiet check at 6.0 is still not
        // over while the one at 7.0 is; the empty LootRun.None is over at once.
        Assert.False(run.IsOver(_ => queued, _ => true, 5.5f));
        queued = false;
        Assert.False(run.IsOver(_ => queued, _ => true, 6.0f));
        Assert.True(run.IsOver(_ => queued, _ => true, 7.0f));
        Assert.True(LootRun.None.IsOver(_ => true, _ => true, 0));
    }

    [Fact]
    public void BagWindowWatchClosesOnceTakenWaitsWhileDueAndGivesUpAfterTwoSeconds()
    {
        var watch = new BagWindowWatch();
        var taken = false;
        watch.Opened([7, 1], 10f);

        // Container 7 is still due and not taken at 10.5, so the window stays; at 11 it is taken
        // and nothing is due, so it closes, and a check at 11.1 does not close it a second time.
        Assert.False(watch.ShouldClose(() => true, id => taken && id == 7, id => id == 7, 10.5f));
        taken = true;
        Assert.True(watch.ShouldClose(() => true, id => taken && id == 7, id => false, 11f));
        Assert.False(watch.ShouldClose(() => true, _ => true, _ => false, 11.1f));

        watch.Opened([7, 1], 20f);
        // The first check comes 2.1 seconds after the window opened, past the two seconds, so the
        // watch gives up and never closes it.
        Assert.False(watch.ShouldClose(() => true, _ => true, _ => false, 22.1f));
        Assert.False(watch.ShouldClose(() => true, _ => true, _ => false, 22.2f));

        watch.Opened([8, 1], 30f);
        // Here container 8 is neither taken nor due at the first check, and the window then stays
        // open even when a later check reports every container taken.
        Assert.False(watch.ShouldClose(() => true, _ => false, _ => false, 30.1f));
        Assert.False(watch.ShouldClose(() => true, _ => true, _ => false, 30.2f));
    }

    [Fact]
    public void PressRefusesEverywhereButAStoreWithSomethingToDo()
    {
        // Fail throws, so each refusing place passes only if it refuses before asking for a plan.
        RunPlan Fail() => throw new InvalidOperationException("only a store builds a plan");
        var empty = new RunPlan([], [], 0, []);
        var some = new RunPlan([new QueuedAction(2, 1)], [1], 0, []);

        Assert.Equal(new PressDecision.Refuse(Texts.NoGame), Press.Decide(Place.NoGame, Fail));
        Assert.Equal(new PressDecision.Refuse(Texts.AfterDisaster), Press.Decide(Place.AfterDisaster, Fail));
        Assert.Equal(new PressDecision.Refuse(Texts.AtHome), Press.Decide(Place.Home, Fail));
        Assert.Equal(new PressDecision.Refuse(Texts.NothingLeft), Press.Decide(Place.Store, () => empty));
        Assert.Equal(new PressDecision.Start(some), Press.Decide(Place.Store, () => some));
    }

    [Theory]
    [InlineData(1, LootMode.WalkAndOpen, false, true)]
    [InlineData(2, LootMode.WalkAndTake, true, true)]
    [InlineData(3, LootMode.TakeInPlace, true, false)]
    [InlineData(0, LootMode.WalkAndOpen, false, true)]
    public void ModeFromMapsStoredValues(int stored, LootMode mode, bool takes, bool walks)
    {
        // A stored 0 is no mode, and it falls back to WalkAndOpen, as the last row expects.
        var settings = new LootSettings(LootSettings.ModeFrom(stored));
        Assert.Equal((mode, takes, walks), (settings.Mode, settings.TakesContents, settings.Walks));
    }

    /// <summary>
    /// The role is 5: only the player's order for owner 5, while a run is active and not starting,
    /// ends the run; a player order for owner 6 does not.
    /// </summary>
    [Theory]
    [InlineData(5, true, true, false, true)]
    [InlineData(5, true, false, false, false)]
    [InlineData(5, false, true, false, false)]
    [InlineData(5, true, true, true, false)]
    [InlineData(6, true, true, false, false)]
    public void OnlyThePlayersOwnOrderAfterTheStartEndsARun(long owner, bool fromPlayer, bool active, bool starting, bool ends) =>
        Assert.Equal(ends, Interruption.EndsRun(new NewOrder(owner, fromPlayer), active, 5, starting));

    [Fact]
    public void StartedTakesTheSingularOnlyForOne()
    {
        Assert.Equal("Looting 1 container and 3 interactions.", Texts.Started(1, 3).English);
        // Zero takes the plural, so only a count of exactly 1 takes the singular form.
        Assert.Equal("Looting 0 containers and 1 interaction.", Texts.Started(0, 1).English);
    }
}
