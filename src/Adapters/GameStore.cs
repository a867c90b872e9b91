/*
 * Wraps every read and change the mod makes in the running game: where the player is, which
 * furniture in the current store can be searched or used for a reward, lining the player's actions
 * up or cancelling them, and moving container items into the trunk or bag. Most public methods
 * catch their own exceptions and log each kind once through ReportOnce, keyed by an operation
 * label. They then fall back to a neutral answer such as false, NoGame or 1. KindOf caches how it
 * classifies each furniture function, so ReadStore, through ReadFurniture, judges each function
 * only once per GameStore.
 */
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using LootAllPreDisaster.Core;
using UnityEngine;

namespace LootAllPreDisaster.Adapters;

// Everything this mod asks of the game and changes in it.

internal sealed class GameStore
{
    /// <summary>
    /// Compared with each action's EffectConfigID in KindOf. A match on an action whose During is
    /// above 0 makes the whole function a Search.
    /// </summary>
    private const int OpenBagEffect = 7;
    private const int AfterDisasterChapter = 2;

    public GameStore(Action<string> log) => _log = log;

    /// True while a game is running and it is before the disaster.
    public bool IsBeforeDisaster()
    {
        // With no leading role there is no game in progress, so the answer is false before the
        // world state is read.
        var world = GameSingleton.Existing<BattleLogicWorld>();
        if (world?._AgentManager?.GetLeadingRole() is null) return false;

        var time = world._GameTimeManager;
        return time is not null && time.WorldStateType == WorldStateType.BeforeDisaster;
    }

    public Place Locate()
    {
        try
        {
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var agents = world?._AgentManager;
            // The checks run in order: a missing world, role or ConfigManager gives NoGame before
            // the world state is read, and AfterDisaster comes before the home-or-store check.
            if (world is null || agents?.GetLeadingRole() is null || GameSingleton.Existing<ConfigManager>() is null)
                return Place.NoGame;

            var time = world._GameTimeManager;
            if (time is null || time.WorldStateType != WorldStateType.BeforeDisaster) return Place.AfterDisaster;

            // Home versus store depends only on whether the current map id is a home map; every
            // other map counts as a store.
            return agents.IsHomeMap(ExploreSearchStateManager.GetCurrentMapId()) ? Place.Home : Place.Store;
        }
        catch (Exception ex)
        {
            ReportOnce("place check", ex);
            // A failed check reads like no game at all.
            return Place.NoGame;
        }
    }

    public long RoleId()
    {
        return GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole()?.InstanceId ?? 0;
    }

    public Spot RolePosition()
    {
        var role = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole();
        return role is null ? default : PositionOf(role);
    }

    public List<StoreFurniture> ReadStore()
    {
        var found = new List<StoreFurniture>();
        var world = GameSingleton.Existing<BattleLogicWorld>();
        var config = GameSingleton.Existing<ConfigManager>();
        var furniture = world?._AgentManager?.GetAllFurnitures();
        var items = world?._ItemManager;
        if (config is null || furniture is null || items is null) return found;

        var playerMap = ExploreSearchStateManager.GetCurrentMapId();
        for (var i = 0; i < furniture.Count; i++)
        {
            var piece = furniture[i];
            // Hidden, disabled or dead furniture is dropped before any config lookup.
            if (piece is null || !piece.IsShow || !piece.FuncOpen || piece.IsDead) continue;

            // Each piece gets its own try, so one failing piece is logged once and skipped while
            // the rest are still read.
            try
            {
                // Only furniture within the same floor scope as the player's current map belongs
                // to this store.
                if (!config.IsSameFloorScope(playerMap, piece.MapConfigId))
                    continue;
                var read = ReadFurniture(piece, config, items);
                if (read is not null) found.Add(read);
            }
            catch (Exception ex)
            {
                ReportOnce("furniture read", ex);
            }
        }

        return found;
    }

    /// Lines the actions up and starts them. Returns false when that fails, and leaves
    /// nothing half-built in the line.
    public bool TryStart(IReadOnlyList<QueuedAction> queue)
    {
        LeadingRole? role = null;
        try
        {
            role = GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetLeadingRole();
            if (role is null) return false;

            // Each action targets only a furniture id, with a zero position and identity rotation.
            // DoLeadingRoleActionCache then starts the whole batch at once.
            foreach (var action in queue)
                role.AddLeadingRoleAction(action.ActionId, action.FurnitureId, Vector3.zero, Quaternion.identity);
            role.DoLeadingRoleActionCache();
            return true;
        }
        catch (Exception ex)
        {
            ReportOnce("start", ex);
            // role is still null when the lookup itself threw, and then there is nothing to clear.
            if (role is not null) ClearLine(role);
            return false;
        }
    }

