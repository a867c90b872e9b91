/*
 * Holds a line in two languages and returns one by a flag.
 */
namespace LootAllPreDisaster.Core;

/// <summary>A line spoken to the player; English is the fallback for every language.</summary>
public sealed record Text(string English, string Chinese)
{
    public string Pick(bool isChinese) => isChinese ? this.Chinese : this.English;
}
