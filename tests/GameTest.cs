using System;
using System.IO;
using MoreMountains.NiceVibrations;
using Tabtale;
using TabTale.Plugins.PSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test is a new run of the example's game, with its prefs in a file of its own.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter Log = new StringWriter();
    private readonly string m_prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

    protected GameTest()
    {
        Console.SetOut(Log);
        Host.Reset();
        Host.PrefsPath = m_prefs;
        MMVibrationManager.Pulses.Clear();
        RateUsService.DidSeePopup = false;
        DebugToggleLevels.showAllLevels = false;
        PSDKWrapper.DebugDisableAd = false;
        Scenes.Register();
    }

    public void Dispose()
    {
        Host.Reset();
        File.Delete(m_prefs);
    }

    protected static PSDKMgr Sdk { get { return PSDKMgr.Instance; } }

    /// <summary>
    /// Starts a run; with the tutorial done it opens on the grid.
    /// </summary>
    protected static void Start(bool tutorialDone = true)
    {
        if (tutorialDone)
            PlayerPrefs.SetInt("Tutorial", 1);
        Host.Start();
        Host.Run(0.5f);
    }

    protected static void Play(int scene)
    {
        Start();
        GameManager.Instance.LoadLevel(scene == 5 ? 1 : 0, scene, false);
        Host.Run(0.5f);
    }

    protected static GameObject Find(string name, int n = 1)
    {
        return Commands.Find(name, n);
    }

    protected static bool Click(string name, int n = 1)
    {
        var go = Find(name, n);
        return go != null && Host.Click(go.GetComponent<Button>());
    }

    protected static PullRope Rope(int n = 0)
    {
        return UnityEngine.Object.FindObjectsOfType<PullRope>()[n];
    }

    /// <summary>
    /// The finger's world point for a step along a rope's circle; the handle rides 0.5 above it.
    /// </summary>
    protected static Vector3 At(float[] rope, float step, float radius)
    {
        double angle = (rope[3] + rope[4] * step) * Math.PI / 180;
        return new Vector3(rope[0] + radius * (float)Math.Cos(angle), rope[1] + radius * (float)Math.Sin(angle) - 0.5f);
    }

    /// <summary>
    /// Touches the rope's handle and drags it round the outside of its pins up to the given step, then
    /// with dock onto the dock and lets go.
    /// </summary>
    protected static void Pull(float[] rope, float upTo, bool dock = true)
    {
        Commands.Touch(At(rope, 0, rope[2]) + Vector3.up * 0.5f);
        for (float step = 0.2f; step <= upTo + 0.01f; step += 0.2f)
            Commands.Drag(At(rope, step, rope[2] + 0.4f));
        if (!dock)
            return;
        Commands.Drag(At(rope, upTo, rope[2]));
        Host.Run(0.5f);
        Release();
    }

    protected static void Release()
    {
        Commands.Run("release");
        Host.Run(0.5f);
    }

    protected static void Win(int scene)
    {
        foreach (var rope in Scenes.Levels[scene - 1])
            Pull(rope, rope[5]);
        Host.Run(3);
    }
}
