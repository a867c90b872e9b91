/*
 * Stand-in for the game (GameCore.HotUpdate, .Battle.Logic, .ReduxUI), not the game: its singletons,
 * configs, agents, items, action line and bag screen, with behaviour only as far as the mod's jobs
 * need it. Each frame the action manager carries out the agents' actions for their During seconds:
 * a furniture's walk action moves the agent there, an action with the open-bag effect marks the
 * furniture searched and opens the bag window, and a furniture func's last action counts a daily use.
 */
using System.Runtime.CompilerServices;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;
using GameList = Il2CppSystem.Collections.Generic;

namespace GameCore.HotUpdate
{
    public abstract class BaseSingleton<T> where T : BaseSingleton<T>, new()
    {
        private static T? _instance;

        /// Made on first read.
        public static T Instance => _instance ??= new T();

        public static bool IsInstanceCreated => _instance is not null;

        /// For a host: drops the instance, as leaving a game does.
        public static void DestroyInstance() => _instance = null;
    }

    public sealed class SettingManager : BaseSingleton<SettingManager>
    {
        public bool Chinese;

        public bool IsChinese() => Chinese;
    }

    public sealed class Config_Furniture
    {
        public int ID;
        /// The walk to this furniture.
        public int ActionId;
        public GameList.List<int> FurnitureFunc = new();
    }

    public sealed class Config_FurnitureFunc
    {
        public int ID;
        public GameList.List<int> ActionIds = new();
        public int RewardSetId;
        public int DailyMax;
        public int VisibilityConditionSetId;
        public int Chapter;
    }

    public sealed class Config_Action
    {
        public int ID;
        public float During;
        public int EffectConfigID;
    }

    public sealed class ConfigManager : BaseSingleton<ConfigManager>
    {
        public const int OpenBagEffect = 7;

        public readonly Dictionary<int, Config_Furniture> Furnitures = new();
        public readonly Dictionary<int, Config_FurnitureFunc> FurnitureFuncs = new();
        public readonly Dictionary<int, Config_Action> Actions = new();
        /// Map id to floor scope: the floors of one building share a scope.
        public readonly Dictionary<int, int> FloorScopes = new();

        public Config_Furniture? Get_Config_Furniture(int id) => Furnitures.GetValueOrDefault(id);

        public Config_FurnitureFunc? Get_Config_FurnitureFunc(int id) => FurnitureFuncs.GetValueOrDefault(id);

        public Config_Action? Get_Config_Action(int id) => Actions.GetValueOrDefault(id);

        public bool IsSameFloorScope(int mapId, int otherMapId) =>
            mapId == otherMapId || FloorScopes.TryGetValue(mapId, out var scope)
            && FloorScopes.TryGetValue(otherMapId, out var other) && scope == other;
    }
}

namespace GameCore.HotUpdate.Battle.Logic
{
    public sealed class BattleLogicWorld : BaseSingleton<BattleLogicWorld>
    {
        public readonly AgentManager _AgentManager = new();
        public readonly GameTimeManager _GameTimeManager = new();
        public readonly ItemManager _ItemManager = new();
        public readonly ActionManager _ActionManager = new();

        static BattleLogicWorld() => Time.GameFrame += seconds =>
        {
            if (IsInstanceCreated) Instance._ActionManager.Run(seconds);
        };
    }

    public enum WorldStateType
    {
        BeforeDisaster,
        AfterDisaster,
    }

    public sealed class GameTimeManager
    {
        public WorldStateType WorldStateType = WorldStateType.BeforeDisaster;
    }

    public static class ExploreSearchStateManager
    {
        /// For a host: the map the player is on; none before a map is entered.
        public static int? CurrentMapId;

        public static int GetCurrentMapId() => CurrentMapId ?? throw new InvalidOperationException("no map entered");
    }

    public sealed class TransformComponent
    {
        public Vector3 Position;
    }

    public sealed class FurnitureFuncCDComponent
    {
        private readonly GameList.Dictionary<int, int> _dailyUsage = new();

