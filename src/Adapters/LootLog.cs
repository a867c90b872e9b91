/*
 * Sends each mod message to the BepInEx log and appends it, with a millisecond timestamp, to a
 * file of its own. TrimIfLarge keeps that file small by cutting from the front. The lock on _gate
 * makes appends and trims take turns, and every failure is swallowed so logging never throws into
 * its caller.
 */
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using LootAllPreDisaster.Core;

namespace LootAllPreDisaster.Adapters;

/// Everything this mod writes about itself, to BepInEx and to a file of its own.
internal sealed class LootLog
{
    // Check the size first, and only then cut at a line boundary.
    private const long TrimAboveBytes = 1024 * 1024;
    private const int KeepBytes = 200 * 1024;

    public LootLog(ManualLogSource bepinex, string path)
    {
        _bepinex = bepinex;
        _path = path;
    }

    public void Write(string message)
    {
        try
        {
            // Hook failures are written as errors. Writing must never throw.
            if (HookFailure.Is(message)) _bepinex.LogError(message);
            else _bepinex.LogInfo(message);
        }
        catch (Exception)
        {
        }

        lock (_gate)
        {
            try
            {
                File.AppendAllText(_path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }

    public void TrimIfLarge()
    {
        lock (_gate)
        {
            try
            {
                var info = new FileInfo(_path);
                if (!info.Exists || info.Length <= TrimAboveBytes) return;

                var bytes = File.ReadAllBytes(_path);
                var cutHere = bytes.Length - KeepBytes;
                // Example: a 1.5 MB file keeps its last 200 KB, starting just after the first
                // newline at or past that point. With no newline there, IndexOf gives -1 and the
                // cut falls exactly at the 200 KB mark.
                var lineEnd = Array.IndexOf(bytes, (byte)'\n', cutHere) + 1;
                File.WriteAllBytes(_path, bytes[(lineEnd > 0 ? lineEnd : cutHere)..]);
            }
            catch (Exception)
            {
            }
        }
    }

    private readonly ManualLogSource _bepinex;
    private readonly string _path;
    private readonly object _gate = new();
}
