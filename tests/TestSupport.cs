using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh play: the engine and the game's static fields are reset, the save folder is new,
/// and every error or exception logged during the test is collected.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly List<string> errors = new List<string>();
    protected readonly List<string> log = new List<string>();
    protected readonly string dataPath;

    protected GameTest()
    {
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Reload();
    }

    /// <summary>A new play, as Unity's domain reload makes it: the engine and the game's static fields reset, on the same save.</summary>
    protected void Reload()
    {
        Engine.Reset(typeof(AudioManager).Assembly, typeof(Scene).Assembly);
        Application.persistentDataPath = dataPath;
        Application.logMessageReceived += (msg, stack, type) =>
        {
            log.Add(msg);
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert) errors.Add(msg);
        };
    }

    /// <summary>Creates an object under parent (or at the root), with a RectTransform and the given components.</summary>
    protected static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        List<Type> types = new List<Type>(components);
        types.Insert(0, typeof(RectTransform));
        GameObject go = new GameObject(name, types.ToArray());
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    public void Dispose()
    {
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}

/// <summary>A test that plays through the example's scene, driven by the host's commands (tap, type, touch, wait, screen).</summary>
public abstract class SceneTest : GameTest
{
    /// <summary>Starts the game, with the given remote settings (e.g. "\"EconomicsActive\": true") when there are any.</summary>
    protected void StartGame(string remoteSettings = null)
    {
        if (remoteSettings != null)
        {
            RemoteSettings.file = Path.Combine(dataPath, "remote.json");
            File.WriteAllText(RemoteSettings.file, "{" + remoteSettings + "}");
        }
        Commands.Start();
    }

    /// <summary>Quits as the host does (Commands.Quit), then starts the game again on the same save.</summary>
    protected void Restart(string remoteSettings = null)
    {
        Commands.Quit();
        Reload();
        StartGame(remoteSettings);
    }

    /// <summary>Runs each command line; returns what they printed.</summary>
    protected string Do(params string[] lines)
    {
        string output = "";
        foreach (string line in lines) output += Commands.Run(line);
        return output;
    }

    protected string Screen() { return Commands.Run("screen"); }

    protected static GameObject Find(string name)
    {
        foreach (GameObject go in Engine.AllGameObjects())
            if (go.name == name) return go;
        return null;
    }
}

