/*
 * The jobs of the mod, each run from Plugin.Load in the example's host: the loader loads the
 * plug-in once for the whole run (Harmony's patches are process-wide), each test starts a new game
 * in the example store, clicks the menu entry and runs frames as a player's game would.
 */
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Example;
using ExiledToolkit;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using LootAllPreDisaster.Adapters;
using UnityEngine;

namespace LootAllPreDisaster.Tests;

/// <summary>
/// Runs the mod's jobs against the example store and checks what a player would see. LoadedMod is
/// built once by xUnit for the whole "game" collection: it writes an oversized log, stores mode 1
/// and starts a game before loading the plug-in, so the load's own log lines and log trimming can
/// be checked. Each test calls NewGame, which ends any run still going, rewrites and reloads the
/// mode, rebuilds the store, clears toasts and returns the log length. LogSince then reads only
/// lines written after that point. Tests click the single menu entry and step frames, then compare
/// toasts, log lines, the stacks each owner holds, the role's position and whether the bag window
/// is open.
/// </summary>
public sealed class LoadedMod
{
    /// <summary>
    /// The first 24 characters have the same time-stamp shape that LogSince strips. The whole line
    /// is 89 characters, so each written copy with its newline is 90 bytes, and 15,000 copies make
    /// 1,350,000 bytes.
    /// </summary>
    public const string OldLine = "2026-01-01 00:00:00.000 a line of an earlier session, long enough to fill the log quickly";

    /// <summary>
    /// Log, mode and game are all set before LoadPlugin, so the load sees the oversized log and
    /// mode 1. LoadCutsTheOldLogAndRegistersEntryAndTicker reads the lines that load writes.
    /// </summary>
    public LoadedMod()
    {
        // An old log over 1 MB, which the load cuts to its last 200 KB.
        File.WriteAllText(ExampleStore.LogPath, string.Concat(Enumerable.Repeat(OldLine + "\n", 15_000)));
        ExampleStore.WriteMode("1");
        ExampleStore.NewGame();
        Plugin = IL2CPPChainloader.LoadPlugin<Plugin>();
    }

    public Plugin Plugin { get; }
}

/// <summary>
/// Tests share the static world, toast list, ticker checks and process-wide patches, so they must
/// run one at a time and reuse the single LoadedMod.
/// </summary>
[CollectionDefinition("game", DisableParallelization = true)]
public sealed class GameCollection : ICollectionFixture<LoadedMod>;

[Collection("game")]
public sealed class JobTests(LoadedMod mod)
{
    /// <summary>
    /// Single throws unless exactly one entry is registered, so every use also checks that.
    /// </summary>
    private static ModsMenuEntry Entry => ModsMenu.Entries.Single();
    private static BattleLogicWorld World => BattleLogicWorld.Instance;

    // A new game in the example store with the mode as stored; answers where the log stands.
    private int NewGame(string mode = "1", int bagStacks = 4, int trunkStacks = 2)
    {
        // Ends a run left over from an earlier test so it cannot act on the new game.
        OrderPatch.Run.End();
        ExampleStore.WriteMode(mode);
        // Without the reload the plug-in keeps the mode it read before the file was rewritten.
        mod.Plugin.Config.Reload();
        ExampleStore.NewGame(bagStacks, trunkStacks);
        Toasts.Shown.Clear();
        // Callers pass this count to LogSince so earlier lines are skipped.
        return ExampleStore.Log().Length;
    }

    /// <summary>
    /// Drops the 24-character time stamp that each log line begins with, leaving only the message.
    /// </summary>
    private static string[] LogSince(int from) => ExampleStore.Log().Skip(from).Select(line => line[24..]).ToArray();

    private static void Frames(int count)
    {
        for (var i = 0; i < count; i++) Time.RunFrame();
    }

    /// <summary>
    /// Names of the stacks the owner holds, in order; the null-forgiving operator assumes the owner
    /// exists.
    /// </summary>
    private static string[] Stacks(long owner) => World._ItemManager.GetItemDataList(owner)!.Select(stack => stack.Name).ToArray();

    private static Vector3 RolePosition => AgentTools.GetAgentComponent<TransformComponent>(World._AgentManager.GetLeadingRole()!)!.Position;

    private static bool BagWindowOpen => ReduxUISystem.Instance.IsUIActive(Il2CppType.Of<WebUI_BackpackUI>());

    private static IEnumerable<(ToastKind, string)> ShownToasts => Toasts.Shown.Select(toast => (toast.Kind, toast.Message));

    /// <summary>
    /// Picks the English or Chinese wording so expected toasts match the language in use.
    /// </summary>
    private static (ToastKind, string) Toast(ToastKind kind, Core.Text text, bool chinese = false) => (kind, text.Pick(chinese));

