using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program as the host does, with a fresh save folder, and records what it prints.</summary>
public sealed class GameRun
{
    public readonly string Saves = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    public readonly StringWriter Output = new StringWriter();

    public GameRun Start(string scene = "MainMenu")
    {
        Scaleform.ScaleformRuntime.Reset(); FB.Reset(); SwrveSDK.Reset(); AndroidPlugin.Reset(); GameServers.Reset();
        EngineHost.Reset();
        // A new process starts with no purchase under way.
        IAPUnityShell.IAPPending = IAPUnityShell.restoringPurchases = false;
        EngineHost.Output = Output;
        Program.Start(scene, Program.FindResources(), Saves);
        return this;
    }

    /// <summary>Leaves the program as a user does, then starts it again on the same saves.</summary>
    public GameRun Restart()
    {
        Program.Run("quit");
        // The save is written asynchronously: wait until its file is closed.
        for (int i = 0; i < 100; i++)
        {
            try { File.Open(Path.Combine(Saves, "save.dat"), FileMode.Open, FileAccess.Read, FileShare.None).Dispose(); break; }
            catch (IOException) { System.Threading.Thread.Sleep(50); }
        }
        Output.GetStringBuilder().Clear();
        return Start();
    }

    public void Do(params string[] commands)
    {
        foreach (string command in commands) Program.Run(command);
    }

    public string Text => Output.ToString();
}