        public GameList.Dictionary<int, int> GetDailyUsageDict() => _dailyUsage;

        internal void Use(int funcId) => _dailyUsage[funcId] = _dailyUsage.GetValueOrDefault(funcId) + 1;
    }

    public static class AgentTools
    {
        public static T? GetAgentComponent<T>(BaseAgent agent) where T : class => agent.Components.OfType<T>().FirstOrDefault();
    }

    public class BaseAgent(long instanceId, int agentConfigId, Vector3 position) : Il2CppObjectBase
    {
        public long InstanceId { get; } = instanceId;
        public int AgentConfigId { get; } = agentConfigId;
        public readonly List<object> Components = [new TransformComponent { Position = position }];
    }

    public sealed class Furniture : BaseAgent
    {
        public Furniture(long instanceId, int agentConfigId, int mapConfigId, Vector3 position)
            : base(instanceId, agentConfigId, position)
        {
            MapConfigId = mapConfigId;
            Components.Add(new FurnitureFuncCDComponent());
        }

        public int MapConfigId { get; }
        public bool IsShow = true;
        public bool FuncOpen = true;
        public bool IsDead;
        public bool HasSearched;
    }

    public sealed record AgentAction(int ActionId, long TargetId);

    public sealed class LeadingRole(long instanceId, Vector3 position) : BaseAgent(instanceId, 0, position)
    {
        private readonly List<AgentAction> _cache = [];

        /// Caches an action; the game refuses an action id its config lacks.
        public void AddLeadingRoleAction(int actionId, long targetId, Vector3 position, Quaternion rotation)
        {
            if (ConfigManager.Instance.Get_Config_Action(actionId) is null)
                throw new ArgumentException($"no action config {actionId}", nameof(actionId));
            _cache.Add(new AgentAction(actionId, targetId));
        }

        /// Hands the cache to the action manager as the player's order.
        public void DoLeadingRoleActionCache()
        {
            var order = _cache.ToList();
            _cache.Clear();
            BattleLogicWorld.Instance._ActionManager.AddAgentOrder(InstanceId, true, order);
        }

        public void ClearLeadingRoleActionCache() => _cache.Clear();
    }

    public sealed class AgentManager
    {
        private readonly Dictionary<long, BaseAgent> _agents = new();

        public readonly HashSet<int> HomeMapIds = [];

        /// For a host: puts an agent into the world.
        public T Add<T>(T agent) where T : BaseAgent
        {
            _agents[agent.InstanceId] = agent;
            return agent;
        }

        public LeadingRole? GetLeadingRole() => _agents.Values.OfType<LeadingRole>().FirstOrDefault();

        public GameList.List<Furniture> GetAllFurnitures() => new(_agents.Values.OfType<Furniture>());

        public BaseAgent? GetAgent(long instanceId) => _agents.GetValueOrDefault(instanceId);

        public bool IsHomeMap(int mapId) => HomeMapIds.Contains(mapId);
    }

    public sealed record ItemData(string Name);

    /// Stacks per owner (containers, agents' bags, the trunk), each owner with a capacity in stacks.
    public sealed class ItemManager
    {
        private readonly Dictionary<long, GameList.List<ItemData>> _stacks = new();
        private readonly Dictionary<long, int> _capacities = new();

        /// For a host: gives an owner room for this many stacks, holding these.
        public void SetBag(long ownerId, int capacity, params string[] stacks)
        {
            _capacities[ownerId] = capacity;
            _stacks[ownerId] = new(stacks.Select(name => new ItemData(name)));
        }

        public IEnumerable<long> Owners => _stacks.Keys;

        public GameList.List<ItemData>? GetItemDataList(long ownerId) => _stacks.GetValueOrDefault(ownerId);

        /// Moves stacks while the receiver has room; an owner with no bag throws.
        public void OnMoveBag(long fromId, long toId)
        {
            var from = _stacks[fromId];
            var to = _stacks[toId];
            while (from.Count > 0 && to.Count < _capacities[toId])
            {
                to.Add(from[0]);
                from.RemoveAt(0);
            }
        }
    }