    /// True once the game says this furniture was searched.
    public bool IsSearched(long furnitureId)
    {
        try
        {
            // Unknown ids and agents that are not Furniture read as not searched.
            return FurnitureById(furnitureId)?.HasSearched == true;
        }
        catch (Exception ex)
        {
            ReportOnce("searched check", ex);
            return false;
        }
    }

    /// True while the player's line still holds an action at this furniture.
    public bool IsTargetQueued(long furnitureId)
    {
        try
        {
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var role = world?._AgentManager?.GetLeadingRole();
            // Asks the action manager whether the leading role has any action whose target is this
            // furniture id; a missing manager reads as false.
            return role is not null && world!._ActionManager?.HasActionWithTarget(role.InstanceId, furnitureId) == true;
        }
        catch (Exception ex)
        {
            ReportOnce("queue check", ex);
            return false;
        }
    }

    /// True when the player owns a vehicle, and so has a trunk.
    public bool HasTrunk()
    {
        try
        {
            return VehicleConfig.HasVehicle();
        }
        catch (Exception ex)
        {
            ReportOnce("trunk check", ex);
            return false;
        }
    }

    /// Empties a container: into the trunk first, then whatever the trunk could not
    /// take into the player's bag. Returns the stacks left in that container, or 1 when
    /// nothing could be moved.
    public int Take(long containerId)
    {
        try
        {
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var items = world?._ItemManager;
            var role = world?._AgentManager?.GetLeadingRole();
            // 1 also serves as the failure answer, so a caller treats a failed take the same as a
            // container that kept items.
            if (items is null || role is null) return 1;

            // Without a vehicle the trunk is skipped, and the bag move runs only if stacks remain
            // after the trunk. For example, if the trunk leaves 2 stacks and the bag takes 1 of
            // them, the recount below returns 1.
            if (HasTrunk()) items.OnMoveBag(containerId, VehicleConfig.TrunkOwnerId);
            if (StacksIn(items, containerId) > 0) items.OnMoveBag(containerId, role.InstanceId);
            return StacksIn(items, containerId);
        }
        catch (Exception ex)
        {
            ReportOnce("take", ex);
            return 1;
        }
    }

    /// True while the player is on the bag screen.
    public bool IsBagScreenOpen()
    {
        try
        {
            return GameSingleton.Existing<ReduxUISystem>()
                                ?.IsUIActive(Il2CppInterop.Runtime.Il2CppType.Of<WebUI_BackpackUI>()) == true;
        }
        catch (Exception ex)
        {
            ReportOnce("bag screen check", ex);
            return false;
        }
    }

    public void CloseBagScreen()
    {
        try
        {
            // The close action is sent only while the screen is open, so with no window showing
            // this does nothing.
            if (IsBagScreenOpen()) Ac_BackpackUI_Close.SendAction();
        }
        catch (Exception ex)
        {
            ReportOnce("bag screen close", ex);
        }
    }

    public void Stop()
    {
        try
        {
            var world = GameSingleton.Existing<BattleLogicWorld>();
            var role = world?._AgentManager?.GetLeadingRole();
            if (role is null) return;
            // The pending line is cleared first, and then the action manager drops whatever action
            // the role is already carrying out.
            ClearLine(role);
            world!._ActionManager?.ClearAgentAction(role.InstanceId);
        }
        catch (Exception ex)
        {
            ReportOnce("stop", ex);
        }
    }

