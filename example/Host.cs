// The host example: it does the engine's part and no more. It builds the scene that a mode needs,
// runs the game's start-up methods, runs frames at the game's frame rate, feeds keys and clicks,
// and prints the labels that the GUI drew. The engine itself is stood in for by stubs/UnityEngine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EventRental;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class Host
{
    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    float FrameTime => 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);

    /// <summary>Starts a mode: "desk" (an empty scene) or "garage" (the garage scene is built first), as the given player.</summary>
    public Host(string mode, RuntimePlatform platform = RuntimePlatform.LinuxPlayer)
    {
        Application.platform = platform;
        // The Windows player always has LocalApplicationData; .NET gives an empty path while it is missing.
        if (platform == RuntimePlatform.WindowsPlayer) Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        if (mode == "garage") BuildGarage();
        else if (mode != "desk") throw new ArgumentException("mode is desk or garage");
        Player.RunStartupMethods(typeof(Desk).Assembly);
        Frame();
    }

    public void Frame() => Player.Frame(FrameTime);
    public void Wait(float seconds) { for (int i = Mathf.RoundToInt(seconds / FrameTime); i > 0; i--) Frame(); }

    /// <summary>A press and a release on successive frames at (x, y), screen pixels with y down.</summary>
    public void Click(float x, float y)
    {
        Input.MoveMouse(x, y); Input.SetMouseButton(0, true); Frame();
        Input.SetMouseButton(0, false); Frame();
    }

    /// <summary>Clicks the middle of the last frame's label with this text; false when none shows.</summary>
    public bool Click(string text)
    {
        var label = Screen().LastOrDefault(l => l.Text == text);
        if (label.Text == null) return false;
        Click(label.Rect.center.x, label.Rect.center.y);
        return true;
    }

    public void Key(KeyCode key, float seconds = 0)
    {
        Input.PressKey(key); Frame(); Wait(seconds);
        Input.ReleaseKey(key);
    }

    /// <summary>Presses at (x, y), moves by (dx, dy) and holds there, then lets go.</summary>
    public void Drag(float x, float y, float dx, float dy, float seconds)
    {
        Input.MoveMouse(x, y); Input.SetMouseButton(0, true); Frame();
        Input.MoveMouse(x + dx, y + dy); Frame(); Wait(seconds);
        Input.SetMouseButton(0, false); Frame();
    }

    public IReadOnlyList<DrawnLabel> Screen() => GUI.Drawn;
    public bool Shows(string text) => Screen().Any(l => l.Text.Contains(text));

    public void Quit() => Player.Quit();

    /// <summary>Runs one command line; returns false after quit.</summary>
    public bool Run(string line, Action<string> print)
    {
        var w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        switch (w[0])
        {
            case "wait": Wait(Num(w[1])); break;
            case "click": Click(Num(w[1]), Num(w[2])); break;
            case "key": Key(Enum.Parse<KeyCode>(w[1], true)); break;
            case "hold": Key(Enum.Parse<KeyCode>(w[1], true), Num(w[2])); break;
            case "drag": Drag(Num(w[1]), Num(w[2]), Num(w[3]), Num(w[4]), Num(w[5])); break;
            case "focus": Player.Broadcast("OnApplicationFocus", w[1] == "on"); Frame(); break;
            case "pause": Player.Broadcast("OnApplicationPause", w[1] == "on"); Frame(); break;
            case "sleep": System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Num(w[1]))); Time.Pass(Num(w[1])); break;
            case "screen":
                foreach (var l in Screen()) print($"[{l.Rect}] {l.Text.Replace("\n", " | ")}");
                break;
            case "quit": Quit(); return false;
            default: print("? " + line); break;
        }
        return true;
    }

    // ---- the garage scene ------------------------------------------------------------------

    static GameObject Make(string name, float x, float y, float z, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }
    static Transform Spot(string name, float x, float z, Transform parent = null) => Make(name, x, 0, z, parent).transform;
    static GameObject[] Set(string name, int count, Transform parent, bool active = true) =>
        Enumerable.Range(0, count).Select(i => { var g = Make(name + " " + (i + 1), 0, 0, 0, parent); g.SetActive(active); return g; }).ToArray();
    static Transform Person(string name, float x, float z, string leg = "Been")
    {
        var p = Spot(name, x, z);
        Make(leg, -.1f, .4f, 0, p); Make(leg, .1f, .4f, 0, p);
        return p;
    }

    /// <summary>
    /// The garage as the scene holds it, seen from above: the street and the counter in front
    /// (z below 0), the shelves along the back wall, the tool board, home office and kitchen on the
    /// right, the van behind the dock. Every spot lies at least 3 m from the next, so each is
    /// reached on foot from the spawn at the origin. There are no colliders to walk around.
    /// </summary>
    void BuildGarage()
    {
        var bayObject = new GameObject("Afhaalbalie"); bayObject.SetActive(false);
        var bay = bayObject.AddComponent<PickupBay>();
        bay.handover = Spot("Overdracht", -5.3f, -2.8f, bayObject.transform);
        bay.vehicle = Spot("Klantauto", -24, -9.75f, bayObject.transform);
        bay.bodies = new[] { "Auto", "Auto met aanhanger", "Bestelbus" }.Select(n => Make(n, 0, 0, 0, bay.vehicle)).ToArray();
        bay.trailer = Spot("Aanhanger", 0, -3, bay.vehicle);
        bay.customer = Spot("Klant", -5.84f, -2.91f, bayObject.transform);
        bay.leftLeg = Make("Been", -.1f, .4f, 0, bay.customer).transform;
        bay.rightLeg = Make("Been", .1f, .4f, 0, bay.customer).transform;
        bay.folder = Make("Map", .2f, .9f, .2f, bay.customer);
        bay.privateJacket = Make("Jas", 0, 1, 0, bay.customer);
        bay.companyJacket = Make("Bedrijfsjas", 0, 1, 0, bay.customer);
        bay.stagedCases = Set("Klaargezette case", 6, bay.handover);

        var root = new GameObject("Garage"); root.SetActive(false);
        var g = root.AddComponent<GarageShift>();
        g.pickup = bay;
        g.walker = Make("Speler", 0, .08f, 0).AddComponent<CharacterController>();
        g.body = Make("Lichaam", 0, 0, 0, g.walker.transform).transform;
        g.leftLeg = Make("Been", -.1f, .4f, 0, g.body).transform;
        g.rightLeg = Make("Been", .1f, .4f, 0, g.body).transform;
        g.cargo = Make("Last", 0, .52f, .35f, g.walker.transform).transform;
        g.cartFrame = Make("Kar", 0, -.3f, 0, g.cargo);
        g.extraCase = Make("Tweede case", 0, .3f, 0, g.cargo);
        g.van = Spot("Bus", 0, -6);
        g.tailLift = Make("Laadklep", 0, .5f, -1.5f, g.van).transform;
        g.fleetBodies = Season.Vehicles.Select(n => Make(n, 0, 0, 0, g.van)).ToArray();
        g.traffic = Spot("Verkeer", -26, -9.75f);
        var camera = Make("Camera", 0, 12, -10);
        camera.transform.localRotation = Quaternion.Euler(50, 0, 0);
        g.overview = camera.AddComponent<Camera>();
        g.overview.orthographicSize = 5.55f;
        // The scene's default directional light is its sun.
        RenderSettings.sun = Make("Zon", 0, 10, 0).AddComponent<Light>();
        g.interfaceFont = Font.CreateDynamicFontFromOSFont(new[] { "DejaVu Sans" }, 14);
        // The order FindSpot maps: tool board, the three shelves, dock, gate, planning table, home
        // office, kitchen.
        g.stops = new[]
        {
            Spot("Gereedschapsbord", 6.5f, 1.5f), Spot("Rek speakers", -4, 4), Spot("Rek spots", 0, 4),
            Spot("Rek podiumdelen", 4, 4), Spot("Laadvlak", 0, -3), Spot("Poort", 8, 7.5f),
            Spot("Planningstafel", -4, 0), Spot("Thuiskantoor", 10, -1), Spot("Keuken", 10, 3.5f)
        };
        g.stockDisplays = Enumerable.Range(0, 9).Select(i => Make("Case " + i, -.4f + i % 3 * .4f, 1, .3f, g.stops[1 + i / 3]).transform).ToArray();
        g.starterGarage = Make("Garage begin", 0, 0, 0);
        g.deepGarage = Make("Garage uitgebouwd", 0, 0, 0); g.deepGarage.SetActive(false);
        g.longShelves = Enumerable.Range(0, 9).Select(i => Spot("Lange stelling " + i, -6 + i / 3 * 4 + i % 3, 6.5f, g.deepGarage.transform)).ToArray();
        g.longStock = g.longShelves.Select(s => Make("Case", 0, 1, .3f, s).transform).ToArray();
        g.homeStaff = new[] { Person("Stagehand", -4.7f, 1.95f), Person("Chauffeur", -4f, 1.95f), Person("Showtechnicus", -3.3f, 1.95f) };
        foreach (var p in g.homeStaff) p.gameObject.SetActive(false);
        g.crewActor = Person("Ploeglid", 0, 0); g.crewActor.gameObject.SetActive(false);
        var venue = Make("Locatie", 60, 0, 0); venue.SetActive(false);
        g.venue = venue.transform;
        g.siteStops = new[] { Spot("Podium", -2, 1, g.venue), Spot("PA", 0, 1, g.venue), Spot("Spots", 2, 1, g.venue), Spot("Mengtafel", -2.5f, -1, g.venue) };
        g.venueParts = Set("Decor", 4, g.venue, false);
        g.scenery = Set("Aankleding", 3, g.venue, false);
        g.concertSinger = Make("Zanger", 0, 0, 2, g.venue);
        g.storyteller = Make("Verteller", 0, 0, 2, g.venue);
        g.projectedFilm = Make("Film", 0, 2, 3, g.venue);
        g.showLights = Enumerable.Range(0, 2).Select(i => Make("Showlicht " + i, -1 + i * 2, 3, 2, g.venue).AddComponent<Light>()).ToArray();
        // Awoken after the scene is built, as a scene load does.
        bayObject.SetActive(true);
        root.SetActive(true);
    }
}
