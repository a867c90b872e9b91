/*
 * The example store, set up in the game stand-in as a game would hold it: two floors of one store
 * with shelves at different distances, a vending machine with a daily reward, a shelf searched
 * earlier that still holds items, a shelf of another store, and the leading role with a bag.
 */
using BepInEx;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using UnityEngine;

namespace Example;

public static class ExampleStore
{
    public const int Home = 100, GroundFloor = 200, UpperFloor = 201, OtherStore = 300;
    public const int Walk = 1, Search = 2, Use = 3, SearchFunc = 10, RewardFunc = 20;
    public const long Role = 1, FarShelf = 11, NearShelf = 12, SearchedShelf = 13, Vending = 14, OtherShelf = 15;

    public static readonly Dictionary<long, string> Names = new()
    {
        [Role] = "your bag", [VehicleConfig.TrunkOwnerId] = "trunk", [FarShelf] = "far shelf",
        [NearShelf] = "near shelf (upper floor)", [SearchedShelf] = "shelf searched earlier", [OtherShelf] = "shelf of another store",
    };

    public static string LogPath => Path.Combine(Paths.BepInExRootPath, "loot-all-pre-disaster.log");

    public static string ConfigPath => Path.Combine(Paths.ConfigPath, "com.dev.survivallog.lootallpredisaster.cfg");

    /// Starts a new game in the store's ground floor; a trunk of 0 stacks means no vehicle.
    public static LeadingRole NewGame(int bagStacks = 4, int trunkStacks = 2)
    {
        BattleLogicWorld.DestroyInstance();
        ConfigManager.DestroyInstance();
        ReduxUISystem.DestroyInstance();
        SettingManager.DestroyInstance();
        ExploreSearchStateManager.CurrentMapId = GroundFloor;

        var config = ConfigManager.Instance;
        config.FloorScopes[GroundFloor] = config.FloorScopes[UpperFloor] = 2;
        config.FloorScopes[OtherStore] = 3;
        config.Actions[Walk] = new() { ID = Walk, During = 1 };
        config.Actions[Search] = new() { ID = Search, During = 2, EffectConfigID = ConfigManager.OpenBagEffect };
        config.Actions[Use] = new() { ID = Use, During = 1.5f };
        config.FurnitureFuncs[SearchFunc] = new() { ID = SearchFunc, ActionIds = { Search } };
        config.FurnitureFuncs[RewardFunc] = new() { ID = RewardFunc, ActionIds = { Use }, RewardSetId = 5, DailyMax = 1 };
        config.Furnitures[1000] = new() { ID = 1000, ActionId = Walk, FurnitureFunc = { SearchFunc } };
        config.Furnitures[2000] = new() { ID = 2000, ActionId = Walk, FurnitureFunc = { RewardFunc } };

        var world = BattleLogicWorld.Instance;
        world._AgentManager.HomeMapIds.Add(Home);
        var role = world._AgentManager.Add(new LeadingRole(Role, Vector3.zero));
        world._ItemManager.SetBag(Role, bagStacks);
        if (trunkStacks > 0) world._ItemManager.SetBag(VehicleConfig.TrunkOwnerId, trunkStacks);
        Shelf(FarShelf, GroundFloor, new(8, 0, 0), "canned food", "water");
        Shelf(NearShelf, UpperFloor, new(3, 0, 0), "bandages");
        Shelf(SearchedShelf, GroundFloor, new(5, 0, 2), "rice").HasSearched = true;
        Shelf(OtherShelf, OtherStore, new(2, 0, 0), "batteries");
        world._AgentManager.Add(new Furniture(Vending, 2000, GroundFloor, new(1, 0, 4)));
        return role;
    }

    public static void WriteMode(string mode) => File.WriteAllText(ConfigPath, $"[Loot]\nMode = {mode}\n");

    public static string[] Log() => File.ReadAllLines(LogPath);

    /// Runs frames until the mod logs a run's end after line `from` of its log, for at most a minute.
    public static void RunUntilEnded(int from)
    {
        for (var i = 0; i < 600 && !Log().Skip(from).Any(line => line.Contains("run ended:")); i++) Time.RunFrame();
    }

    private static Furniture Shelf(long id, int map, Vector3 at, params string[] stacks)
    {
        BattleLogicWorld.Instance._ItemManager.SetBag(id, 10, stacks);
        return BattleLogicWorld.Instance._AgentManager.Add(new Furniture(id, 1000, map, at));
    }
}
