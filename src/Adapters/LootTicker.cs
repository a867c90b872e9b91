/*
 * Runs every function in the static Checks list once per Unity frame, passing real time since
 * startup. Anything a check throws is logged here and never reaches Unity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LootAllPreDisaster.Adapters;

/// One Update, owned by this mod: it runs every registered check once per frame.
public sealed class LootTicker : MonoBehaviour
{
    // The cap is on the *kinds* of failure seen, never on how many frames have failed,
    // so a persistent problem cannot flood the log.
    private const int MaxReportedFailures = 20;

    /// Each entry is one thing to do every frame.
    internal static readonly List<Action<float>> Checks = new();

    internal static Action<string> Log = _ => { };

    private static readonly HashSet<string> ReportedFailures = new();

    /// <summary>
    /// Il2CppInterop builds the managed side of an injected MonoBehaviour through this pointer
    /// constructor.
    /// </summary>
    public LootTicker(nint pointer) : base(pointer) { }

    // Each distinct kind of failure is reported once, up to the cap.
    private static void ReportFailure(Exception ex)
    {
        var key = ex.GetType().FullName + ": " + ex.Message;
        // Example: the same exception type and message thrown on every frame adds one key and one
        // log line. The 20th distinct key also logs the notice below, and after that this returns
        // early every time.
        if (ReportedFailures.Count >= MaxReportedFailures || !ReportedFailures.Add(key)) return;

        Log("update failed (each distinct failure reported once): " + ex);
        if (ReportedFailures.Count == MaxReportedFailures)
            Log(MaxReportedFailures + " distinct update failures reported; further ones are not logged");
    }

    private void Update()
    {
        // realtimeSinceStartup keeps running while the game is paused or time-scaled, so the
        // timings of the checks follow wall-clock time.
        var now = Time.realtimeSinceStartup;
        foreach (var check in Checks)
        {
            try
            {
                check(now);
            }
            catch (Exception ex)
            {
                // A check must never escape into Unity and end the ticker with it.
                ReportFailure(ex);
            }
        }
    }
}
