namespace LootAllPreDisaster.Core;

// A furniture interaction queued for the run.
public readonly record struct QueuedAction(int ActionId, long FurnitureId);