    private StoreFurniture? ReadFurniture(Furniture furniture, ConfigManager config, ItemManager items)
    {
        var def = config.Get_Config_Furniture(furniture.AgentConfigId);
        var funcIds = def?.FurnitureFunc;
        // Furniture whose config is missing or lists no functions is left out entirely.
        if (def is null || funcIds is null || funcIds.Count == 0) return null;

        // Daily use counts come from the furniture's cooldown component. When the component or a
        // function's entry is missing, the count is 0.
        var usage = AgentTools.GetAgentComponent<FurnitureFuncCDComponent>(furniture)?.GetDailyUsageDict();
        var funcs = new List<FurnitureFunc>();
        for (var i = 0; i < funcIds.Count; i++)
        {
            var funcId = funcIds[i];
            var func = config.Get_Config_FurnitureFunc(funcId);
            if (func is null) continue;

            switch (KindOf(config, func))
            {
                case FuncKind.Other:
                    break;
                case FuncKind.Search:
                    funcs.Add(new FurnitureFunc.Search(
                                  funcId,
                                  ToList(func.ActionIds)
                              )
                             );
                    break;
                case FuncKind.Reward:
                    var used = usage is not null && usage.ContainsKey(funcId) ? usage[funcId] : 0;
                    funcs.Add(new FurnitureFunc.Reward(
                                  funcId,
                                  ToList(func.ActionIds),
                                  func.DailyMax,
                                  used
                              )
                             );
                    break;
                default:
                    // An unknown kind throws. ReadStore catches it, logs it once and drops this
                    // piece of furniture.
                    throw new ArgumentOutOfRangeException(nameof(func), func.ID, "unknown kind of furniture button");
            }
        }

        // Furniture with only Other functions is not returned, so it is never planned.
        if (funcs.Count == 0) return null;

        var instanceId = furniture.InstanceId;
        // HasSearched and the stack count are taken when the store is read, so a container
        // searched earlier that still holds items arrives with its stack count.
        return new StoreFurniture(
            instanceId,
            def.ActionId,
            PositionOf(furniture),
            furniture.HasSearched,
            StacksIn(items, instanceId),
            funcs
        );
    }

    private FuncKind KindOf(ConfigManager config, Config_FurnitureFunc func)
    {
        // Kinds are cached by function id, so a function's actions are looked up only once for the
        // life of this GameStore.
        if (_funcKinds.TryGetValue(func.ID, out var hit)) return hit;

        var actions = func.ActionIds;
        var opensBag = false;
        var allActionsTimed = actions is not null && actions.Count > 0;
        // allActionsTimed starts true only for a non-empty action list, and stays true only if every
        // action exists with During above 0. opensBag turns true if any single action has the
        // OpenBagEffect id and a positive During.
        for (var i = 0; actions is not null && i < actions.Count; i++)
        {
            var action = config.Get_Config_Action(actions[i]);
            allActionsTimed &= action is not null && action.During > 0;
            opensBag |= action is not null && action.EffectConfigID == OpenBagEffect && action.During > 0;
        }

        // Example: two actions with During 3 and 5, RewardSetId 12, DailyMax 2,
        // VisibilityConditionSetId 0 and another chapter make a Reward. The same function with
        // DailyMax 0 is Other.
        var reward = allActionsTimed &&
                     func.RewardSetId > 0 &&
                     func.DailyMax > 0 &&
                     func.VisibilityConditionSetId == 0 &&
                     // Functions of the after-disaster chapter are left out.
                     func.Chapter != AfterDisasterChapter;

        // Search wins when a function qualifies as both Search and Reward.
        var kind = opensBag ? FuncKind.Search : reward ? FuncKind.Reward : FuncKind.Other;
        _funcKinds[func.ID] = kind;
        return kind;
    }

    /// <summary>
    /// TryCast gives null when the agent is not a Furniture.
    /// </summary>
    private static Furniture? FurnitureById(long furnitureId) =>
        GameSingleton.Existing<BattleLogicWorld>()?._AgentManager?.GetAgent(furnitureId)?.TryCast<Furniture>();

    private static int StacksIn(ItemManager items, long ownerId) => items.GetItemDataList(ownerId)?.Count ?? 0;

    private static Spot PositionOf(BaseAgent agent)
    {
        var transform = AgentTools.GetAgentComponent<TransformComponent>(agent);
        if (transform is null) return default;
        var position = transform.Position;
        return new Spot(position.x, position.y, position.z);
    }

    /// <summary>
    /// Copies a game list into a managed List; a null source gives an empty one.
    /// </summary>
    private static List<int> ToList(Il2CppSystem.Collections.Generic.List<int>? ids)
    {
        var list = new List<int>();
        for (var i = 0; ids is not null && i < ids.Count; i++) list.Add(ids[i]);
        return list;
    }

    /// <summary>
    /// Has its own try, so a failure to clear is logged under its own label and never hides the
    /// failure that led here.
    /// </summary>
    private void ClearLine(LeadingRole role)
    {
        try
        {
            role.ClearLeadingRoleActionCache();
        }
        catch (Exception ex)
        {
            ReportOnce("clear line", ex);
        }
    }

    private void ReportOnce(string operation, Exception ex)
    {
        // HashSet.Add returns false for a label already seen, so each operation label is logged at
        // most once per GameStore.
        if (_reportedFailures.Add(operation)) _log($"{operation} failed (each kind reported once): {ex}");
    }

    private readonly Action<string> _log;
    private readonly HashSet<string> _reportedFailures = new();
    private readonly Dictionary<int, FuncKind> _funcKinds = new();

    private enum FuncKind
    {
        Other,
        Search,
        Reward
    }
}