    [Fact]
    public void LoadCutsTheOldLogAndRegistersEntryAndTicker()
    {
        var lines = ExampleStore.Log();
        Assert.Equal(LoadedMod.OldLine, lines[0]);
        // Kept old lines times 90 bytes must fall between 194,560 and 204,800 bytes, that is
        // between 2,162 and 2,275 whole lines. lines[0] being a full OldLine shows the cut landed
        // on a line boundary.
        Assert.InRange(lines.Count(line => line == LoadedMod.OldLine) * (LoadedMod.OldLine.Length + 1), 190 * 1024, 200 * 1024);
        // The four lines right after the surviving old lines are the ones written by the load.
        var loaded = lines.SkipWhile(line => line == LoadedMod.OldLine).Take(4).Select(line => line[24..]);
        Assert.Equal(
            ["===== Loot All Pre-Disaster 0.1.1 started", "settings: mode 1",
             "orders hooked: an order you give your character during a run ends the run",
             "bag windows hooked: a window that shows after its container was emptied is closed"],
            loaded);

        Assert.Equal(("lootallpredisaster.loot", "Loot this store", "搜寻整家店", 300), (Entry.Id, Entry.Label, Entry.ChineseLabel, Entry.Order));
        Assert.Equal((Core.Texts.MenuTitle.English, Core.Texts.MenuTitle.Chinese), (Entry.Title, Entry.ChineseTitle));
        Assert.StartsWith("M5 4h14v4H5z", Entry.Icon);
        // Exactly one check is on the ticker after load.
        // FailuresAreReportedOnceAndKeptOutOfTheGame relies on it sitting at index 0.
        Assert.Single(LootTicker.Checks);
    }

    [Fact]
    public void EntryIsShownOnlyWhileAGameRunsBeforeTheDisaster()
    {
        NewGame();
        Assert.True(Entry.IsShown());
        // The same game becomes ineligible once its world state is after the disaster. With no
        // world at all, the entry is hidden too.
        World._GameTimeManager.WorldStateType = WorldStateType.AfterDisaster;
        Assert.False(Entry.IsShown());
        BattleLogicWorld.DestroyInstance();
        Assert.False(Entry.IsShown());
    }

    [Fact]
    public void APressIsRefusedWithNoGameAfterTheDisasterAtHomeAndWithNothingLeft()
    {
        // Each case starts a fresh game, applies one change and clicks. Single then demands that
        // the click produced exactly one toast.
        ToastRequest Refusal(Action setUp)
        {
            NewGame();
            setUp();
            Entry.Click();
            return Toasts.Shown.Single();
        }

        // Chinese is set and the world destroyed, so this refusal is the no-game one, shown in
        // Chinese.
        var chinese = Refusal(() =>
        {
            SettingManager.Instance.Chinese = true;
            BattleLogicWorld.DestroyInstance();
        });
        var refusals = new[]
        {
            Refusal(() => World._GameTimeManager.WorldStateType = WorldStateType.AfterDisaster),
            Refusal(() => ExploreSearchStateManager.CurrentMapId = ExampleStore.Home),
            Refusal(() =>
            {
                // With every furniture searched and the vending reward's daily use at 1, nothing
                // is left to do.
                foreach (var furniture in World._AgentManager.GetAllFurnitures()) furniture.HasSearched = true;
                AgentTools.GetAgentComponent<FurnitureFuncCDComponent>(World._AgentManager.GetAgent(ExampleStore.Vending)!)!
                    .GetDailyUsageDict()[ExampleStore.RewardFunc] = 1;
            }),
        };

        Assert.Equal(("灾变前全部搜寻", "请先载入存档。", ToastKind.Info), (chinese.Source, chinese.Message, chinese.Kind));
        Assert.Equal(
            [Toast(ToastKind.Info, Core.Texts.AfterDisaster), Toast(ToastKind.Info, Core.Texts.AtHome), Toast(ToastKind.Info, Core.Texts.NothingLeft)],
            refusals.Select(toast => (toast.Kind, toast.Message)));
    }

    [Fact]
    public void ModeOneWalksToEachDueFuncNearestFirstAndLeavesTheWindowsOpen()
    {
        var from = NewGame("1");
        Entry.Click();
        ExampleStore.RunUntilEnded(from);

        // Started(2, 1) reports the two searches and one interaction that the press logged.
        Assert.Equal([Toast(ToastKind.Info, Core.Texts.Started(2, 1))], ShownToasts);
        Assert.Equal(["press: mode 1; 6 actions, 2 searches, 1 interactions, 0 containers searched before", "run ended: done"], LogSince(from));
        // Near shelf, then the vending machine, then the far shelf: the walk ends at the far shelf.
        Assert.Equal((8f, 0f), (RolePosition.x, RolePosition.z));
        Assert.True(BagWindowOpen);
        // Mode 1 only walks and opens, so the far shelf keeps its stacks and its window stays
        // open.
        Assert.Equal(["canned food", "water"], Stacks(ExampleStore.FarShelf));
        // A daily use of 1 shows the vending reward was taken.
        Assert.Equal(1, AgentTools.GetAgentComponent<FurnitureFuncCDComponent>(World._AgentManager.GetAgent(ExampleStore.Vending)!)!
                             .GetDailyUsageDict()[ExampleStore.RewardFunc]);
    }