    public static class VehicleConfig
    {
        public const long TrunkOwnerId = -1;

        /// The player has a vehicle when its trunk exists.
        public static bool HasVehicle() =>
            BattleLogicWorld.IsInstanceCreated && BattleLogicWorld.Instance._ItemManager.GetItemDataList(TrunkOwnerId) is not null;
    }

    public sealed class ActionManager
    {
        private sealed class Line(List<AgentAction> actions)
        {
            public readonly List<AgentAction> Actions = actions;
            public float Elapsed;
        }

        private readonly Dictionary<long, Line> _lines = new();

        /// Every new order of any agent passes here; it replaces what the agent was doing.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddAgentOrder(long ownerId, bool isPlayerOrder, List<AgentAction> actions) =>
            _lines[ownerId] = new Line(actions.ToList());

        /// True while an action of this agent at this target waits or runs.
        public bool HasActionWithTarget(long ownerId, long targetId) =>
            _lines.TryGetValue(ownerId, out var line) && line.Actions.Any(action => action.TargetId == targetId);

        public void ClearAgentAction(long ownerId) => _lines.Remove(ownerId);

        internal void Run(float seconds)
        {
            foreach (var (ownerId, line) in _lines.ToList())
            {
                if (line.Actions.Count == 0) continue;
                var action = line.Actions[0];
                line.Elapsed += seconds;
                if (line.Elapsed < (ConfigManager.Instance.Get_Config_Action(action.ActionId)?.During ?? 0)) continue;
                line.Actions.RemoveAt(0);
                line.Elapsed = 0;
                Finish(ownerId, action);
            }
        }

        private static void Finish(long ownerId, AgentAction action)
        {
            var agents = BattleLogicWorld.Instance._AgentManager;
            var configs = ConfigManager.Instance;
            if (agents.GetAgent(action.TargetId) is not Furniture furniture || agents.GetAgent(ownerId) is not { } owner) return;
            var def = configs.Get_Config_Furniture(furniture.AgentConfigId);
            if (def?.ActionId == action.ActionId)
                AgentTools.GetAgentComponent<TransformComponent>(owner)!.Position =
                    AgentTools.GetAgentComponent<TransformComponent>(furniture)!.Position;

            if (configs.Get_Config_Action(action.ActionId)?.EffectConfigID == ConfigManager.OpenBagEffect)
            {
                furniture.HasSearched = true;
                Ac_BackpackUI_OpenUI.SendAction(new() { new Data_Bag(furniture.InstanceId), new Data_Bag(ownerId) }, true, furniture.InstanceId);
            }

            foreach (var funcId in def?.FurnitureFunc ?? [])
                if (configs.Get_Config_FurnitureFunc(funcId)?.ActionIds is [.., var last] && last == action.ActionId)
                    AgentTools.GetAgentComponent<FurnitureFuncCDComponent>(furniture)?.Use(funcId);
        }
    }
}

namespace GameCore.HotUpdate.ReduxUI
{
    public sealed class ReduxUISystem : BaseSingleton<ReduxUISystem>
    {
        internal readonly HashSet<Il2CppSystem.Type> Active = [];

        public bool IsUIActive(Il2CppSystem.Type type) => Active.Contains(type);
    }

    public sealed class WebUI_BackpackUI { }

    public sealed record Data_Bag(long OwnerId);

    public static class Ac_BackpackUI_OpenUI
    {
        /// Opens the bag window over these bags.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendAction(GameList.List<Data_Bag> bags, bool waits, long furnitureId) =>
            ReduxUISystem.Instance.Active.Add(Il2CppType.Of<WebUI_BackpackUI>());
    }

    public static class Ac_BackpackUI_Close
    {
        public static void SendAction() => ReduxUISystem.Instance.Active.Remove(Il2CppType.Of<WebUI_BackpackUI>());
    }
}
