/*
 * Sets up the mod at load time. It opens a trimmed log, binds the loot mode setting and keeps a
 * live copy of it, then builds the loot controller around a game store. Harmony patches for orders
 * and bag windows are applied, and each bag-window opening is routed to the controller. The
 * controller then becomes a mod menu entry: a click starts a run, and the controller decides
 * whether the entry is shown. Its Tick is also registered with a ticker component that is added to
 * the plugin.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using ExiledToolkit;
using HarmonyLib;
using LootAllPreDisaster.Adapters;
using LootAllPreDisaster.Core;

namespace LootAllPreDisaster;

[BepInPlugin(Guid, "Loot All Pre-Disaster", Version)]
[BepInDependency("com.dev.survivallog.exiledtoolkit", ">=0.5.0")]
public sealed class Plugin : BasePlugin
{
    private const string Guid = "com.dev.survivallog.lootallpredisaster";
    private const string Version = "0.1.1";
    private const string Icon =
        "M5 4h14v4H5zM6 9h12l-1 11H7zM12 11v6M9.5 14.5 12 17l2.5-2.5";

    public override void Load()
    {
        var log = new LootLog(Log, Path.Combine(Paths.BepInExRootPath, "loot-all-pre-disaster.log"));
        log.TrimIfLarge();
        log.Write($"===== Loot All Pre-Disaster {Version} started");

        // The default is 1, and the acceptable range keeps stored values between 1 and 3; ModeFrom
        // still maps any other value to mode 1.
        var mode = Config.Bind("Loot", "Mode", 1, new ConfigDescription(
            "How a press loots the store. 1: walk to each container and interaction; each container's bag window "
            + "opens and you take what you want. 2: walk to each one and take everything at once "
            + "with no window, into the trunk first if you have a car or shopping cart, then the bag. "
            + "3: take everything at once with no window and no walking; each action still takes its normal time."
            + "\n按下后如何搜寻商店。1：走到每个容器和互动处；每个容器的背包窗口会打开，由你自己拿取想要的物品。"
            + "2：走到每一处，不打开窗口直接拿走全部物品，有汽车或购物车时先放进后备箱，再放进背包。"
            + "3：不打开窗口、不走动，直接拿走全部物品；每个动作仍需正常的时间。",
            new AcceptableValueRange<int>(1, 3)));
        // The controller gets a getter rather than a value, so every call sees the mode as it was
        // last edited, with no restart.
        var settings = WatchSettings(mode, log.Write);

        var controller = new LootController(new GameStore(log.Write), settings, log.Write);
        var harmony = new Harmony(Guid);
        OrderPatch.Apply(harmony, log.Write);
        BagWindowPatch.Apply(harmony, log.Write);
        BagWindowPatch.Opened = controller.OnBagWindowOpened;

        ModsMenu.Add(new ModsMenuEntry("lootallpredisaster.loot", Texts.MenuLabel.English, controller.OnClick)
        {
            ChineseLabel = Texts.MenuLabel.Chinese, Title = Texts.MenuTitle.English, ChineseTitle = Texts.MenuTitle.Chinese,
            Icon = Icon, Order = 300, IsShown = controller.IsShown,
        });

        // The static ticker gets its log and the controller's Tick before the component is added.
        LootTicker.Log = log.Write;
        LootTicker.Checks.Add(controller.Tick);
        AddComponent<LootTicker>();
    }

    // Starts from walking and opening; each edit of the mode re-reads it and logs the new value.
    private static Func<LootSettings> WatchSettings(ConfigEntry<int> mode, Action<string> log)
    {
        var current = new LootSettings(LootMode.WalkAndOpen);
        LiveSettings.Watch(() =>
        {
            // Both lambdas capture current, so replacing it here is what the returned getter
            // returns on its next call.
            current = new LootSettings(LootSettings.ModeFrom(mode.Value));
            log($"settings: mode {(int)current.Mode}");
        }, mode);
        return () => current;
    }
}