    [Fact]
    public void ModeTwoEmptiesEachContainerIntoTrunkThenBagAndClosesItsWindow()
    {
        var from = NewGame("2");
        Entry.Click();
        // The shelf searched earlier is emptied at the press.
        Assert.Empty(Stacks(ExampleStore.SearchedShelf));
        ExampleStore.RunUntilEnded(from);

        // Three containers here: the two searched on the walk plus the one emptied at the press.
        Assert.Equal([Toast(ToastKind.Info, Core.Texts.Started(3, 1))], ShownToasts);
        Assert.Equal(
            ["press: mode 2; 6 actions, 2 searches, 1 interactions, 1 containers searched before",
             "closed a bag window that showed after its container was emptied",
             "closed a bag window that showed after its container was emptied", "run ended: done"],
            LogSince(from));
        // With the default trunk room of two stacks, the first two stacks go to the trunk and the
        // rest to the bag.
        Assert.Equal(["rice", "bandages"], Stacks(VehicleConfig.TrunkOwnerId));
        Assert.Equal(["canned food", "water"], Stacks(ExampleStore.Role));
        Assert.Equal(["batteries"], Stacks(ExampleStore.OtherShelf));
        Assert.False(BagWindowOpen);
        Assert.Equal(8f, RolePosition.x);
    }

    [Fact]
    public void ModeThreeTakesEverythingWithoutWalking()
    {
        // With no trunk room, everything lands in the bag. Three actions and no walking leave the
        // role at the origin.
        var from = NewGame("3", trunkStacks: 0);
        Entry.Click();
        ExampleStore.RunUntilEnded(from);

        Assert.StartsWith("press: mode 3; 3 actions, 2 searches", LogSince(from)[0]);
        Assert.Equal("run ended: done", LogSince(from)[^1]);
        Assert.Equal(["rice", "bandages", "canned food", "water"], Stacks(ExampleStore.Role));
        Assert.Equal(Vector3.zero, RolePosition);
    }

    [Fact]
    public void AFullStorageStopsTheRunWithAWarning()
    {
        // A bag with room for one stack and no trunk leaves a stack on the near shelf. That stops
        // the run before the far shelf is planned.
        var from = NewGame("2", bagStacks: 1, trunkStacks: 0);
        Entry.Click();
        Frames(60);
        Assert.Contains($"container {ExampleStore.NearShelf} kept 1 stacks: storage full, run stopped", LogSince(from));
        Assert.Equal(Toast(ToastKind.Warning, Core.Texts.BagFull), ShownToasts.Last());
        Assert.False(World._ActionManager.HasActionWithTarget(ExampleStore.Role, ExampleStore.FarShelf));
        Assert.False(OrderPatch.Run.IsActive);

        // With one stack of trunk room and one of bag room, storage fills before the far shelf.
        // The far shelf keeps both its stacks and the warning names both stores.
        NewGame("2", bagStacks: 1, trunkStacks: 1);
        Entry.Click();
        Frames(100);
        Assert.Equal(
            [Toast(ToastKind.Info, Core.Texts.Started(3, 1)), Toast(ToastKind.Warning, Core.Texts.TrunkAndBagFull)],
            ShownToasts);
        Assert.Equal(["canned food", "water"], Stacks(ExampleStore.FarShelf));
    }

    [Fact]
    public void LeavingTheStoreOrTheDisasterEndsTheRun()
    {
        var from = NewGame();
        Entry.Click();
        // Five frames let the run begin before the player leaves. Leaving the store and the
        // disaster end it with the same reason.
        Frames(5);
        ExploreSearchStateManager.CurrentMapId = ExampleStore.Home;
        ExampleStore.RunUntilEnded(from);
        Assert.Equal("run ended: the player left the store", LogSince(from)[^1]);

        from = NewGame();
        Entry.Click();
        Frames(5);
        World._GameTimeManager.WorldStateType = WorldStateType.AfterDisaster;
        ExampleStore.RunUntilEnded(from);
        Assert.Equal("run ended: the player left the store", LogSince(from)[^1]);
    }

