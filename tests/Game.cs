using System;
using System.IO;
using System.Linq;
using EventRental;
using UnityEngine;

/// <summary>
/// A test's own save folder and a game started through the host; quit and cleaned up after.
/// </summary>
public abstract class Game : IDisposable
{
    protected readonly string Config = Path.Combine(Path.GetTempPath(), "er-game-" + Guid.NewGuid().ToString("N"));
    protected Host Host;
    protected string Data => Application.persistentDataPath;
    protected Game() { Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Config); }
    protected Host Start(string mode) { Host?.Quit(); return Host = new Host(mode); }
    protected void Restart(string mode) { Host.Quit(); Host = new Host(mode); }
    protected bool Shows(string text) => Host.Shows(text);
    protected void Click(string label) { if (!Host.Click(label)) throw new Exception("not on screen: " + label + "\n" + string.Join("\n", Host.Screen().Select(l => l.Text))); }
    protected DrawnLabel Label(string text, int index = 0) => Host.Screen().Where(l => l.Text == text).ElementAt(index);
    protected void Click(string label, int index) { var l = Label(label, index); Host.Click(l.Rect.center.x, l.Rect.center.y); }
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
    public void Dispose()
    {
        Host?.Quit();
        if (Directory.Exists(Config)) Directory.Delete(Config, true);
    }
}
