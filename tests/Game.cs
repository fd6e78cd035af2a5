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
    protected void ClickStarting(string prefix) => Click(Host.Screen().Last(l => l.Text.StartsWith(prefix)).Text);
    protected void Click(string label, int index) { var l = Label(label, index); Host.Click(l.Rect.center.x, l.Rect.center.y); }
    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
    protected GarageShift G => Find<GarageShift>();
    protected Season S => G.State;
    protected string Dump() => string.Join("\n", Host.Screen().Select(l => l.Text));

    /// <summary>Starts the garage and enters it from the title screen.</summary>
    protected void Enter() { Start("garage"); Host.Key(KeyCode.Return); }

    /// <summary>Walks with the arrow keys, first along x, then along z (the camera looks north).</summary>
    protected void Go(float x, float z)
    {
        Step(() => G.walker.transform.position.x, x, KeyCode.D, KeyCode.A);
        Step(() => G.walker.transform.position.z, z, KeyCode.W, KeyCode.S);
    }
    void Step(Func<float> at, float to, KeyCode up, KeyCode down)
    {
        if (Math.Abs(at() - to) < .1f) return;
        var key = at() < to ? up : down;
        Input.PressKey(key);
        for (int i = 0; i < 900 && (key == up ? at() < to - .05f : at() > to + .05f); i++) Host.Frame();
        Input.ReleaseKey(key); Host.Frame();
    }
    protected void Use() => Host.Key(KeyCode.E);
    /// <summary>Runs frames until the condition holds; false when it did not within the time.</summary>
    protected bool Until(Func<bool> done, float seconds = 60)
    {
        for (int i = (int)(seconds * 45); i > 0 && !done(); i--) Host.Frame();
        return done();
    }
    protected void Phone(string app = null) { Host.Frame(); Host.Click(1210, 70); if (app != null) Click(app); }

    /// <summary>Clicks the phone pager's next arrow, drawn 30 phone units right of its "N / M" label.</summary>
    protected void NextPage()
    {
        var pager = Host.Screen().Last(l => System.Text.RegularExpressions.Regex.IsMatch(l.Text, @"^\d+ / \d+$"));
        Host.Click(pager.Rect.xMax + 47, pager.Rect.center.y);
    }

    public void Dispose()
    {
        Host?.Quit();
        if (Directory.Exists(Config)) Directory.Delete(Config, true);
    }
}
