using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game from the host, as a player would, in a fresh data folder.
static class Game
{
    public static string Data;

    public static void Start(params string[] args)
    {
        // A fresh folder for each Start, so no test reads another test's saves. Restart keeps the
        // folder.
        Data = Path.Combine(Path.GetTempPath(), "racingsimulator-tests", Guid.NewGuid().ToString("N"));
        Restart(args);
    }

    // Starts the program again on the same data.
    public static void Restart(params string[] args)
    {
        Engine.Output = null;
        float seconds;
        bool realtime;
        string[] all = new string[args.Length + 2];
        args.CopyTo(all, 0);
        all[args.Length] = "--data";
        all[args.Length + 1] = Data;
        // The seconds and realtime outputs of Setup are not used here.
        Host.Setup(all, out seconds, out realtime);
        // One short step, so the scene's first frames have run before a test reads anything.
        Run(0.05f);
    }

    /// <summary>
    /// Advance takes an absolute time. It is unscaled, so frames still run while timeScale is 0.
    /// </summary>
    public static void Run(float seconds) { Host.Advance(Time.unscaledTime + seconds); }

    // Runs frames until the condition holds (false when it did not within the time).
    public static bool RunUntil(Func<bool> condition, float seconds)
    {
        float end = Time.unscaledTime + seconds;
        while (!condition() && Time.unscaledTime < end) Run(Host.FrameTime);
        // The condition is checked once more, so a condition that comes true on the last frame
        // still counts.
        return condition();
    }

    // A race started on a road: the countdown is over and the player's car drives by itself.
    public static RoarCar Drive(string road, string mode, params string[] more)
    {
        string[] args = new string[more.Length + 4];
        new[] { "--scene", road, "--mode", mode }.CopyTo(args, 0);
        more.CopyTo(args, 4);
        Start(args);
        Assert.True(RunUntil(() => GameManager.Instance.IsPlaying(), 4f));
        return GameManager.Instance.m_playerCar;
    }

    public static bool Ended() { return GameManager.Instance.State == GameManager.GameState.End; }

    /// <summary>
    /// Matches any recorded event that contains the text. A short text can therefore match several
    /// events.
    /// </summary>
    public static bool Printed(string text) { lock (Engine.Events) return Engine.Events.Exists(e => e.Contains(text)); }
}