    [Fact]
    public void OnlyThePlayersOwnOrderEndsTheRun()
    {
        var from = NewGame();
        var role = World._AgentManager.GetLeadingRole()!;
        Entry.Click();
        Frames(5);
        // Orders for agent 99 are not the player's orders to their character, whichever flag they
        // carry, so the run goes on.
        World._ActionManager.AddAgentOrder(99, true, []);
        World._ActionManager.AddAgentOrder(99, false, []);
        Frames(5);
        Assert.True(OrderPatch.Run.IsActive);

        // An action queued and run through the leading role counts as the player's own order.
        role.AddLeadingRoleAction(ExampleStore.Walk, ExampleStore.Vending, Vector3.zero, Quaternion.identity);
        role.DoLeadingRoleActionCache();
        Assert.Equal("run ended: the player gave their character an order", LogSince(from)[^1]);
        Assert.False(OrderPatch.Run.IsActive);
    }

    [Fact]
    public void AnEditedModeIsUsedByTheNextPressAndHeldInRange()
    {
        var from = NewGame("1");
        // Mode 7 is held to 3 on reload, logged as a settings line before the press. It takes
        // effect with no new game.
        ExampleStore.WriteMode("7");
        mod.Plugin.Config.Reload();
        Entry.Click();
        Assert.Equal(["settings: mode 3", "press: mode 3; 3 actions, 2 searches, 1 interactions, 1 containers searched before"], LogSince(from));
    }

    [Fact]
    public void AnActionTheGameRefusesClearsTheLineAndEndsTheRunWithAnError()
    {
        var from = NewGame();
        var role = World._AgentManager.GetLeadingRole()!;
        // An extra action id on the search function makes the game refuse the lined-up actions
        // when the role's queue runs.
        ConfigManager.Instance.FurnitureFuncs[ExampleStore.SearchFunc].ActionIds.Add(99);
        Entry.Click();
        role.DoLeadingRoleActionCache();

        Assert.Equal("run ended: the actions could not be lined up", LogSince(from)[^1]);
        Assert.Equal([Toast(ToastKind.Error, Core.Texts.Failed)], ShownToasts);
        Assert.False(World._ActionManager.HasActionWithTarget(ExampleStore.Role, ExampleStore.NearShelf));
        Assert.False(OrderPatch.Run.IsActive);
    }

    [Fact]
    public void APressDuringARunStopsItAndPlansWhatIsLeft()
    {
        var from = NewGame();
        var near = World._AgentManager.GetAgent(ExampleStore.NearShelf)!.TryCast<Furniture>()!;
        Entry.Click();
        while (!near.HasSearched) Time.RunFrame();
        Entry.Click();
        ExampleStore.RunUntilEnded(from);

        Assert.Equal(
            ["press: mode 1; 6 actions, 2 searches, 1 interactions, 0 containers searched before",
             "press: mode 1; 4 actions, 1 searches, 1 interactions, 0 containers searched before", "run ended: done"],
            LogSince(from));
        Assert.True(World._AgentManager.GetAllFurnitures().Single(f => f.InstanceId == ExampleStore.FarShelf).HasSearched);
    }

    [Fact]
    public void FailuresAreReportedOnceAndKeptOutOfTheGame()
    {
        var from = NewGame();
        // With no map id the place check fails. Both clicks still refuse with the no-game toast,
        // but the failure is logged once.
        ExploreSearchStateManager.CurrentMapId = null;
        Entry.Click();
        Entry.Click();
        Assert.Equal([Toast(ToastKind.Info, Core.Texts.NoGame), Toast(ToastKind.Info, Core.Texts.NoGame)],
                     ShownToasts);
        Assert.Single(LogSince(from), line => line.StartsWith("place check failed (each kind reported once)"));

        from = ExampleStore.Log().Length;
        var ran = 0;
        // Twenty-five checks that throw, each with its own message, then one that counts calls.
        // ran reaching 2 after two frames shows a throwing check does not stop the ones after it.
        Action<float>[] checks = [.. Enumerable.Range(0, 25).Select(i => (Action<float>)(_ => throw new InvalidOperationException("check " + i))), _ => ran++];
        LootTicker.Checks.AddRange(checks);
        try
        {
            Frames(2);
        }
        finally
        {
            // Removes only the added checks and keeps the mod's own at index 0. It sits in finally
            // so later tests see the ticker as loaded.
            LootTicker.Checks.RemoveRange(1, checks.Length);
        }

        Assert.Equal(2, ran);
        // Two frames give 50 failures from 25 distinct messages, but only 20 are logged. A closing
        // line then says further ones are dropped.
        Assert.Equal(20, LogSince(from).Count(line => line.StartsWith("update failed (each distinct failure reported once)")));
        Assert.Equal("20 distinct update failures reported; further ones are not logged", LogSince(from)[^1]);

        // Points at a file in a directory this test never creates. The test passes only if Write
        // and TrimIfLarge return without throwing.
        var log = new LootLog(new ManualLogSource("test"), Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.log"));
        log.Write("could not hook anything");
        log.TrimIfLarge();
    }
}
