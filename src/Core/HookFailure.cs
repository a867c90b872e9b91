/*
 * Lets callers recognise a failed patch install by an ordinal prefix match on the message.
 */
using System;

namespace LootAllPreDisaster.Core;

// The prefix of the message written when a patch could not be installed.
public static class HookFailure
{
    public const string Prefix = "could not hook";

    public static bool Is(string message) => message.StartsWith(Prefix, StringComparison.Ordinal);
}
