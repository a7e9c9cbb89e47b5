using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A program started as a new user starts it, with its own empty data folders.</summary>
public class Session : IDisposable
{
    public readonly Player Player;
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    public Session(string program, float startSeconds = 6, string prefs = null)
    {
        Settings.Set("persistentDataPath", Path.Combine(Dir, "persistent"));
        Settings.Set("dataPath", Path.Combine(Dir, "data"));
        Settings.Set("playerPrefsFile", Path.Combine(Dir, "prefs.txt"));
        Settings.Set("cameraImage", "");
        Settings.Set("albumImage", "");
        if (prefs != null) { Directory.CreateDirectory(Dir); File.WriteAllText(Path.Combine(Dir, "prefs.txt"), prefs); }
        Player = new Player(program);
        Player.Run(startSeconds);
    }

    /// <summary>Runs the commands and returns what was logged meanwhile.</summary>
    public string Do(params string[] commands)
    {
        int start = Engine.Log.Count;
        foreach (var c in commands) Player.Execute(c);
        return string.Join("\n", Engine.LogFrom(start));
    }

    /// <summary>Lets the game run until done holds (threads and requests run on the real clock).</summary>
    public bool WaitUntil(Func<bool> done, int seconds = 40)
    {
        for (int i = 0; i < seconds * 2; i++)
        {
            if (done()) return true;
            Player.Run(0.5f);
        }
        return false;
    }

    /// <summary>Lets the game run until the log shows the text.</summary>
    public bool WaitFor(string text, int seconds = 40)
    {
        return WaitUntil(() => Engine.LogFrom(0).Any(l => l.Contains(text)), seconds);
    }

    public string Show(string path = null) { return Do(path == null ? "show" : "show " + path); }

    public void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
