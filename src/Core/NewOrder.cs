namespace LootAllPreDisaster.Core;

// An order given to a character, and whether the player gave it.
public readonly record struct NewOrder(long OwnerId, bool IsFromPlayer);
