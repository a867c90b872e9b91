/*
 * The start by hand: plays the host and no more. It sets up the example store, writes the mode from
 * its argument (1, 2 or 3) into the mod's config file, has the loader load the plug-in, clicks the
 * menu entry and runs frames until the run ends. The stand-ins print the mod's log and its toasts
 * as they come; this prints where the player stands, the bag window and where
 * the items are.
 */
using BepInEx.Unity.IL2CPP;
using Example;
using ExiledToolkit;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Il2CppInterop.Runtime;
using LootAllPreDisaster;

ExampleStore.WriteMode(args.FirstOrDefault() ?? "2");
ExampleStore.NewGame();
IL2CPPChainloader.LoadPlugin<Plugin>();

var entry = ModsMenu.Entries.Single();
Console.WriteLine($"menu entry \"{entry.Label}\" shown: {entry.IsShown()}");
var from = ExampleStore.Log().Length;
entry.Click();
ExampleStore.RunUntilEnded(from);

var at = AgentTools.GetAgentComponent<TransformComponent>(BattleLogicWorld.Instance._AgentManager.GetLeadingRole()!)!.Position;
Console.WriteLine($"you stand at ({at.x}, {at.y}, {at.z})");
Console.WriteLine("bag window open: " + ReduxUISystem.Instance.IsUIActive(Il2CppType.Of<WebUI_BackpackUI>()));
var items = BattleLogicWorld.Instance._ItemManager;
foreach (var owner in items.Owners)
    Console.WriteLine($"{ExampleStore.Names.GetValueOrDefault(owner, "owner " + owner)}: {string.Join(", ", items.GetItemDataList(owner)!.Select(stack => stack.Name))}");
