/*
 * Stand-in for the toolkit mod (ExiledToolkit): the mods menu keeps its entries for the host to ask
 * and click, toasts are printed and kept for the host to read, and live settings call back on each
 * change of a watched config entry.
 */
using BepInEx.Configuration;

namespace ExiledToolkit;

public sealed class ModsMenuEntry(string id, string label, Action onClick)
{
    public string Id { get; } = id;
    public string Label { get; } = label;
    public string? ChineseLabel { get; init; }
    public string? Title { get; init; }
    public string? ChineseTitle { get; init; }
    public string? Icon { get; init; }
    public int Order { get; init; }
    public Func<bool> IsShown { get; init; } = () => true;

    /// The player's click on the entry.
    public void Click() => onClick();
}

public static class ModsMenu
{
    public static readonly List<ModsMenuEntry> Entries = [];

    public static void Add(ModsMenuEntry entry) => Entries.Add(entry);
}

public enum ToastKind
{
    Info,
    Warning,
    Error,
}

public sealed record ToastRequest(string Source, string Message)
{
    public ToastKind Kind { get; init; }
}

public static class Toasts
{
    public static readonly List<ToastRequest> Shown = [];

    public static void Show(ToastRequest toast)
    {
        Shown.Add(toast);
        Console.WriteLine($"[toast {toast.Kind}] {toast.Source}: {toast.Message}");
    }
}

public static class LiveSettings
{
    /// Runs onChange at once and again after each change of a watched entry.
    public static void Watch(Action onChange, params ConfigEntryBase[] entries)
    {
        foreach (var entry in entries) entry.SettingChanged += (_, _) => onChange();
        onChange();
    }
}
