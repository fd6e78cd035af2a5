/*
 * Draws the whole game interface with Unity's immediate-mode GUI, rebuilding it on every Paint
 * call. Paint fits a virtual canvas into the screen's safe area, with the shorter side about 400
 * units, sets GUI.matrix to match, and then draws one of these views: the title screen, the
 * driving road, the street overlay, the phone or a centered panel. Each tappable element is drawn
 * and then recorded in targets as a rectangle with an action. Input code converts pixels with
 * Point and then asks HasButton or Tap, which test the recorded rectangles from last to first, so
 * the topmost drawn element wins. Phone navigation state lives in fields that survive between
 * frames, and Go resets it. Game data is read through g and S, and successful actions are
 * persisted with g.Save, often through Change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace EventRental
{
    /// Paints the dispatch map, production controls and workshop bench. Every button is recorded
    /// with its on-screen rectangle, so a tap selects the same button that was drawn — a drag or
    /// screen stroke never does.
    public sealed class GarageHud
    {
        /// <summary>
        /// shortcuts, names, symbols and iconColors are parallel arrays sharing one index from 0 to
        /// 5. AppIcon, Launcher, Launch and AppSwitcher index them together, so an entry added to
        /// one of them must be added to all four at the same position. Indexes 6 and 7 never reach
        /// these arrays in AppIcon, Launcher or Launch, because those methods handle both indexes
        /// before the array lookup.
        /// </summary>
        static readonly App[] shortcuts = { App.Mail, App.Calls, App.Rental, App.Bank, App.Help, App.Settings };
        static readonly string[] names = { "Mail", "Telefoon", "Verhuur", "Bank", "Help", "Instellingen" };
        static readonly GarageGlass.Glyph[] symbols =
        {
            GarageGlass.Glyph.Mail, GarageGlass.Glyph.Phone, GarageGlass.Glyph.Case,
            GarageGlass.Glyph.Bank, GarageGlass.Glyph.Help, GarageGlass.Glyph.Settings
        };
        static readonly Color32[] iconColors =
        {
            new(0x1d, 0x7d, 0xd6, 0xff), new(0x16, 0x99, 0x56, 0xff), new(0xce, 0x7b, 0x29, 0xff), new(0x6d, 0x4c, 0xb3, 0xff),
            new(0x14, 0x82, 0x91, 0xff), new(0x52, 0x67, 0x79, 0xff)
        };
        static readonly Color32 AppScreen = new(0x10, 0x1f, 0x28, 0xff);
        static readonly Color Ink = new Color32(0x13, 0x29, 0x2d, 0xff);
        static readonly Color Cream = new Color32(0xf4, 0xfa, 0xf8, 0xff);
        static readonly Color Mint = new Color32(0xaa, 0xe5, 0xd3, 0xff);
        static readonly Color Gold = new Color32(0xff, 0xd1, 0x89, 0xff);
        static readonly Color Coral = new Color32(0xff, 0xab, 0x93, 0xff);
        /// <summary>
        /// tests, instructions, healthy and damaged each hold three entries. Inspection and
        /// Instrument index them with the item under inspection, so position 0, 1 or 2 must
        /// describe the same kind of item in every array.
        /// </summary>
        static readonly string[] tests = { "Speel testtoon", "Test lichtstanden", "Test vergrendeling" };
        static readonly string[] instructions =
        {
            "Luister of de toon zuiver blijft wanneer je het volume verhoogt.",
            "Controleer of alle LED-segmenten gelijkmatig oplichten.",
            "Controleer of de hoeksluiting stevig op zijn plaats blijft."
        };
        static readonly string[] healthy =
        {
            "Beide drivers geven een zuivere toon, ook op hoog volume.",
            "Alle LED-segmenten branden gelijkmatig in elke stand.",
            "De sluiting klikt vast. Het podiumdeel staat stabiel."
        };
        static readonly string[] damaged =
        {
            "De woofer kraakt bij de bastoon. De conus is gescheurd.",
            "Een LED-segment blijft donker tijdens de lichttest.",
            "De hoeksluiting is verbogen. Het podiumdeel wiebelt."
        };
        /// <summary>
        /// Indexed with (int)app in PhoneScreen, so this order must follow the App enum exactly.
        /// Entry 0 belongs to Home, which never shows a title because Home draws its own layout.
        /// </summary>
        static readonly string[] appTitles =
        { "", "Mail", "Telefoon", "Verhuur", "Bank", "Help", "Instellingen", "Offertes", "Planning", "Facturen", "Licentie", "Opdrachten", "Voorraad", "Bedrijf" };

        // Phone wallpaper and handset frame.
        readonly Texture2D wallpaper = Resources.Load<Texture2D>("BackstageWallpaper");
        readonly Texture2D frame = Resources.Load<Texture2D>("HandsetFrame");
        readonly GarageGlass glass = new GarageGlass();
        /// <summary>
        /// Caches one GUIStyle per combination of font size, weight and alignment, using the key
        /// built in Text. Color is left out of the key and is set on the shared style just before
        /// each label.
        /// </summary>
        readonly Dictionary<int, GUIStyle> styles = new Dictionary<int, GUIStyle>();
        /// <summary>
        /// Cleared at the start of every Paint and filled in draw order while painting. Between
        /// paints it holds the tappable areas of the last frame, which HasButton and Tap use.
        /// </summary>
        readonly List<Target> targets = new List<Target>();
        readonly GUIContent zoneLabel = new GUIContent();
        readonly GarageShift g;
        readonly Font font;
        readonly Texture2D gear;
        /// <summary>
        /// Set in phone units by NavigationBar, then moved into HUD units at the end of
        /// PhoneScreen, so IsHomeHandle compares it with points that come from Point.
        /// </summary>
        Rect homeHandle;
        /// <summary>
        /// Written at the start of PhoneScreen. NavigationBar, ActionY, Pair and Inbox read it
        /// later in the same frame to choose between landscape and portrait offsets.
        /// </summary>
        bool phoneWide;
        /// <summary>
        /// Index of the agenda entry shown on the coaster panel. OpenAgenda resets it to 0, and
        /// TableAgenda clamps it to the current number of rows before use.
        /// </summary>
        int coasterPage;
        /// <summary>
        /// Cache for CurrentAgenda. agendaDay and agendaMinute record the day and whole work minute
        /// at which it was built, and RefreshAgenda sets it to null to force a rebuild.
        /// </summary>
        List<AgendaEntry> agendaRows;
        int agendaDay;
        int agendaMinute;
        /// <summary>
        /// w and h are the canvas size in HUD units, scale is the number of screen pixels per unit,
        /// and ox and oy are the safe-area offset in GUI pixels, with the origin at the top left.
        /// Layout sets all five.
        /// </summary>
        float w, h, scale, ox, oy;
        GUIStyle zoneText;
        App app;
        /// <summary>
        /// Per-app view state on the phone. opened holds the Id of an expanded job, with 0 meaning
        /// none, and slotOffset holds the minute chosen in the planner or on the coaster, with 0
        /// meaning not chosen yet. Go resets requestView, page, opened and slotOffset together.
        /// </summary>
        RequestView requestView;
        int page;
        int opened;
        int slotOffset;
        bool pickupRequests;
        bool teamPage;
        /// <summary>
        /// Left edge, top edge and width of the content area of the current phone app, in phone
        /// units. PhoneScreen sets them just before AppContents, and Caption, Copy, Act, Pair and
        /// Pager draw relative to them.
        /// </summary>
        float px, py, pw;

        /// <summary>
        /// Home comes first so that Mail through Settings (values 1 to 6) sit one above their index
        /// in shortcuts. CurrentShortcut and AppSwitcher rely on that order, and appTitles is
        /// indexed by these values.
        /// </summary>
        enum App { Home, Mail, Calls, Rental, Bank, Help, Settings, Quotes, Planner, Invoices, License, Requests, Inventory, Business }
        enum RequestView { Brief, Quote, Invoice }

        /// <summary>
        /// A struct, so a copy taken from the list must be written back after it is changed, as
        /// PhoneScreen does when it rescales rectangles.
        /// </summary>
        struct Target { public Rect rect; public Action invoke; }

        /// <summary>
        /// Calls Layout last so that scale, w and h are set before anything calls Point or Paint.
        /// </summary>
        public GarageHud(GarageShift game)
        {
            g = game;
            font = game.interfaceFont;
            gear = Resources.Load<Texture2D>("InspectionGear");
            Layout();
        }

        public void Dispose() => glass.Dispose();

        Season S => g.State;

        /// <summary>
        /// Fits the canvas so that the shorter side of the safe area is 400 units. For a full
        /// 1920×1080 safe area, fit is min(1080/400, 1920/400) = 2.7, which gives w ≈ 711 and h =
        /// 400.
        /// </summary>
        public void Layout()
        {
            Rect safe = Screen.safeArea;
            // Falls back to the full screen when the safe area reports no size, which keeps the
            // divisions below away from zero.
            if (safe.width < 1 || safe.height < 1) safe = new Rect(0, 0, Screen.width, Screen.height);
            // The 0.25 floor keeps the scale positive and bounded for very small screens.
            float fit = Mathf.Max(0.25f, Mathf.Min(safe.height / 400f, safe.width / 400f));
            // The new fit is compared with the stored values before they are overwritten. Any
            // change means the recorded rectangles and any pointer in progress belong to the old
            // layout, so both are discarded.
            if (scale != fit || w != safe.width / fit || h != safe.height / fit || ox != safe.x || oy != Screen.height - safe.yMax)
            {
                g.CancelPointers();
                Clear();
            }
            scale = fit;
            w = safe.width / scale;
            h = safe.height / scale;
            ox = safe.x;
            // Screen.safeArea measures from the bottom edge while GUI measures from the top, so
            // the top offset is the screen height minus the top of the safe area.
            oy = Screen.height - safe.yMax;
        }

        /// <summary>
        /// Inverts the transform that Paint sets up: y is flipped from screen pixels (origin at the
        /// bottom) to GUI pixels (origin at the top), then the safe-area offset is removed and the
        /// result is divided by scale. With a 1080-pixel screen, no offset and scale 2.7, pixel
        /// (270, 810) maps to (100, 100).
        /// </summary>
        public Vector2 Point(Vector2 screen) => new((screen.x - ox) / scale, (Screen.height - screen.y - oy) / scale);

        /// <summary>
        /// Tells whether a HUD-space point lies on any target recorded in the last paint, whether
        /// or not that target does anything.
        /// </summary>
        public bool HasButton(Vector2 p)
        {
            for (int i = targets.Count - 1; i >= 0; i--)
                if (targets[i].rect.Contains(p)) return true;
            return false;
        }

        public void Clear() => targets.Clear();

        /// <summary>
        /// A tap counts only when the press point and the release point fall inside the same
        /// rectangle, so a drag that leaves a button triggers nothing. The search runs from the end
        /// of the list, so the element drawn last wins, and at most one action runs.
        /// </summary>
        public void Tap(Vector2 start, Vector2 end)
        {
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                Target t = targets[i];
                if (t.rect.Contains(start) && t.rect.Contains(end)) { t.invoke(); return; }
            }
        }

        public void Paint()
        {
            // Layout runs first so that a resize is seen before anything is drawn. Clear follows
            // because every target is recorded again while drawing.
            Layout();
            Clear();
            Matrix4x4 saved = GUI.matrix;
            // From here on, every drawing call uses HUD units: the matrix adds the safe-area
            // offset and scales x and y by the same factor.
            GUI.matrix = Matrix4x4.TRS(new Vector3(ox, oy, 0), Quaternion.identity, new Vector3(scale, scale, 1));
            // The title screen replaces everything else, and the matrix is restored before the
            // early return so later GUI code is not drawn scaled.
            if (g.Updates && g.Updates.OnTitle)
            {
                TitleScreen();
                GUI.matrix = saved;
                return;
            }
            // A production that is driving replaces the street overlay with the road view.
            if (g.Panel == ShiftPanel.Street && (S.ActiveProduction?.Driving ?? false)) Driving(S.ActiveProduction);
            else if (g.Panel == ShiftPanel.Street) Street();
            else if (g.Panel == ShiftPanel.Phone) PhoneScreen();
            else Panel();
            // The banner appears only over panels. The street view puts the notice and the save
            // warning into its own hint line instead, and the phone shows neither. A save warning
            // replaces the notice text.
            bool notice = g.Panel != ShiftPanel.Street && g.Panel != ShiftPanel.Phone && g.NoticeUntil > Time.unscaledTime;
            if (g.Panel != ShiftPanel.Street && (!string.IsNullOrEmpty(g.SaveWarning) || notice))
            {
                float width = Mathf.Min(w - 24, 452), top = 1;
                Surface((w - width) / 2, top, width, 33, GarageGlass.Finish.Control);
                Icon(GarageGlass.Glyph.Case, (w - width) / 2 + 12, top + 9, 15, Mint);
                Text(string.IsNullOrEmpty(g.SaveWarning) ? g.Notice : g.SaveWarning, (w - width) / 2 + 34, top + 1, width - 45, 31, 12, Cream, true, TextAnchor.MiddleCenter);
            }
            // Drawn last because IncomingOpeningCall clears every target recorded so far, which
            // leaves only the call sheet tappable.
            if (S.OpeningCallRinging) IncomingOpeningCall();
            GUI.matrix = saved;
        }

        /// <summary>
        /// GUI.DrawTexture tints with GUI.color, so the color is swapped in and the previous one is
        /// put back so that later calls keep it.
        /// </summary>
        void Fill(float x, float y, float width, float height, Color color)
        {
            Color saved = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(new Rect(x, y, width, height), Texture2D.whiteTexture);
            GUI.color = saved;
        }

        void Text(string value, float x, float y, float width, float height, int size, Color color, bool bold = false, TextAnchor align = TextAnchor.MiddleLeft)
        {
            // The key packs size, weight and alignment into one number. TextAnchor runs from 0 to
            // 8, bold adds 16, and size is multiplied by 32, so no two combinations collide. Size
            // 14, bold, MiddleCenter (4) gives 14·32 + 16 + 4 = 468.
            int key = size * 32 + (bold ? 16 : 0) + (int)align;
            if (!styles.TryGetValue(key, out GUIStyle style))
            {
                style = new GUIStyle
                {
                    font = font, fontSize = size, fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                    alignment = align, wordWrap = true, clipping = TextClipping.Clip
                };
                styles.Add(key, style);
            }
            // The style is shared by all text with the same key, so its color is set on every call
            // rather than stored when the style is created.
            style.normal.textColor = color;
            GUI.Label(new Rect(x, y, width, height), value, style);
        }

        /// <summary>
        /// Uses the DrawTexture overload that takes a border width and a radius. A border width of
        /// 0 fills the shape, giving a solid rounded rectangle.
        /// </summary>
        void Round(float x, float y, float width, float height, Color color, float radius = 6) =>
            GUI.DrawTexture(new Rect(x, y, width, height), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, color, 0, radius);

        void Surface(float x, float y, float width, float height, GarageGlass.Finish finish) => glass.Surface(new Rect(x, y, width, height), finish);

        void Icon(GarageGlass.Glyph icon, float x, float y, float size, Color tint) => glass.Icon(icon, new Rect(x, y, size, size), tint);

        /// <summary>
        /// The gear texture is treated as three frames side by side. index / 3 selects the left
        /// edge of a frame a third of the width wide, so index 1 covers u from 0.333 to 0.667. When
        /// the texture did not load, nothing is drawn.
        /// </summary>
        void Gear(int index, float x, float y, float size)
        {
            if (!gear) return;
            GUI.DrawTextureWithTexCoords(new Rect(x, y, size, size), gear, new Rect(index / 3f, 0, 1f / 3f, 1));
        }

        /// <summary>
        /// A disabled button is still drawn, muted and in grey text, but is not added to targets,
        /// so tapping it reaches whatever was recorded before it.
        /// </summary>
        void Button(string label, float x, float y, float width, float height, Action action, bool enabled = true, bool primary = false, GarageGlass.Glyph? icon = null)
        {
            Color tint = enabled && primary ? Ink : enabled ? Cream : new Color(0.7f, 0.76f, 0.76f);
            // The shadow is offset one unit right and two down, with its radius capped at half the
            // height so short buttons become pills.
            Round(x + 1, y + 2, width - 2, height, new(0, 0.035f, 0.045f, 0.22f), Mathf.Min(22, height / 2));
            Surface(x, y, width, height, !enabled ? GarageGlass.Finish.Muted : primary ? GarageGlass.Finish.Mint : GarageGlass.Finish.Control);
            if (icon.HasValue)
            {
                // With an empty label the icon is enlarged to 19 and centered. Otherwise a 16-unit
                // icon sits at the left, and the label is indented 29 units to make room.
                float size = label == "" ? 19 : 16;
                Icon(icon.Value, label == "" ? x + (width - size) / 2 : x + 13, y + (height - size) / 2, size, tint);
            }
            float indent = icon.HasValue && label != "" ? 29 : 4;
            Text(label, x + indent, y, width - indent - 4, height, width < 90 ? 13 : 15, tint, true, TextAnchor.MiddleCenter);
            if (enabled) targets.Add(new() { rect = new(x, y, width, height), invoke = action });
        }

        void Tab(string label, float x, float y, float width, Action select, bool chosen)
        {
            if (chosen) Surface(x, y, width, 34, GarageGlass.Finish.Mint);
            Text(label, x, y, width, 34, 14, chosen ? Ink : Cream, true, TextAnchor.MiddleCenter);
            // The tap area reaches 3 units above the 34-unit tab and is 40 units tall, which is
            // easier to hit than the drawn tab.
            targets.Add(new() { rect = new(x, y - 3, width, 40), invoke = select });
        }

        void Stat(float x, float y, float width, string label, string value)
        {
            Surface(x, y, width, 61, GarageGlass.Finish.Inset);
            Text(label, x + 11, y + 7, width - 20, 17, 10, Mint, true);
            Text(value, x + 11, y + 23, width - 20, 30, 18, Cream, true);
        }

        /// <summary>
        /// One portrait frame texture serves both orientations. In wide mode the matrix rotates by
        /// −90° around the device center, and the rectangle is rebuilt around the origin with its
        /// width and height swapped. A 798×396 device becomes (−198, −399, 396, 798) before the
        /// rotation.
        /// </summary>
        void Hardware(Rect device, bool wide)
        {
            Matrix4x4 saved = GUI.matrix;
            if (wide)
            {
                GUI.matrix = saved * Matrix4x4.TRS(device.center, Quaternion.Euler(0, 0, -90), Vector3.one);
                device = new(-device.height / 2f, -device.width / 2f, device.height, device.width);
            }
            GUI.DrawTexture(device, frame);
            GUI.matrix = saved;
        }

        void Display(Rect device, bool wide, bool showWallpaper)
        {
            float screenRadius = Mathf.Min(device.width, device.height) * 0.135f;
            // The thicker inset (3.2%) goes on the sides of a portrait device and on the top and
            // bottom of a wide one, matching the rotated frame drawn by Hardware.
            float sideInset = device.width * (wide ? 0.011f : 0.032f);
            float hardwareInset = device.height * (wide ? 0.032f : 0.011f);
            var screen = new Rect(device.x + sideInset, device.y + hardwareInset, device.width - 2 * sideInset,
                device.height - 2 * hardwareInset);
            Round(screen.x, screen.y, screen.width, screen.height, AppScreen, screenRadius);
            if (showWallpaper)
                GUI.DrawTexture(screen, wallpaper, ScaleMode.ScaleAndCrop, true, 0, new Color(0.88f, 0.9f, 0.93f, 1), 0, screenRadius);
        }

        /// A small phone button with a badge for today's new offers.
        void PhoneKey(float x, float y)
        {
            // A 33×61 portrait phone drawn from the same Display and Hardware pieces as the full
            // phone, offset 13 units inside a 60×66 tap area.
            var body = new Rect(x + 13, y + 2, 33, 61);
            Round(body.x + 2, body.y + 3, body.width - 2, body.height, new(0, 0, 0, 0.55f), 6);
            Round(body.x + 0.6f, body.y + 0.4f, body.width - 1.2f, body.height - 1, new Color32(0xae, 0xb8, 0xbb, 255), 6);
            Display(body, false, true);
            Round(body.x + 2, body.y + 2, body.width - 4, body.height - 4, new(0, 0.03f, 0.05f, 0.32f), 5);
            // Lays the first four app colors and glyphs out in a 2×2 grid: i % 2 chooses the
            // column and i / 2 the row, 12 units apart.
            for (int i = 0; i < 4; i++)
            {
                float ix = body.x + 6 + (i % 2) * 12, iy = body.y + 17 + (i / 2) * 12;
                Round(ix, iy, 9, 9, iconColors[i], 2.2f);
                Icon(symbols[i], ix + 1.4f, iy + 1.4f, 6.2f, Cream);
            }
            Round(body.x + 11, body.yMax - 5, 11, 1, Cream, 1);
            Hardware(body, false);

            // The badge counts offers created on the current day, whichever channel they came in
            // on.
            int orders = S.Jobs.Count(j => j.Stage == Stage.Offer && j.Created == S.Day);
            if (orders > 0)
                Badge(x + 40, y + 1, orders);
            targets.Add(new() { rect = new(x, y, 60, 66), invoke = OpenPhone });
        }

        void Badge(float x, float y, int count)
        {
            Round(x, y, 18, 18, new Color32(0xd7, 0x40, 0x38, 0xff), 9);
            Text(count.ToString(), x, y, 18, 18, 11, Color.white, true, TextAnchor.MiddleCenter);
        }

        void StatusBar(float width, bool wide)
        {
            // The Home screen shows a fixed label in the status bar, because the large clock
            // already appears on that screen.
            string clock = app == App.Home ? "KADE" : Season.ClockText((int)S.WorkMinutes);
            Text(clock, wide ? 52 : 33, wide ? 23 : 20, 70, 17, 11, Cream, true, TextAnchor.MiddleLeft);
            // The signal and battery are drawn as a complete control-center cluster.
            float battery = width - (wide ? 64 : 57);
            float baseline = wide ? 26 : 24;
            // Four signal bars, each 4 units further right, 2 units taller and 2 units higher than
            // the one before, so all their bottoms line up.
            for (int i = 0; i < 4; i++) Round(battery - 22 + i * 4, baseline + 7 - i * 2, 2.8f, 3 + i * 2, Cream, 1);
            Round(battery, baseline + 1, 18, 10, Cream, 3);
            Round(battery + 1.5f, baseline + 2.5f, 15, 7, Ink, 2);
            Round(battery + 3, baseline + 4, 11, 4, Mint, 1);
            Round(battery + 18.5f, baseline + 4, 2, 4, Cream, 1);
        }

        /// <summary>
        /// Centers an 82-unit bar. The recorded home handle is wider and taller than the bar, and
        /// in portrait it reaches 14 units above it.
        /// </summary>
        void NavigationBar(float width, float height)
        {
            float barWidth = 82;
            float x = width / 2f - 41;
            float y = height - (phoneWide ? 30 : 25);
            Round(x - 0.5f, y - 0.5f, barWidth + 1, 5, new(0, 0, 0, 0.35f), 2.5f);
            Round(x, y, barWidth, 4, Cream, 2);
            homeHandle = new(x - 17, y - (phoneWide ? 3 : 14), 116, 29);
            targets.Add(new() { rect = homeHandle, invoke = ActivateHomeHandle });
        }

        /// <summary>
        /// True only while the phone is shown. homeHandle is in HUD units by then, so p must come
        /// from Point.
        /// </summary>
        public bool IsHomeHandle(Vector2 p) => g.Panel == ShiftPanel.Phone && homeHandle.Contains(p);

        /// <summary>
        /// Works in two steps: a swipe from inside an app goes to Home, and a swipe from Home
        /// closes the phone.
        /// </summary>
        public void ActivateHomeHandle()
        {
            if (app == App.Home) g.Show(ShiftPanel.Street);
            else Go(App.Home);
        }

        void AppIcon(int index, float x, float y, float side)
        {
            // Index 7 and index 6 get their own colors and never read iconColors, so iconColors
            // needs entries only for indexes 0 to 5.
            Color color = index == 7 ? new Color32(0x2e, 0x7d, 0x65, 0xff) : index == 6 ? new Color32(0xb2, 0x5e, 0x43, 0xff) : iconColors[index];
            float r = side * 0.235f;
            Round(x, y + 2, side, side, new(0, 0, 0, 0.45f), r);
            Round(x, y, side, side, Color.Lerp(color, Color.white, 0.54f), r);
            Round(x + 1, y + 1, side - 2, side - 2, color, r - 1);
            Round(x + 3, y + 2, side - 6, side * 0.44f, new(1, 1, 1, 0.1f), r - 2);
            // Index 6 shows the current two-digit day on a light tile, like a calendar, instead of
            // a glyph.
            if (index == 6)
            {
                Round(x + side * 0.17f, y + side * 0.2f, side * 0.66f, side * 0.6f, Cream, side * 0.08f);
                Text(S.Day.ToString("00"), x + side * 0.17f, y + side * 0.27f, side * 0.66f, side * 0.48f,
                    (int)(side * 0.33f), Ink, true, TextAnchor.MiddleCenter);
            }
            else Icon(index == 7 ? GarageGlass.Glyph.Tool : symbols[index], x + side * 0.21f, y + side * 0.21f, side * 0.58f, Color.white);
        }

        /// <summary>
        /// Index 6 opens the season panel rather than a phone app, index 7 opens Business, and
        /// every other index opens the matching shortcut app.
        /// </summary>
        void Launch(int index)
        {
            if (index == 6) { g.Show(ShiftPanel.Season); return; }
            Go(index == 7 ? App.Business : shortcuts[index]);
        }

        void Launcher(int index, float cx, float cy, float cell, float side)
        {
            float x = cx - side / 2;
            AppIcon(index, x, cy, side);
            // Only the first two launchers, mail (0) and calls (1), get badges. ByMail == (index
            // == 0) picks the channel, and only offers whose work day has not passed are counted.
            if (index < 2)
            {
                int unread = S.Jobs.Count(j => j.WorkDay >= S.Day && j.Stage == Stage.Offer && j.ByMail == (index == 0));
                if (unread > 0) Badge(x + side - 11, cy - 5, unread);
            }
            string label = index == 7 ? "Bedrijf" : index == 6 ? "Seizoen" : names[index];
            // The label is drawn twice, first offset one unit right and down in Ink, to give it a
            // shadow over the wallpaper.
            Text(label, cx - cell / 2 + 1, cy + side + 3, cell, 21, 13, Ink, true, TextAnchor.MiddleCenter);
            Text(label, cx - cell / 2, cy + side + 2, cell, 21, 13, Cream, true, TextAnchor.MiddleCenter);
            // index is a method parameter, so each call's lambda captures its own value. The tap
            // area is the cell width minus 2 and covers the icon and its label.
            targets.Add(new() { rect = new(cx - cell / 2 + 1, cy - 5, cell - 2, side + 30), invoke = () => Launch(index) });
        }

        void Home(bool wide, float width, float height)
        {
            float left = wide ? 61 : 33;
            float clockY = wide ? 63 : 72;
            Text("WERKDAG " + S.Day.ToString("00"), left + 2, clockY, 200, 24, 12, Mint, true, TextAnchor.MiddleLeft);
            Text(Season.ClockText((int)S.WorkMinutes), left, clockY + 17, 238, 81, 66, Cream, false, TextAnchor.MiddleLeft);

            // A calm Home Screen rather than a control panel: one clear widget plus a real app grid.
            float widgetY = clockY + 108;
            // The widget shows the current order's title, or the cash balance when there is no
            // order. Tapping anywhere on it opens the coaster agenda.
            Booking order = g.Order;
            Round(left, widgetY, wide ? 228 : 247, 51, new Color32(0x09, 0x17, 0x1f, 0xca), 15);
            Icon(order == null ? GarageGlass.Glyph.Wallet : GarageGlass.Glyph.Case, left + 12, widgetY + 16, 19, Gold);
            Text("MIJN BIERVILTJE  ›", left + 41, widgetY + 4, 174, 19, 11, Mint, true, TextAnchor.MiddleLeft);
            Text(order == null ? Season.Money(S.Cash) : order.Title, left + 41, widgetY + 21, wide ? 175 : 194, 24, 16, Cream, true, TextAnchor.MiddleLeft);
            targets.Add(new() { rect = new(left, widgetY, wide ? 228 : 247, 51), invoke = OpenAgenda });

            float topRowY = wide ? 101 : 290;
            float x = wide ? 433 : 77;
            float cell = wide ? 91 : 94;
            float side = wide ? 48 : 49;
            // The top row holds launchers 4 to 6. Launcher 7 joins that row in wide mode and
            // starts a second row 88 units lower in portrait.
            for (int i = 0; i < 3; i++) Launcher(4 + i, x + i * cell, topRowY, cell, side);
            if (wide) Launcher(7, x + 3 * cell, topRowY, cell, side);
            else Launcher(7, x, topRowY + 88, cell, side);

            float dockWidth = wide ? 458 : width - 48;
            float dockHeight = wide ? 86 : 93;
            float dockLeft = (width - dockWidth) / 2;
            float dockY = height - (wide ? 126 : 150);
            Round(dockLeft, dockY, dockWidth, dockHeight, new Color32(0xb5, 0xca, 0xd4, 0x8c), 22);
            Round(dockLeft + 1, dockY + 1, dockWidth - 2, dockHeight - 2, new Color32(0x11, 0x20, 0x2a, 0xda), 21);
            // The dock keeps 6 units of padding on each side and splits the rest into four equal
            // cells, with launchers 0 to 3 centered in them.
            float dockCell = (dockWidth - 12) / 4;
            for (int i = 0; i < 4; i++)
                Launcher(i, dockLeft + 6 + (i + 0.5f) * dockCell, dockY + 9, dockCell, wide ? 48 : 51);

            float closeX = width - (wide ? 65 : 64);
            float closeY = wide ? 42 : 54;
            Round(closeX, closeY, 30, 30, new Color32(0x0f, 0x20, 0x2a, 0xd4), 15);
            Text("×", closeX, closeY - 2, 30, 30, 22, Cream, true, TextAnchor.MiddleCenter);
            // The close button's tap area is 40×40 around the 30-unit circle and returns to the
            // street.
            targets.Add(new() { rect = new(closeX - 5, closeY - 5, 40, 40), invoke = () => g.Show(ShiftPanel.Street) });
        }

        /// <summary>
        /// Gives the shortcut index to highlight. Business gives 7, Mail through Settings give
        /// their position in shortcuts, and any app from Quotes onward other than Business gives 2,
        /// so the rental sub-apps highlight Rental.
        /// </summary>
        int CurrentShortcut() => app == App.Business ? 7 : app < App.Quotes ? Array.IndexOf(shortcuts, app) : 2;

        void AppSwitcher(bool wide, float width, float height)
        {
            int current = CurrentShortcut();
            // Wide mode lists all six shortcuts in a sidebar. Portrait shows only the first four,
            // so Help and Settings are never highlighted there.
            if (wide)
            {
                float rowX = 46, firstRow = 56;
                for (int i = 0; i < shortcuts.Length; i++)
                {
                    float y = firstRow + i * 47;
                    if (i == current) Round(rowX, y, 159, 42, new Color32(0x2e, 0x44, 0x52, 0xff), 12);
                    AppIcon(i, rowX + 9, y + 7, 27);
                    Text(names[i], rowX + 48, y, 106, 42, 14, Cream, i == current, TextAnchor.MiddleLeft);
                    // A for loop's variable is shared by every iteration, so capturing i directly
                    // would make every row launch with the final value. Each iteration copies it
                    // first.
                    int destination = i;
                    targets.Add(new() { rect = new(rowX, y, 159, 42), invoke = () => Launch(destination) });
                }
                // A thin divider at x = 221 separates the sidebar from the content, which starts
                // at px = 245 in wide mode.
                Fill(221, 49, 1, height - 100, new(1, 1, 1, 0.13f));
            }
            else
            {
                float barY = height - 117f;
                float cell = (width - 58) / 4f;
                Fill(30, barY - 13, width - 60, 1, new(1, 1, 1, 0.16f));
                for (int i = 0; i < 4; i++)
                {
                    float cx = 29 + (i + 0.5f) * cell;
                    if (i == current) Round(cx - 29, barY - 3, 58, 51, new Color32(0x2d, 0x42, 0x4e, 0xff), 14);
                    Icon(symbols[i], cx - 10, barY + 2, 20, i == current ? Mint : Cream);
                    Text(names[i], cx - cell / 2, barY + 24, cell, 19, 11, Cream, i == current, TextAnchor.MiddleCenter);
                    int destination = i;
                    targets.Add(new() { rect = new(cx - cell / 2, barY - 5, cell, 56), invoke = () => Launch(destination) });
                }
            }
        }

        /// Draws a visible marker over the workshop board while broken gear waits in the garage.
        void BoardMarker()
        {
            // The marker is hidden when the season is over, when nothing is broken, or when a
            // production exists that is not at the garage.
            if (S.Finished || S.Broken.Sum() == 0 || (S.ActiveProduction != null && !Season.AtGarage(S.ActiveProduction))) return;
            // Projects a world point above the first stop through the overview camera. A z of zero
            // or less means the point is behind the camera and has no meaningful screen position.
            var screen = g.overview.WorldToScreenPoint(g.stops[0].position + new Vector3(0.6f, 2.51f, 0));
            if (screen.z <= 0) return;
            Vector2 p = Point(screen);
            // Points within 13 units of an edge are skipped rather than clamped, so the 28-unit
            // marker never sits partly off screen.
            if (p.x < 13 || p.x > w - 13 || p.y < 13 || p.y > h - 13) return;
            // Oscillates between 0 and 1 at 4 radians per second of unscaled time, so the halo's
            // alpha moves between 0.17 and 0.59 and keeps pulsing while the game clock is paused.
            float pulse = .5f + .5f * Mathf.Sin(Time.unscaledTime * 4);
            Round(p.x - 14, p.y - 14, 28, 28, new(1, .63f, .12f, .17f + pulse * .42f), 14);
            Round(p.x - 10, p.y - 10, 20, 20, Gold, 10);
            Text("!", p.x - 10, p.y - 11, 20, 22, 17, Ink, true, TextAnchor.MiddleCenter);
        }

        /// The gear in hand is shown on the workshop bench until cleaning or maintenance is chosen.
        void WorkshopCare(float l, float y, float width, float bottom)
        {
            // HandItem counts from 1, with 0 meaning empty hands, so 1 is subtracted to get the
            // item index. Panel only calls this method when HandItem > 0.
            int item = S.HandItem - 1;
            Gear(item, l + 5, y + 68, 58);
            Text(Season.Items[item], l + 75, y + 73, width - 82, 38, 22, Cream, true);
            if (S.HandTask != CareKind.None)
            {
                int total = Season.CareDuration(S.HandTask);
                // The remaining time is rounded up and never shown below zero. With a total of 20
                // and HandMinutes at 7.5, it reads 13 and the bar is 37.5% full.
                Text(Season.CareName(S.HandTask) + " · nog " +
                    Math.Max(0, Mathf.CeilToInt(total - S.HandMinutes)) + " spelminuten",
                    l + 7, y + 139, width - 14, 46, 16, Mint, true);
                Round(l + 6, y + 211, width - 12, 10, Ink, 5);
                // The bar keeps a minimum width of 3 so it is visible at the start, and Clamp01
                // keeps it from running past the track.
                Round(l + 6, y + 211, Mathf.Max(3, (width - 12) * Mathf.Clamp01(S.HandMinutes / total)), 10, Gold, 5);
                Text("Na afloop ligt het artikel weer in het rek.", l + 7, bottom - 40, width - 14, 38, 14, Cream);
                return;
            }
            Text("Je hebt dit artikel uit het rek gehaald. Beide werkzaamheden kosten alleen tijd.", l + 7, y + 135, width - 14, 54, 15, Mint);
            // StartCare's result goes through Change, so the game is saved only when the care
            // actually starts. Both buttons are disabled while the clock is paused.
            Button("Schoonmaken · 10 min", l, y + 201, width, 43, () => Change(S.StartCare(CareKind.Cleaning)), !S.ClockPaused, true, GarageGlass.Glyph.Tool);
            Button("Onderhoud · 20 min", l, y + 256, width, 43, () => Change(S.StartCare(CareKind.Maintenance)), !S.ClockPaused, icon: GarageGlass.Glyph.Tool);
        }

        /// <summary>
        /// Drops the cached rows so that the next CurrentAgenda call rebuilds them, even within the
        /// same minute.
        /// </summary>
        public void RefreshAgenda() => agendaRows = null;

        List<AgendaEntry> CurrentAgenda()
        {
            int minute = (int)S.WorkMinutes;
            // Rebuilds at most once per whole work minute on a given day, unless RefreshAgenda has
            // dropped the cache.
            if (agendaRows == null || agendaDay != S.Day || agendaMinute != minute)
            {
                agendaRows = S.Agenda();
                agendaDay = S.Day;
                agendaMinute = minute;
            }
            return agendaRows;
        }

        /// <summary>
        /// Always opens the coaster at its top entry.
        /// </summary>
        public void OpenAgenda()
        {
            coasterPage = 0;
            g.Show(ShiftPanel.Coaster);
        }

        void OpenAgendaEntry(AgendaEntry entry)
        {
            Booking job = entry.Job;
            // Each agenda action picks its own route: the street view, a state change, or the
            // phone opened on the job.
            switch (entry.Action)
            {
                case AgendaAction.Fuel:
                    // The save, the view switch and the message happen only when the fuel-code
                    // request succeeds. Otherwise the coaster stays open.
                    if (S.RequestFuelCode(job))
                    {
                        g.Save();
                        g.Show(ShiftPanel.Street);
                        g.Tell("Tankcode ontvangen. Resterend " + Season.Money(job.InvoiceAmount) + ".");
                    }
                    return;
                case AgendaAction.Return:
                    // The return is moved only while it is still ahead, either due on a later day
                    // or today before its appointment minute. Otherwise the player is sent to the
                    // street to handle it.
                    if (S.CanMoveNoor(job) && (job.Due > S.Day || S.WorkMinutes < S.ReturnAppointment(job)))
                    {
                        Change(S.MoveNoor(job));
                        return;
                    }
                    g.Show(ShiftPanel.Street);
                    return;
                case AgendaAction.Pack:
                case AgendaAction.Scheduled:
                    g.Show(ShiftPanel.Street);
                    return;
                default:
                    // Go resets opened, so the job Id has to be set after it. A Plan action with a
                    // license then calls OpenDocument, which runs Go again and shows the planner
                    // page for that job instead.
                    g.Show(ShiftPanel.Phone);
                    Go(job.ByMail ? App.Mail : App.Calls);
                    opened = job.Id;
                    if (entry.Action == AgendaAction.Quote) requestView = RequestView.Quote;
                    else if (entry.Action == AgendaAction.Invoice || entry.Action == AgendaAction.Payment || entry.Action == AgendaAction.Receipt)
                        requestView = RequestView.Invoice;
                    else if (entry.Action == AgendaAction.Plan && S.Licensed) OpenDocument(App.Planner, job);
                    return;
            }
        }

        void TableAgenda(float l, float y, float width, float bottom)
        {
            var rows = CurrentAgenda();
            Color ink = new Color32(47, 65, 59, 255);
            Round(l, y + 62, width, bottom - y - 70, new Color32(235, 218, 181, 255), 16);
            if (rows.Count == 0)
            {
                Text("Je viltje is leeg. Bekijk de aanvragen in Mail.", l + 16, y + 84, width - 32, 65, 18, ink, true);
                Button("Open Mail", l, bottom, width, 38, () => { OpenPhone(); Go(App.Mail); });
                return;
            }
            // Clamping keeps the page valid when the agenda has shrunk since the last frame, for
            // example after a job has been handled.
            coasterPage = Mathf.Clamp(coasterPage, 0, rows.Count - 1);
            AgendaEntry entry = rows[coasterPage];
            Text((coasterPage == 0 ? "BOVENAAN" : "OP JE VILTJE") + "   /   DAG " + entry.Day, l + 14, y + 69, width - 130, 21, 12, ink, true);
            Button(S.PinnedJob == entry.Job.Id ? "Gevolgd" : "Volg klus", l + width - 105, y + 66, 95, 29, () =>
            {
                // Tapping toggles the pin: it pins this job, or unpins it when it is already
                // pinned. The page goes back to 0 and the choice is saved.
                S.PinnedJob = S.PinnedJob == entry.Job.Id ? 0 : entry.Job.Id;
                coasterPage = 0;
                g.Save();
            });
            Text(entry.Title, l + 14, y + 93, width - 28, 33, 20, ink, true);
            Text(entry.Job.Title + "   ·   " + entry.Detail, l + 14, y + 128, width - 28, 48, 15, ink);
            string action = entry.Action == AgendaAction.Fuel ? "Vraag tankcode · " + Season.Money(entry.Job.Travel) :
                entry.Action == AgendaAction.Return && S.CanMoveNoor(entry.Job) ? "Bel Noor · retour om 13:15" :
                entry.Action == AgendaAction.Pack || entry.Action == AgendaAction.Return || entry.Action == AgendaAction.Scheduled ? "Naar de werkplek" :
                entry.Action == AgendaAction.Invoice || entry.Action == AgendaAction.Payment || entry.Action == AgendaAction.Receipt ? "Open de factuur" :
                entry.Action == AgendaAction.Recall ? "Bel Noor terug" :
                entry.Action == AgendaAction.Quote ? "Open de offerte" :
                entry.Action == AgendaAction.Request ? "Lees de aanvraag" : "Open de afspraak";
            Button(action, l + 12, y + 178, width - 24, 38, () => OpenAgendaEntry(entry), true, true);
            for (int i = 1; i <= 2 && i < rows.Count; i++)
            {
                // Previews the next two entries, wrapping with the modulo. With 5 rows on page 4,
                // they are rows 0 and 1, and with only 2 rows just one preview appears.
                int index = (coasterPage + i) % rows.Count;
                AgendaEntry next = rows[index];
                float rowY = y + 221 + (i - 1) * 40;
                Fill(l + 15, rowY, width - 30, 1, new(0.31f, 0.3f, 0.21f, 0.24f));
                Text("D" + next.Day + "   " + next.Job.Title + "  ·  " + next.Title, l + 15, rowY + 2, width - 30, 37, 13, ink);
                // The action may run from Tap before the next Paint, so Clear drops rectangles
                // laid out for the old page in case another tap arrives first.
                targets.Add(new() { rect = new(l + 8, rowY, width - 16, 39), invoke = () => { coasterPage = index; Clear(); } });
            }
            if (!string.IsNullOrEmpty(S.LastShiftReport))
                Text(S.LastShiftReport, l + 14, y + 300, width - 28, bottom - y - 303, 11, ink);
            // Previous and next are disabled at either end, so coasterPage stays between 0 and
            // rows.Count − 1.
            Button("‹", l, bottom, 48, 38, () => { coasterPage--; Clear(); }, coasterPage > 0);
            Text((coasterPage + 1) + " / " + rows.Count, l + 52, bottom, width - 104, 38, 14, Mint, true, TextAnchor.MiddleCenter);
            Button("›", l + width - 48, bottom, 48, 38, () => { coasterPage++; Clear(); }, coasterPage + 1 < rows.Count);
        }

        void HomeOffice(float l, float y, float width, float bottom)
        {
            Text("Bureau aan huis", l + 5, y + 65, width - 10, 36, 22, Gold, true);
            Text("Hier behandel je aanvragen en werk je de administratie bij.", l + 5, y + 104, width - 10, 45, 15, Mint);
            Button("Postvak openen", l, y + 159, width, 42, () => { OpenPhone(); Go(App.Mail); }, true, true);
            Button("Verhuurprogramma", l, y + 209, width, 42, () => { OpenPhone(); Go(App.Rental); });
            Text(S.HasWarehouse ? "De uitbouw en de lange voorraadrekken zijn in gebruik." : "Bouwplan · twee afgeronde klussen en € 850",
                l + 5, y + 262, width - 10, 48, 14, Cream);
            // Expansion is offered only when there is no warehouse, at least two jobs are
            // completed, S.CanSpend accepts the cost and the clock is running.
            bool canExpand = !S.HasWarehouse && S.Completed >= 2 && S.CanSpend(850, S.Vans < 2 ? 25 : 0) && !S.ClockPaused;
            Button(S.HasWarehouse ? "Garage uitgebouwd" : "Garage naar achteren uitbouwen", l, bottom, width, 41, g.ExpandGarage, canExpand);
        }

        void HomeKitchen(float l, float y, float width, float bottom)
        {
            Text("Aan de keukentafel", l + 5, y + 67, width - 10, 40, 22, Gold, true);
            Text("12:30 – 13:00   ·   lunch thuis", l + 5, y + 112, width - 10, 38, 17, Mint, true);
            Booking production = S.ActiveProduction;
            // Employees is a bitmask with one bit per role. Shift binds tighter than &, so bit r
            // is tested. With Employees = 5 the crew is roles 0 and 2.
            string[] crew = Enumerable.Range(0, 3).Where(r => (S.Employees & 1 << r) != 0).Select(r => Season.RoleNames[r]).ToArray();
            // The crew is listed when the production is at the garage. Otherwise the table shows
            // that the crew is away on the production.
            string table = crew.Length == 0 ? "Vandaag heb je de keuken voor jezelf." :
                Season.AtGarage(production) ? (S.LunchTime ? "Aan tafel: " : "Vandaag in de garage: ") + string.Join(", ", crew) + "." : "Je ploeg is op productie.";
            Text(table, l + 5, y + 166, width - 10, 62, 15, Cream);
            Text(S.Eating ? "Je luncht tot 13:00." : S.LastLunchDay == S.Day ? "Je hebt vandaag geluncht." : "Schuif tijdens de middagpauze aan.",
                l + 5, y + 240, width - 10, 55, 15, Mint);
            // Lunch can start only during lunch time, if not already eating or already eaten
            // today, with the clock running, nothing carried (Carry < 0) and empty hands.
            Button(S.Eating ? "Aan het lunchen" : "Mee lunchen", l, bottom, width, 42, () => Change(S.StartLunch()),
                S.LunchTime && !S.Eating && S.LastLunchDay != S.Day && !S.ClockPaused && g.Carry < 0 && S.HandItem == 0, true);
        }

        void Street()
        {
            Season s = g.State;
            float statusWidth = Mathf.Min(w - 172, 264);
            Surface(9, 8, statusWidth, 52, GarageGlass.Finish.Panel);
            Icon(GarageGlass.Glyph.Sun, 21, 15, 16, Gold);
            Text("DAG " + s.Day.ToString("00"), 41, 12, 58, 21, 11, Mint, true);
            Text(Season.ClockText((int)s.WorkMinutes), 99, 10, 54, 24, 16, Cream, true);
            Icon(GarageGlass.Glyph.Wallet, 22, 36, 14, Mint);
            Text(Season.Money(s.Cash), 42, 31, 91, 23, 15, Cream, true);
            Icon(GarageGlass.Glyph.Star, 128, 36, 14, Gold);
            Text("Rep " + s.Reputation, 146, 32, statusWidth - 145, 22, 13, Cream, true);
            float track = statusWidth - 40;
            Round(28, 56, track, 2, new(0.67f, 0.85f, 0.83f, 0.24f), 1);
            // The gold line is the share of the work day elapsed, clamped to the full track and at
            // least 2 units wide.
            Round(28, 56, Mathf.Max(2, track * Mathf.Clamp01(s.WorkMinutes / Season.DayMinutes)), 2, Gold, 1);
            BoardMarker();
            PhoneKey(w - 64, 5);

            Booking order = g.Order;
            Booking production = s.ActiveProduction;
            Booking nextReturn = s.NextReturn();
            // hint is the text of the guidance line and stop picks what the on-field marker points
            // at. 0 to 3 are stops or shelves, 4 is the dock, 10 is the counter, 11 is the
            // production site, and −1 means no marker.
            string hint;
            int stop;
            // The branches are checked in priority order: season over, production on site or
            // unloading, a return at the counter, no order, something carried, kit complete or
            // packed, and finally items still missing.
            if (s.Finished)
            {
                hint = "Je seizoen is afgerond";
                stop = 0;
            }
            else if (production != null && (production.OnSite || production.Production == ProductionStep.Unloading))
            {
                hint = (s.Staffed(production) ? Season.RoleNames[(int)production.Role] + " · " : "") + g.TaskName(production);
                // On site, the marker points at the site. While unloading with a returned item in
                // hand, it points at that item's shelf, which is 1 to 3. Otherwise it points at
                // the dock.
                stop = production.OnSite ? 11 : production.ReturnInHand ? production.ReturnItem + 1 : 4;
            }
            else if (g.ReturnAtCounter != null && g.Carry < 0)
            {
                hint = g.ReturnAtCounter.Client + " wacht met een retour";
                stop = 10;
            }
            else if (order == null)
            {
                // When every van is out on a trip, the hint mentions pickup bookings if any exist,
                // or says the vans are on the road.
                bool vansOut = s.Trips >= s.Vans;
                bool pickups = vansOut && s.HasPickupOffer;
                hint = nextReturn != null ? "Retour " + nextReturn.Client + " · " + Season.ClockText(s.ReturnAppointment(nextReturn)) :
                    s.Day == Season.LastDay ? "Laatste werkdag · sluiting om 18:00" : pickups ? "Afhaalboekingen op je telefoon" :
                    vansOut ? "Bussen onderweg · retour bij dagopening" : "Open Mail of Telefoon voor aanvragen";
                // When no return is waiting, the first scheduled job's departure replaces the
                // generic hint.
                Booking scheduled = s.Jobs.FirstOrDefault(j => j.Stage == Stage.Scheduled);
                if (nextReturn == null && scheduled != null)
                    hint = scheduled.Title + " · vertrek dag " + scheduled.WorkDay + " om " + Season.ClockText(scheduled.PlannedMinute);
                // The counter marker appears only for a waiting return. Otherwise there is no
                // marker.
                stop = nextReturn != null ? 10 : -1;
            }
            else if (g.Carry >= 0)
            {
                hint = order.IsPickup ? "Breng de cases naar het afhaalvak" : "Breng de " + Season.Items[g.Carry].ToLowerInvariant() + " naar het laadvlak";
                stop = 4;
            }
            else if (order.Stage == Stage.Packed || order.Loaded.SequenceEqual(order.Kit))
            {
                stop = 4;
                hint = order.Stage != Stage.Packed ? "Verzegel de cases" : !order.IsPickup ? "Vertrek vanaf het laadvlak" :
                    s.WorkMinutes < order.PickupMinute ? "Klant verwacht om " + Season.ClockText(order.PickupMinute) : "Geef de bestelling aan " + order.Client;
            }
            else
            {
                // Points at the first item kind whose loaded count is below the kit count, plus
                // one to land on its shelf stop. With Loaded {2,0,1} and Kit {2,1,1}, index 1
                // gives stop 2.
                stop = Array.FindIndex(new[] { 0, 1, 2 }, i => order.Loaded[i] < order.Kit[i]) + 1;
                hint = order.Title + "  ·  " + order.Loaded.Sum() + " / " + order.Kit.Sum() + " ingeladen";
            }
            // Delivery orders planned for today add their departure time, but pickup orders do
            // not.
            if (order != null && order.PlannedDay == s.Day && !order.IsPickup)
                hint += " · Rit " + Season.ClockText(order.PlannedMinute);
            AgendaEntry first = CurrentAgenda().FirstOrDefault();
            // && binds tighter than ||: the first agenda entry takes over the hint when it is a
            // fuel action, or when there is no order, no production and no return at the counter.
            if (first != null && !s.Finished && (first.Action == AgendaAction.Fuel || order == null && production == null && g.ReturnAtCounter == null))
                hint = first.Title + " · " + first.Job.Title;
            // From here on each rule overrides the hint chosen above: gear in hand, then lunch,
            // then the paused clock. The notice and the save warning win over everything.
            if (s.HandItem > 0)
            {
                hint = s.HandTask == CareKind.None ? "Breng de " + Season.Items[s.HandItem - 1] + " naar het gereedschapsbord" :
                    Season.CareName(s.HandTask) + " · " + Season.Items[s.HandItem - 1];
                stop = 0;
            }
            if (s.Eating)
            {
                hint = "Lunch in je eigen keuken · verder om 13:00";
                stop = -1;
            }
            // The deadline suffix is skipped for the counter-return hint (stop 10) and while
            // paused.
            if (s.ClockPaused) hint = "Gepauzeerd · hervat via Instellingen";
            else if (stop != 10 && order != null && order.DeadlineMinute > 0) hint += "   ·   vóór " + Season.ClockText(order.DeadlineMinute);
            if (g.NoticeUntil > Time.unscaledTime) hint = g.Notice;
            if (!string.IsNullOrEmpty(g.SaveWarning)) hint = g.SaveWarning;

            float hintWidth = Mathf.Min(w - 117, 335);
            Surface(10, 65, hintWidth, 30, GarageGlass.Finish.Panel);
            Icon(stop == 10 ? GarageGlass.Glyph.Return : GarageGlass.Glyph.Arrow, 21, 73, 14, Gold);
            Text(hint, 41, 65, hintWidth - 40, 30, 12, Cream, true);
            // The whole hint line, slightly taller than drawn, opens the coaster agenda.
            targets.Add(new() { rect = new(10, 64, hintWidth, 35), invoke = OpenAgenda });

            // The marker needs a target stop, a running season and the guide switched on. For the
            // dock (stop 4) with a delivery order, it appears only once the van is parked.
            if (stop >= 0 && !s.Finished && !s.HideGuide && (stop != 4 || order == null || order.IsPickup || g.VanParked))
            {
                Transform target;
                if (stop == 11) target = g.SiteTarget(production);
                else if (stop == 10 || stop == 4 && order != null && order.IsPickup && g.pickup) target = g.pickup.handover;
                else if (stop >= 1 && stop <= 3) target = g.ShelfPoint(stop - 1);
                else target = g.stops[stop];
                // The dock marker is placed just above the floor. Other targets get it about a
                // metre up.
                bool onDock = stop == 4 && order != null && !order.IsPickup;
                Vector3 screen = g.overview.WorldToScreenPoint(target.position + Vector3.up * (onDock ? 0.09f : 1.05f));
                Vector2 p = Point(screen);
                // The marker is clamped 12 units inside the edges, so an off-screen target pins it
                // to the border instead of hiding it.
                float mx = Mathf.Clamp(p.x, 12, w - 12), my = Mathf.Clamp(p.y, 12, h - 12);
                Round(mx - 9, my - 9, 18, 18, Ink, 9);
                Round(mx - 5, my - 5, 10, 10, Gold, 5);
                Round(mx - 2, my - 2, 4, 4, Ink, 2);
            }
            ZoneHint(hintWidth);
        }

        /// <summary>
        /// While a production is on site, prompts belong to the site target. Otherwise they belong
        /// to whatever point the player is near.
        /// </summary>
        Transform ZoneTarget()
        {
            Booking production = g.State.ActiveProduction;
            return production == null || !production.OnSite ? g.NearbyPoint : g.SiteTarget(production);
        }

        /// <summary>
        /// World offsets from each work spot to where its speech bubble should point. The three
        /// shelf spots depend on the warehouse, since the expanded layout places them differently.
        /// </summary>
        Vector3 HintOffset()
        {
            switch (g.Near)
            {
                case WorkSpot.Pickup: return new Vector3(-1.02f, 1.5f, 0);
                case WorkSpot.PlanningTable: return new Vector3(-0.7f, 1.23f, 0.12f);
                case WorkSpot.RepairBench: return new Vector3(0.58f, 1.78f, 0);
                case WorkSpot.Kitchen: return new Vector3(0.67f, 1.12f, 0.42f);
                case WorkSpot.HomeOffice: return new Vector3(0, 1.23f, 1.05f);
                case WorkSpot.Dock: return Vector3.up * 0.22f;
                case WorkSpot.Speaker:
                case WorkSpot.Lamp:
                case WorkSpot.StageDeck:
                    return g.State.HasWarehouse ? new Vector3(0.72f, 1.38f, 0) : new Vector3(0, 1.38f, 0.74f);
                default: return Vector3.up * 1.18f;
            }
        }

        void ZoneHint(float hintWidth)
        {
            string prompt = g.Prompt();
            // No prompt means no bubble and no target. A missing transform or a point behind the
            // camera also ends the method.
            if (string.IsNullOrEmpty(prompt)) return;
            Transform target = ZoneTarget();
            if (!target) return;
            Vector3 screen = g.overview.WorldToScreenPoint(target.position + HintOffset());
            Vector2 p = Point(screen);
            // The bubble is dropped completely when its anchor is behind the camera or outside the
            // canvas.
            if (screen.z <= 0 || p.x < 0 || p.x > w || p.y < 0 || p.y > h) return;
            if (zoneText == null)
            {
                zoneText = new GUIStyle { font = font, fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                zoneText.normal.textColor = Cream;
            }
            zoneLabel.text = prompt;
            // The width fits the text plus 32 units of padding for the icon and the margins.
            float width = 32 + Mathf.Ceil(zoneText.CalcSize(zoneLabel).x);
            Vector2 walker = Point(g.overview.WorldToScreenPoint(g.walker.transform.position + Vector3.up * 1.35f));
            // The bubble extends away from the walker. If the walker is at or to the right of the
            // anchor, 84% of the bubble lies left of it, otherwise 16% does.
            float left = p.x - width * (walker.x >= p.x ? 0.84f : 0.16f);
            var bubble = new Rect(Mathf.Clamp(left, 6, w - width - 6), p.y - 31 - 8, width, 31);
            float top = 6;
            // A bubble whose left edge lies under the hint strip cannot go above y = 101, and one
            // reaching the phone key cannot go above 76. If the bubble would rise past that limit
            // it flips below the anchor.
            if (bubble.xMin < hintWidth + 14) top = 101;
            if (bubble.xMax > w - 70) top = Mathf.Max(top, 76);
            bool below = bubble.y < top;
            if (below) bubble.y = Mathf.Max(top, p.y + 8);
            // A bubble that cannot fit above or below is not drawn at all.
            if (bubble.yMax > h - 5) return;
            // The tip follows the anchor but stays 14 units from the bubble's corners.
            float tip = Mathf.Clamp(p.x, bubble.x + 14, bubble.xMax - 14);
            glass.SpeechTip(new Rect(tip - 7, below ? bubble.y - 8 : bubble.yMax - 1, 14, 9), below);
            Surface(bubble.x, bubble.y, bubble.width, bubble.height, GarageGlass.Finish.Panel);
            GarageGlass.Glyph glyph = g.Near == WorkSpot.Pickup ? GarageGlass.Glyph.Return : g.Near == WorkSpot.RepairBench ? GarageGlass.Glyph.Tool :
                g.Near == WorkSpot.PlanningTable ? GarageGlass.Glyph.Book : GarageGlass.Glyph.Arrow;
            Icon(glyph, bubble.x + 8, bubble.y + 9, 13, Gold);
            GUI.Label(new Rect(bubble.x + 24, bubble.y, bubble.width - 29, 31), zoneLabel, zoneText);
            // The tap area is 44 units tall, centered on the bubble. The action checks that the
            // target and the prompt still match what was drawn, so an outdated bubble cannot start
            // a different interaction.
            targets.Add(new()
            {
                rect = new(bubble.x, bubble.center.y - 22, bubble.width, 44),
                invoke = () => { if (ZoneTarget() == target && g.Prompt() == prompt) g.Interact(); }
            });
        }

        void Panel()
        {
            Season s = g.State;
            Fill(0, 0, w, h, new(0.025f, 0.095f, 0.13f, 0.37f));
            // The panel is at most 550×383 and is centered, shrinking to leave 9 units at the
            // sides and 6 at the top and bottom on small canvases.
            float width = Mathf.Min(w - 18, 550), height = Mathf.Min(h - 12, 383);
            float left = (w - width) / 2, top = (h - height) / 2;
            Round(left + 2, top + 5, width - 4, height, new(0, 0.035f, 0.04f, 0.24f), 24);
            Surface(left, top, width, height, GarageGlass.Finish.Panel);
            // Indexed with (int)g.Panel, so this order must follow ShiftPanel. The empty entries
            // belong to panels that do not use this title.
            string[] titles = { "", "Gereedschapsbord", "Seizoensoverzicht", "Dag afsluiten", "Seizoensuitslag", "Nieuw seizoen", "Retourcontrole", "", "Showregie", "Mijn bierviltje", "Kantoor", "Keuken" };
            GarageGlass.Glyph glyph = g.Panel == ShiftPanel.Inspection ? GarageGlass.Glyph.Return : g.Panel == ShiftPanel.Repairs ? GarageGlass.Glyph.Tool : GarageGlass.Glyph.Book;
            Surface(left + 13, top + 11, 40, 40, GarageGlass.Finish.Mint);
            Icon(glyph, left + 22, top + 20, 22, Ink);
            Text("KADEVERHUUR  /  DAG " + s.Day.ToString("00"), left + 65, top + 8, width - 170, 17, 10, Mint, true);
            bool refund = g.Panel == ShiftPanel.Inspection && g.ReturnAtCounter != null && g.ReturnAtCounter.AwaitingRefund;
            Text(refund ? "Borgafrekening" : titles[(int)g.Panel], left + 64, top + 23, width - 155, 29, 24, Cream, true);
            // The season panel is opened from the phone launcher, so its back button returns to
            // the phone. Every other panel returns to the street.
            Button("Terug", left + width - 83, top + 12, 69, 37, () =>
            {
                if (g.Panel == ShiftPanel.Season) OpenPhone();
                else g.Show(ShiftPanel.Street);
            });
            // l and inner are the content column, and bottom is the y of the bottom action button.
            // The per-panel methods receive these along with the panel's top.
            float l = left + 14, inner = width - 28, bottom = top + height - 53;
            if (g.Panel == ShiftPanel.Coaster) { TableAgenda(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Office) { HomeOffice(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Kitchen) { HomeKitchen(l, top, inner, bottom); return; }
            // The repair bench shows care progress instead of the repair list while an item is in
            // hand.
            if (g.Panel == ShiftPanel.Repairs && s.HandItem > 0) { WorkshopCare(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Repairs) { RepairBench(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Mixing) { Mixer(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Inspection) { Inspection(l, top, inner, bottom); return; }
            if (g.Panel == ShiftPanel.Season)
            {
                Surface(l, top + 64, inner, 84, GarageGlass.Finish.Inset);
                Text("Van garagebox naar Festival Kade", l + 14, top + 70, inner - 28, 29, 19, Gold, true);
                Text(s.HasWarehouse ? "Je garage is uitgebouwd. Bouw je ploeg en wagenpark uit voor de slotshow." :
                    s.Completed == 0 ? "Begin met het Kadeconcert. Geef je prijs door, plan op je bierviltje en verzorg zelf de show." :
                    "Bekijk het bouwplan in je thuiskantoor. Je hebt 2 afgeronde klussen en € 850 nodig.", l + 14, top + 99, inner - 28, 44, 14, Cream);
                Booking next = s.NextReturn();
                Surface(l, top + 155, inner, 83, GarageGlass.Finish.Inset);
                Icon(next != null ? GarageGlass.Glyph.Return : GarageGlass.Glyph.Sun, l + 14, top + 170, 17, Mint);
                Text(next != null ? "Retour aan de balie" : "Planning", l + 40, top + 164, inner - 50, 27, 15, Mint, true);
                Text(next != null ? next.Client + " · " + next.Vehicle + " · " + (next.Stage == Stage.Inspection ? "controle in uitvoering" : Season.ClockText(s.ReturnAppointment(next))) :
                    "Spoedritten vanaf dag 2. Voor Festival Kade heb je 65 reputatie, 4 PA, 4 LED en 2 podiumdelen nodig.", l + 14, top + 191, inner - 28, 40, 14, Cream);
                // Four equal stat tiles with 5-unit gaps: the inner width minus 15 units of gaps,
                // divided by 4.
                float statWidth = (inner - 15) / 4;
                Stat(l, top + 249, statWidth, "AFGEROND", s.Completed.ToString());
                Stat(l + statWidth + 5, top + 249, statWidth, "REPUTATIE", s.Reputation.ToString());
                Stat(l + 2 * (statWidth + 5), top + 249, statWidth, "SALDO", Season.Money(s.Cash));
                Stat(l + 3 * (statWidth + 5), top + 249, statWidth, "BORG APART", Season.Money(s.HeldDeposits));
                Button(s.Finished ? "Seizoensuitslag" : "Dag afsluiten", l, bottom, inner, 43,
                    () => g.Show(s.Finished ? ShiftPanel.Result : ShiftPanel.CloseDay), true, true);
                return;
            }
            if (g.Panel == ShiftPanel.CloseDay)
            {
                // && binds tighter than ||: booked and packed jobs count whatever their day,
                // scheduled jobs only when their work day is today.
                int open = s.Jobs.Count(j => j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Scheduled && j.WorkDay == s.Day);
                Surface(l, top + 73, inner, 145, GarageGlass.Finish.Inset);
                Text("Dag " + s.Day + " afronden?", l + 15, top + 84, inner - 30, 38, 23, Gold, true);
                Text("Vaste lasten " + Season.Money(s.Overhead) + " · rente " + Season.Money(s.Interest) + ". " +
                    (open == 0 ? "Alle paklijsten van vandaag zijn afgehandeld." : open + " openstaande levering(en) vervallen. Elke gemiste levering kost 6 reputatie."),
                    l + 15, top + 125, inner - 30, 81, 16, Cream);
                // Counts unpaid jobs whose payment is due tomorrow, plus unpaid delivery rentals
                // that are away with no production step and due back tomorrow.
                int expected = s.Jobs.Where(j => !j.Paid && (j.PaymentDueDay == s.Day + 1 ||
                    !j.IsPickup && j.Production == ProductionStep.None && j.Stage == Stage.Away && j.Due == s.Day + 1)).Sum(j => j.InvoiceAmount);
                Booking next = s.NextReturn();
                // The first line that applies wins: an ongoing production, then the expected
                // payment when no return is pending, then the last-day notice, then the carry-over
                // notice.
                Text(s.ActiveProduction != null && s.ActiveProduction.Stage == Stage.Away ? "Je productie loopt door. Na het lossen kun je de factuur opstellen." :
                    next == null ? "Verwachte betaling morgen  " + Season.Money(expected) :
                    s.Day == Season.LastDay ? "Sluit het seizoen af na de laatste retourcontrole." :
                    "Openstaande balieretouren gaan mee naar morgen. Het materieel blijft gereserveerd.", l + 9, top + 236, inner - 18, 68, 16, Mint);
                Button("Bevestigen", l, bottom, inner, 42, g.NextDay, true, true);
                return;
            }
            if (g.Panel == ShiftPanel.Result)
            {
                Text(s.Won ? "De slotshow is van jou!" : "Seizoen afgesloten", l + 4, top + 74, inner - 8, 56, 25, Gold, true);
                float half = (inner - 8) / 2;
                Stat(l, top + 140, half, "BOEKINGEN", s.Completed.ToString());
                Stat(l + half + 8, top + 140, half, "OMZET", Season.Money(s.Income));
                Stat(l, top + 209, half, "NA AFTREK LENING", Season.Money(s.Cash - s.Loan));
                Stat(l + half + 8, top + 209, half, "FESTIVAL KADE", s.FestivalDone ? "Geleverd" : "Niet geleverd");
                Text("Nog te innen op verstuurde facturen  " + Season.Money(s.OpenInvoices), l + 6, top + 278, inner - 12, 36, 14, Mint);
                Button("Nieuw seizoen", l, bottom, inner, 42, () => g.Show(ShiftPanel.Restart), true, true);
                return;
            }
            // Any panel not handled above falls through to this confirmation before restarting.
            Surface(l, top + 87, inner, 150, GarageGlass.Finish.Inset);
            Text("Je begint opnieuw in de garage met een nieuwe planning. Dit vervangt je huidige seizoen.", l + 17, top + 103, inner - 34, 114, 19, Cream);
            Button("Opnieuw beginnen", l, bottom, inner, 42, g.Restart, true, true);
        }

        void RepairBench(float l, float y, float width, float bottom)
        {
            Season s = g.State;
            // Each repair uses one crew hour, so the number of hours left limits how many repairs
            // can be made.
            int crewFree = s.CrewLimit - s.Crew;
            int broken = s.Broken.Sum();
            Text(broken == 0 ? "Pak een artikel uit het rek voor onderhoud of schoonmaak." : broken + " te repareren · elk herstel kost 1 ploeguur",
                l + 4, y + 59, width - 8, 32, 15, Mint, true);
            for (int i = 0; i < Season.Items.Length; i++)
            {
                int item = i;
                int price = Season.RepairPrices[i];
                float rowY = y + 97 + i * 72;
                Surface(l, rowY, width, 64, GarageGlass.Finish.Inset);
                Gear(i, l + 6, rowY + 9, 46);
                Text(Season.Items[i], l + 61, rowY + 5, width - 206, 25, 16, Cream, true);
                Text(s.Broken[i] + " defect  ·  " + s.Free(i) + " vrij", l + 61, rowY + 30, width - 206, 26, 13, Mint);
                // A repair needs a broken unit, a free crew hour, enough cash for its price and a
                // running season. The same flag makes the button primary.
                bool repairable = s.Broken[i] > 0 && crewFree > 0 && s.Cash >= price && !s.Finished;
                Button("Herstel " + Season.Money(price), l + width - 139, rowY + 11, 132, 41, () =>
                {
                    if (s.Repair(item))
                    {
                        g.Save();
                        g.Tell(Season.Items[item] + " gerepareerd en weer verhuurbaar.");
                    }
                }, repairable, repairable, GarageGlass.Glyph.Tool);
            }
            // While cable work is available, its button takes the footer's place instead of the
            // daily care totals.
            if (s.CanDoCableWork)
            {
                Button("Test 2 haspels voor de buurman · 20 min · +€ 75", l, bottom, width, 39, () => Change(s.DoCableWork()), true, true);
                return;
            }
            // The first three CareDone entries are summed for the cleaning count, and the rest for
            // the maintenance count.
            Text("Vandaag " + s.CareDone.Take(3).Sum() + " schoongemaakt · " + s.CareDone.Skip(3).Sum() + " onderhouden   /   " + crewFree + " ploeguren vrij",
                l + 4, bottom, width - 8, 36, 14, Gold, true);
        }

        void Inspection(float l, float y, float width, float bottom)
        {
            Booking job = g.ReturnAtCounter;
            // Without a return in the inspection stage there is nothing to test, and the player is
            // sent to the counter.
            if (job == null || job.Stage != Stage.Inspection)
            {
                Text("Loop naar de klant aan de afhaalbalie.", l, y + 105, width, 70, 16, Cream);
                return;
            }
            int item = job.InspectionItem;
            // Once every item is sorted the job waits for its refund, and the deposit slip
            // replaces the test view. A negative item index means nothing is left to show.
            if (job.AwaitingRefund) { DepositSlip(job, l, y, width, bottom); return; }
            if (item < 0) return;
            int total = job.Kit.Sum();
            Text(job.Client + "   /   " + (job.IsBusiness ? "Zakelijk" : "Particulier") + "   ·   " + job.Vehicle, l + 4, y + 61, width - 8, 26, 13, Mint, true);
            Surface(l, y + 95, width, 138, GarageGlass.Finish.Inset);
            // Narrow panels use a 96-unit picture, vertically centered in the 124-unit slot that
            // the wide layout fills.
            float size = width < 385 ? 96 : 124;
            Gear(item, l + 8, y + 101 + (124 - size) / 2, size);
            float textX = l + size + 20, textWidth = width - size - 32;
            Text("ARTIKEL " + (job.InspectedCount + 1) + " VAN " + total, textX, y + 104, textWidth, 21, 11, Mint, true);
            Text(Season.Items[item], textX, y + 128, textWidth, 34, 23, Cream, true);
            // Before a test only the instruction is shown. After it the animated result and the
            // verdict are shown, and HasDamage decides the verdict.
            bool tested = job.ConditionTested;
            bool defect = tested && g.State.HasDamage(job);
            if (tested) Instrument(item, defect, textX, y + 169, textWidth);
            else Text(instructions[item], textX, y + 160, textWidth, 62, 14, Cream);
            if (tested)
            {
                Icon(defect ? GarageGlass.Glyph.Tool : GarageGlass.Glyph.Check, l + 5, y + 247, 20, defect ? Coral : Mint);
                Text(defect ? "Schade vastgesteld" : "Test geslaagd", l + 34, y + 241, width - 152, 30, 17, defect ? Coral : Mint, true);
                Button("Test herhalen", l + width - 110, y + 238, 110, 33, g.TestItem);
                Text(defect ? damaged[item] + " Herstel " + Season.Money(Season.RepairPrices[item]) + "." : healthy[item], l + 6, y + 276, width - 12, 45, 14, Cream);
                float half = (width - 8) / 2;
                // Both sorting choices stay enabled. Only the highlight follows the verdict:
                // release for a clean item, the board for a damaged one.
                Button("Vrijgeven", l, bottom, half, 43, () => g.SortItem(false), true, !defect, GarageGlass.Glyph.Check);
                Button("Naar gereedschapsbord", l + half + 8, bottom, half, 43, () => g.SortItem(true), true, defect, GarageGlass.Glyph.Tool);
                return;
            }
            Text(job.InspectedCount + " van " + total + " gecontroleerd", l + 5, y + 245, width - 10, 27, 15, Mint, true);
            Round(l + 5, y + 281, width - 10, 5, new(0.65f, 0.85f, 0.83f, 0.2f), 2.5f);
            // Progress is InspectedCount / total of the track. With a 290-unit track and 2 of 4
            // items checked, the fill is 145.
            if (job.InspectedCount > 0) Round(l + 5, y + 281, (width - 10) * job.InspectedCount / total, 5, Mint, 2.5f);
            Button(tests[item], l, bottom, width, 43, g.TestItem, true, true, GarageGlass.Glyph.Tool);
        }

        void DepositSlip(Booking job, float l, float y, float width, float bottom)
        {
            Text(job.Client + "   /   " + job.Title, l + 5, y + 62, width - 10, 27, 15, Mint, true);
            Surface(l, y + 99, width, 167, GarageGlass.Finish.Inset);
            string[] labels = { "Ontvangen borg", "Vastgestelde reparatiekosten", "Terug na verrekening" };
            // The refund row subtracts RecoverableDamage, not the repair bill shown above it. With
            // 30 received and 12 recoverable, 18 goes back.
            int[] amounts = { job.DepositReceived, job.RepairBill, job.DepositReceived - job.RecoverableDamage };
            for (int i = 0; i < labels.Length; i++)
            {
                float rowY = y + 109 + 49 * i;
                Text(labels[i], l + 15, rowY, width * 0.66f - 14, 43, i == 2 ? 17 : 15, i == 2 ? Mint : Cream, i == 2);
                Text(Season.Money(amounts[i]), l + width * 0.66f, rowY, width * 0.34f - 16, 43, i == 2 ? 22 : 17, i == 2 ? Gold : Cream, true, TextAnchor.MiddleRight);
            }
            Text(job.DamageCount == 0 ? "Alles is in orde. De klant krijgt de volledige borg terug." :
                job.DamageCount + " beschadigd. Je kunt de reparatiekosten inhouden of de klant de volledige borg teruggeven.", l + 5, y + 272, width - 10, 48, 14, Mint);
            // With nothing recoverable the only choice is the full refund. Otherwise the player
            // can refund everything or keep the damage amount.
            if (job.RecoverableDamage == 0)
            {
                Button("Geef " + Season.Money(job.DepositReceived) + " terug", l, bottom, width, 43, () => g.RefundDeposit(false), true, true, GarageGlass.Glyph.Wallet);
                return;
            }
            float half = (width - 8) / 2;
            Button("Volledig terug · " + Season.Money(job.DepositReceived), l, bottom, half, 43, () => g.RefundDeposit(false));
            Button("Verreken " + Season.Money(job.RecoverableDamage), l + half + 8, bottom, half, 43, () => g.RefundDeposit(true), true, true, GarageGlass.Glyph.Check);
        }

        void Instrument(int item, bool defect, float x, float y, float width)
        {
            float elapsed = Time.unscaledTime - g.TestStarted;
            // The animation runs for 1.2 s of unscaled time after the test starts, advancing 12
            // radians per second. After that phase stays 0 and the instrument freezes.
            float phase = elapsed >= 0 && elapsed < 1.2f ? elapsed * 12 : 0;
            Color tint = defect ? Coral : Mint;
            string label = item == 0 ? "AUDIOSIGNAAL" : item == 1 ? "LED-SEGMENTEN" : "HOEKSLUITING";
            Text(label, x, y, width, 15, 10, Mint, true);
            if (item == 0)
            {
                // 27 bars share a width of at most 175 units, and each bar is drawn 2 units
                // narrower than its slot.
                float bar = Mathf.Min(width - 5, 175) / 27;
                for (int i = 0; i < 27; i++)
                {
                    // A moving sine, multiplied by a static sine envelope, makes the middle bars
                    // taller than the outer ones.
                    float level = Mathf.Abs(Mathf.Sin(i * 0.56f + phase)) * (0.38f + 0.62f * Mathf.Sin((i + 1) * Mathf.PI / 28));
                    // For a defect, bars at i % 5 of 0 or 1 (0, 1, 5, 6, …) are held flat at 0.11,
                    // leaving regular gaps in the signal.
                    if (defect && i % 5 < 2) level = 0.11f;
                    float barHeight = 3 + 22 * level;
                    Round(x + i * bar, y + 31 - barHeight * 0.5f, Mathf.Max(2, bar - 2), barHeight, tint, 2);
                }
                return;
            }
            if (item == 1)
            {
                for (int i = 0; i < 7; i++)
                {
                    // Segments ripple in sequence while phase runs and glow fully once it stops.
                    // For a defect, segment 4 keeps only its dark socket.
                    float glow = phase == 0 ? 1 : 0.67f + 0.33f * Mathf.Sin(phase - i * 0.75f);
                    Round(x + i * 18, y + 22, 13, 13, new Color(0.07f, 0.13f, 0.15f), 6.5f);
                    if (!defect || i != 4) Round(x + i * 18 + 2, y + 24, 9, 9, Color.Lerp(Ink, Mint, glow), 4.5f);
                }
                return;
            }
            Surface(x, y + 19, Mathf.Min(width - 5, 170), 26, GarageGlass.Finish.Inset);
            Icon(defect ? GarageGlass.Glyph.Tool : GarageGlass.Glyph.Check, x + 8, y + 24, 15, tint);
            Text(defect ? "Speling" : "Vergrendeld", x + 31, y + 20, width - 34, 24, 12, tint, true);
        }

        /// <summary>
        /// Public entry points for other code: each shows the phone and then switches app, which
        /// resets the per-app view state.
        /// </summary>
        public void OpenPhone() { g.Show(ShiftPanel.Phone); Go(App.Home); }
        public void OpenRequests(bool pickup) { g.Show(ShiftPanel.Phone); Go(App.Requests); pickupRequests = pickup; }
        public void OpenInventory() { g.Show(ShiftPanel.Phone); Go(App.Inventory); }

        /// True while the player studies a decision: the opening call, the coaster, the planner
        /// or an offer that has a customer reply.
        public bool ReadingDecision
        {
            // Used to tell whether the player is weighing a choice. The phone counts only for the
            // planner or for an offer with a customer reply.
            get
            {
                if (S.OpeningCallRinging || g.Panel == ShiftPanel.Coaster) return true;
                if (g.Panel != ShiftPanel.Phone) return false;
                if (app == App.Planner) return true;
                // In Quotes the sheet shows list[page] rather than the opened job, so the same
                // clamped page is used to find the job being read.
                var job = S.Jobs.FirstOrDefault(j => j.Id == opened);
                if (app == App.Quotes)
                {
                    var list = DocumentJobs(App.Quotes);
                    job = list.Count == 0 ? null : list[Mathf.Clamp(page, 0, list.Count - 1)];
                }
                return job != null && job.Stage == Stage.Offer && job.Reply != QuoteReply.Waiting;
            }
        }

        /// <summary>
        /// Switching apps resets every per-app field and clears the targets, so nothing recorded
        /// for the old app can run before the next Paint.
        /// </summary>
        void Go(App next)
        {
            app = next;
            requestView = RequestView.Brief;
            page = opened = slotOffset = 0;
            Clear();
        }

        public void PhoneBack()
        {
            // Back steps out one level at a time: an open sheet to its brief, a brief to its list,
            // a list to its parent, and Home to the street. Rental sub-apps return to Rental.
            if (requestView != RequestView.Brief) { requestView = RequestView.Brief; Clear(); }
            else if (opened != 0) { opened = 0; Clear(); }
            else if (app == App.Home) g.Show(ShiftPanel.Street);
            else Go(app >= App.Quotes && app != App.Business ? App.Rental : App.Home);
        }

        void PhoneScreen()
        {
            Fill(0, 0, w, h, new(0.018f, 0.048f, 0.06f, 0.46f));
            // The phone is landscape whenever the canvas is wider than it is tall, and phoneWide
            // is stored for the helpers called later in this frame.
            bool wide = phoneWide = w > h;
            float iw = wide ? 798 : 342, ih = wide ? 396 : 692;
            // Fits the fixed 798×396 or 342×692 device into the canvas with 8 units of margin per
            // side, never above 1.11. On a 711×400 canvas in wide mode, fit = min(0.871, 0.970,
            // 1.11) = 0.871.
            float fit = Mathf.Min(new[] { (w - 16) / iw, (h - 16) / ih, 1.11f });
            var origin = new Vector2((w - iw * fit) * .5f, (h - ih * fit) * .5f);
            Matrix4x4 saved = GUI.matrix;
            // Nested inside Paint's matrix, so everything up to the restore is drawn in phone
            // units from the device's top-left corner.
            GUI.matrix = saved * Matrix4x4.TRS(origin, Quaternion.identity, new(fit, fit, 1));
            var device = new Rect(0, 0, iw, ih);
            Round(4, 5, iw - 3, ih - 2, new(0, 0, 0, 0.55f), 46);
            Display(device, wide, app == App.Home);
            StatusBar(iw, wide);
            if (app == App.Home) Home(wide, iw, ih);
            else
            {
                AppSwitcher(wide, iw, ih);
                // Content origin and width for the app body, placed right of the sidebar in wide
                // mode and below the header in portrait.
                px = wide ? 245 : 31; py = wide ? 15 : 88; pw = wide ? 508 : 280;
                AppIcon(CurrentShortcut(), px, py + 22, 32);
                Text(appTitles[(int)app], px + 43, py + 19, pw - 122, 40, 24, Cream, true);
                Button("Terug", px + pw - 72, py + 22, 72, 35, PhoneBack);
                AppContents();
            }
            NavigationBar(iw, ih);
            Hardware(device, wide);
            GUI.matrix = saved;
            // Targets and the home handle were recorded in phone units. Mapping them back through
            // origin + position × fit puts them in the HUD units that Tap and Point use. Paint
            // clears targets before drawing the phone, so every recorded target belongs to it.
            homeHandle = new Rect(origin + homeHandle.position * fit, homeHandle.size * fit);
            for (int i = 0; i < targets.Count; i++) { var t = targets[i]; t.rect = new(origin + t.rect.position * fit, t.rect.size * fit); targets[i] = t; }
        }

        void AppContents()
        {
            switch (app)
            {
                case App.Mail: case App.Calls: case App.Requests: Inbox(); break;
                case App.Inventory: Inventory(); break;
                case App.Rental: Rental(); break;
                case App.Quotes: case App.Planner: case App.Invoices: Documents(); break;
                case App.License: License(); break;
                case App.Bank: Bank(); break;
                case App.Settings: Settings(); break;
                case App.Help: Help(); break;
                case App.Business: Business(); break;
            }
        }

        void Caption(string text, int y) => Text(text, px + 3, py + y, pw - 6, 20, 11, Mint, true);
        void Copy(string text, int y, int height = 44) => Text(text, px + 5, py + y, pw - 10, height, 14, Cream);
        /// <summary>
        /// Rows at 300 or more are action rows. In portrait they move 86 units down into the taller
        /// screen, and in wide mode 8 units up. With py = 88 in portrait, row 318 lands at 492.
        /// </summary>
        float ActionY(int y) => py + y + (y >= 300 ? phoneWide ? -8 : 86 : 0);
        void Act(string title, int y, Action action, bool enabled = true, bool primary = false) => Button(title, px, ActionY(y), pw, 38, action, enabled, primary);
        void Pair(string left, string right, int y, Action a, Action b, bool ena = true, bool enb = true)
        {
            // In portrait the pair is always shifted by 86, whatever its row. In wide mode it
            // follows ActionY.
            float w2 = (pw - 6) / 2, top = phoneWide ? ActionY(y) : py + y + 86;
            Button(left, px, top, w2, 38, a, ena);
            Button(right, px + w2 + 6, top, w2, 38, b, enb);
        }
        /// <summary>
        /// Saves only when the state method reports a change, so a failed action writes nothing.
        /// </summary>
        void Change(bool changed) { if (changed) g.Save(); }

        // Mail / requests lists the current offers for one channel.
        void Inbox()
        {
            // Mail and Calls read the same job list split by ByMail. Requests reads S.Board split
            // by the delivery or pickup tab.
            bool mail = app == App.Mail;
            bool work = app == App.Requests;
            // Today's messages, upcoming work, rentals out and unbilled jobs stay in the list.
            var list = (work ? S.Board().Where(j => j.IsPickup == pickupRequests) :
                S.Jobs.Where(j => j.ByMail == mail && (j.Created == S.Day ||
                    (j.WorkDay >= S.Day && j.Stage != Stage.Missed) || j.Stage == Stage.Away
                    || j.Stage == Stage.Inspection || j.Billable)).OrderByDescending(j => j.Created)
                .ThenByDescending(j => j.OpeningPickup || j.Specialty > 0).ThenBy(j => j.Id)).ToList();

            // A job that has left the list since it was opened is dropped, and the list is shown
            // again.
            if (opened != 0)
            {
                var j = list.FirstOrDefault(j => j.Id == opened);
                if (j != null) { Request(j, j.ByMail); return; }
                opened = 0;
            }
            if (work)
            {
                float w2 = pw / 2;
                Tab("Bezorgen", px, py + 67, w2, () => OpenRequests(false), !pickupRequests);
                Tab("Afhalen", px + w2, py + 67, w2, () => OpenRequests(true), pickupRequests);
            }
            else Caption(mail ? "POSTVAK IN" : "BINNENGEKOMEN OPROEPEN", 65);
            if (list.Count == 0) { Copy(work ? "Vandaag staan hier geen opdrachten." : mail ? "Je postvak is leeg." : "Er zijn nog geen oproepen.", 115); return; }
            // Request rows are taller, so fewer fit on a page. Pages use ceiling division: 11 jobs
            // at 5 rows gives 3 pages.
            int rows = work ? (phoneWide ? 3 : 4) : (phoneWide ? 4 : 5);
            int pages = (list.Count + rows - 1) / rows;
            page = Mathf.Clamp(page, 0, pages - 1);
            for (int i = 0; i < rows && page * rows + i < list.Count; i++)
            {
                var job = list[page * rows + i];
                float y = py + (work ? 112 : 90) + i * (phoneWide ? 54 : 60);
                float avatar = 34;
                Round(px + 1, y + 8, avatar, avatar, mail ? new Color32(44, 82, 112, 255) : new Color32(38, 92, 76, 255), 17);
                // The initial is taken only when the client name is non-empty, so Substring(0, 1)
                // has a character to take. Other rows show a phone glyph.
                if (job.ByMail && !string.IsNullOrEmpty(job.Client))
                    Text(job.Client.Substring(0, 1), px + 1, y + 8, avatar, avatar, 16, Cream, true, TextAnchor.MiddleCenter);
                else Icon(GarageGlass.Glyph.Phone, px + 8, y + 15, 20, Cream);
                Text(job.Client, px + 46, y + 1, pw - 67, 24, 15, Cream, true);
                Text(job.Title + "  ·  " + Status(job), px + 46, y + 24, pw - 64, 23, 12, Mint);
                Icon(GarageGlass.Glyph.Arrow, px + pw - 14, y + 17, 13, Mint);
                Fill(px + 45, y + 50, pw - 45, 1, new(1, 1, 1, .13f));
                // Opening a job resets slotOffset so the planner and coaster start again from the
                // job's earliest slot.
                targets.Add(new() { rect = new(px, y, pw, 51), invoke = () => { opened = job.Id; slotOffset = 0; Clear(); } });
            }
            if (pages > 1) Pager(pages, 319);
        }

        /// <summary>
        /// Maps a job's stage and flags to its short status label. An approval shows before a
        /// revise reply, and any stage not listed is treated as lapsed.
        /// </summary>
        static string Status(Booking j) => j.Stage == Stage.Offer ? j.Approved ? "Akkoord" : j.Reply == QuoteReply.Revise ? "Prijs herzien" : j.QuoteDay <= 0 ? "Aanvraag" : "Wacht op reactie" :
            j.Stage == Stage.Scheduled ? "Gepland · dag " + j.WorkDay :
            j.Stage == Stage.Booked ? "Ingeboekt" : j.Stage == Stage.Packed ? "Klaargezet" : j.Stage == Stage.Away ? j.Production == ProductionStep.None ? "Verhuurd" : "Productie loopt" :
            j.Stage == Stage.Inspection ? "Retourcontrole" : j.Stage == Stage.Returned ? j.Settled ? "Voldaan" : j.InvoiceSentDay <= 0 ? "Te factureren" : "Openstaande factuur" : "Vervallen";
        /// <summary>
        /// Lists only the item kinds with a nonzero count, joined with spaced dots.
        /// </summary>
        static string Kit(Booking j) => string.Join("   ·   ", Enumerable.Range(0, 3).Where(i => j.Kit[i] > 0).Select(i => j.Kit[i] + " × " + Season.Short[i]));

        /// <summary>
        /// An empty string means the job can be booked. A paused clock blocks booking regardless of
        /// what S.Block reports.
        /// </summary>
        string BookingBlock(Booking job) => S.ClockPaused ? "Hervat de klok om te boeken." : S.Block(job);

        void Request(Booking job, bool mail)
        {
            // An open quote or invoice sheet replaces the brief completely.
            if (requestView == RequestView.Quote) { QuoteSheet(job, true); return; }
            if (requestView == RequestView.Invoice) { InvoiceSheet(job); return; }
            Caption((mail ? "VAN  /  " : "BELLER  /  ") + job.Client, 64);
            Text(job.Title, px + 3, py + 88, pw - 6, 32, 21, Gold, true);
            // Without the rental software an approved offer is booked on the coaster pad.
            if (job.Stage == Stage.Offer && job.Approved && !S.Licensed) { Coaster(job); return; }
            Copy(job.Brief, 123, 54);
            Surface(px, py + 182, pw, 82, GarageGlass.Finish.Inset);
            Text(Kit(job), px + 11, py + 188, pw - 22, 23, 15, Cream, true);
            Text((job.IsPickup ? "Afhaalbalie · " + job.Vehicle : "Productie · " + job.Place) + "   /   " + job.DurationText,
                px + 11, py + 212, pw - 22, 20, 12, Mint);
            Text(job.IsPickup ? (job.IsBusiness ? "Zakelijk" : "Particulier") + " · borg " + Season.Money(job.QuotedDeposit) : "Soundcheck dag " + job.WorkDay + " · " + Season.ClockText(job.RequestedMinute),
                px + 11, py + 233, pw - 22, 24, 13, Gold, true);
            if (job.Stage == Stage.Offer)
            {
                // The opening pickup can be agreed straight from the message before any quote. The
                // button needs no block and a first slot no later than LastSlot.
                if (job.OpeningPickup && job.QuoteDay == 0)
                {
                    string block = BookingBlock(job);
                    Copy(block == "" ? "Telefonisch afgesproken: € 55 huur en € 30 borg. Noor komt met de auto." : block, 265);
                    Act("Afhalen om " + Season.ClockText(S.FirstSlotForOffer(job)), 318, () => Change(S.AgreeOpeningPickup(job)),
                        block == "" && S.FirstSlotForOffer(job) <= job.LastSlot, true);
                    return;
                }
                Copy(job.QuoteDay > 0 ? ReplyText(job) : job.IsPickup ? job.IsBusiness ? "De klant wil de huur op factuur. De borg betaalt hij bij het afhalen." :
                    "De klant betaalt de huur en de borg bij het afhalen." : "Vermeld in je offerte de huur, het vervoer en de uitvoering.", 265);
                // One button serves both routes: approved offers go to the planner, and anything
                // else opens the quote sheet in place.
                Act(job.Approved ? "Afspraak plannen" : job.QuoteDay == 0 ? "Offerte opstellen" : "Offerte openen", 318, () =>
                {
                    if (job.Approved) OpenDocument(App.Planner, job);
                    else { requestView = RequestView.Quote; Clear(); }
                }, true, true);
            }
            else if (job.Stage == Stage.Scheduled)
                Copy("Op dag " + job.WorkDay + " ligt de paklijst klaar. Vertrek om " + Season.ClockText(job.PlannedMinute) + " naar " + job.Place + ".", 268, 60);
            else if (job.Stage == Stage.Booked || job.Stage == Stage.Packed)
            {
                string planned = job.PlannedDay > 0 ? "Afspraak " + Season.ClockText(job.PlannedMinute) + " · " : "";
                Copy(planned + (job.Stage == Stage.Packed ? "De cases staan klaar." : "Verzamel de cases op je paklijst."), 266, 43);
                Act("Naar de paklijst", 318, () => g.Show(ShiftPanel.Street), true, true);
            }
            else if (job.Billable)
            {
                Copy(InvoiceStatus(job), 265);
                Act("Factuur openen", 318, () => { requestView = RequestView.Invoice; Clear(); }, true, true);
            }
            else Copy(job == S.ActiveProduction ? g.TaskName(job) : S.Block(job), 266, 50);
        }

        void Pager(int pages, int at)
        {
            float paginationY = ActionY(at);
            // Both arrows reset slotOffset along with the page, since the planner and coaster show
            // a different job on each page.
            Button("", px, paginationY, 48, 36, () => { page--; slotOffset = 0; Clear(); }, page > 0, icon: GarageGlass.Glyph.Back);
            Text((page + 1) + " / " + pages, px + 54, paginationY, pw - 108, 36, 13, Mint, true, TextAnchor.MiddleCenter);
            Button("", px + pw - 48, paginationY, 48, 36, () => { page++; slotOffset = 0; Clear(); }, page + 1 < pages, icon: GarageGlass.Glyph.Arrow);
        }

        // Rental software menu.
        void Rental()
        {
            Caption("VERHUURPAKKET.EXAMPLE", 65);
            Act("Opdrachten", 89, () => OpenRequests(false));
            Act("Voorraad en inkoop", 132, OpenInventory);
            // Without an active license only the two basic entries remain, and the offer to buy or
            // activate takes the place of the document apps.
            if (!S.Licensed)
            {
                Text(S.SoftwareOwned ? "Licentie verlopen" : "Verhuursoftware", px + 3, py + 181, pw - 6, 34, 21, Gold, true);
                Copy(S.SoftwareOwned ? "Activeer je licentie om je offertes, planning en facturen te openen." : "Offertes, planning en facturen. Het pakket kost € 240 en de licentie € 20 per speldag.", 221, 75);
                Act("Pakket en licentie", 318, () => Go(App.License), true, true);
                return;
            }
            Act("Offertes", 175, () => Go(App.Quotes));
            Act("Planning", 218, () => Go(App.Planner));
            Act("Facturen", 261, () => Go(App.Invoices));
            Act("Licentie en consultancy", 318, () => Go(App.License));
        }

        void Inventory()
        {
            // Inventory reuses page as a sub-view: 1 shows specialty gear, any other value shows
            // the basic stock.
            if (page == 1)
            {
                Caption("SPECIALISTISCH MATERIEEL", 65);
                for (int i = 0; i < Season.SpecialtyNames.Length; i++)
                {
                    int species = i;
                    float y = 91 + i * 99;
                    Surface(px, py + y, pw, 94, GarageGlass.Finish.Inset);
                    Text(Season.SpecialtyNames[species], px + 10, py + y + 3, pw - 20, 28, 18, Gold, true);
                    Text(species == 0 ? "Werftheater · spraak en toneel" : "Parkbioscoop · beeld en geluid",
                        px + 10, py + y + 30, pw - 20, 19, 13, Mint);
                    bool reached = S.Completed >= Season.SpecialtyMilestones[species];
                    // Buying needs the milestone of completed jobs, not owning it yet, a day
                    // before 14 and enough spendable cash.
                    Button(S.OwnsSpecialty(species) ? "In bezit" : !reached ? "Vanaf " + Season.SpecialtyMilestones[species] + " afgeronde klussen" :
                        "Kopen · " + Season.Money(Season.SpecialtyPrices[species]), px + 8, py + y + 51, pw - 16, 35,
                        () => Change(S.BuySpecialty(species)),
                        reached && !S.OwnsSpecialty(species) && S.Day < 14 && S.CanSpend(Season.SpecialtyPrices[species]));
                }
                Act("Terug naar basisvoorraad", 318, () => { page = 0; Clear(); });
                return;
            }
            Caption("INKOOP   /   VRIJ " + Season.Money(S.FreeCash), 65);
            for (int i = 0; i < Season.Items.Length; i++)
            {
                int item = i;
                float y = py + 90f + i * 58;
                Surface(px, y, pw, 54, GarageGlass.Finish.Inset);
                Gear(i, px + 5, y + 8, 38);
                Text(Season.Items[i], px + 47, y + 3, pw - 158, 23, 15, Cream, true);
                Text(S.Free(i) + " vrij · " + S.Broken[i] + " defect", px + 47, y + 25, pw - 158, 23, 12, Mint);
                Button("+1  " + Season.Money(Season.Prices[i]), px + pw - 105, y + 8, 100, 37,
                    () => Change(S.Buy(item)), !S.Finished && S.CanSpend(Season.Prices[item]));
            }
            Act("Specialistisch materieel", 266, () => { page = 1; Clear(); });
            // The cart needs the warehouse, is bought once and costs 390.
            Act(S.HasCart ? "Magazijnkar in gebruik" : !S.HasWarehouse ? "Magazijnkar · uitbouw nodig" : "Magazijnkar · " + Season.Money(390), 318,
                () => Change(S.BuyCart()), S.HasWarehouse && !S.HasCart && !S.Finished && S.CanSpend(390));
        }

        void License()
        {
            Caption("VERHUURPAKKET.EXAMPLE   /   ABONNEMENT", 65);
            Copy(S.Licensed ? "Licentie actief voor dag " + S.Day + "." : "Pakket € 240 eenmalig. Licentie € 20 per speldag.", 93, 45);
            if (!S.Licensed)
            {
                Copy("De eerste licentiedag betaal je bij aankoop. Daarna wordt de licentie bij dagopening verlengd zolang je saldo toereikend is.", 150, 75);
                // Activation always charges the first day of 20, plus 240 when the package is not
                // owned yet.
                int cost = 20 + (S.SoftwareOwned ? 0 : 240);
                Act((S.SoftwareOwned ? "Activeren" : "Pakket kopen") + " · " + Season.Money(cost), 270, () =>
                {
                    // After a successful activation the game is saved and the view returns to
                    // Rental, where the document apps are now listed.
                    if (S.ActivateLicense()) { g.Save(); Go(App.Rental); }
                }, !S.Finished && S.CanSpend(cost, 0, true), true);
                return;
            }
            Act(S.RenewLicense ? "Verlenging € 20/dag · aan" : "Verlenging € 20/dag · uit", 141, () => { S.RenewLicense = !S.RenewLicense; g.Save(); }, !S.Finished);
            Caption("CONSULTANCY", 200);
            Copy("Laat offertes voor aanvragen, tijdsloten voor boekingen en facturen voor verhuurde orders automatisch maken.", 225, 62);
            // The automation toggle appears only after consultancy has been bought once.
            if (!S.ConsultantHired)
                Act("Consultancy inkopen · € 180", 309, () => Change(S.HireConsultant()), !S.Finished && S.CanSpend(180), true);
            else Act(S.AutoDocuments ? "Automatisering · aan" : "Automatisering · uit", 309, () => Change(S.SetAutomation(!S.AutoDocuments)), !S.Finished);
        }

        /// <summary>
        /// Quotes holds offers and anything ever quoted. &amp;&amp; binds tighter than ||, so
        /// Planner holds approved offers, booked or packed jobs and anything planned. Invoices
        /// holds billable jobs. Each list is newest first, with ties broken by Id.
        /// </summary>
        List<Booking> DocumentJobs(App section) => S.Jobs.Where(j => section == App.Quotes ? j.Stage == Stage.Offer || j.QuoteDay > 0 :
            section == App.Planner ? j.Stage == Stage.Offer && j.Approved || j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.PlannedDay > 0 : j.Billable).OrderByDescending(j => j.Created).ThenBy(j => j.Id).ToList();

        /// <summary>
        /// Go resets page, so the index is set after it. A job missing from the list gives −1,
        /// which becomes page 0.
        /// </summary>
        void OpenDocument(App section, Booking job) { Go(section); page = Math.Max(0, DocumentJobs(section).IndexOf(job)); }

        void Documents()
        {
            // A lapsed license sends document apps back to Rental.
            if (!S.Licensed) { Go(App.Rental); return; }
            var list = DocumentJobs(app);
            if (list.Count == 0)
            {
                Caption("VERHUURPAKKET.EXAMPLE   /   " + (app == App.Quotes ? "VERKOOP" : app == App.Planner ? "AGENDA" : "ADMINISTRATIE"), 63);
                Copy(app == App.Quotes ? "Nieuwe aanvragen verschijnen hier bij dagopening." : app == App.Planner ? "Zodra een klant akkoord geeft, kun je de afspraak plannen." : "Je kunt factureren na de overdracht aan een afhaalklant of na het afronden van een productie.", 119, 85);
                return;
            }
            // Each document app shows one job per page, so the page count is the list length.
            page = Mathf.Clamp(page, 0, list.Count - 1);
            var job = list[page];
            if (app == App.Quotes) QuoteSheet(job, false);
            else if (app == App.Invoices) InvoiceSheet(job);
            else PlannerSheet(job);
            Pager(list.Count, 319);
        }

        string ReplyText(Booking job)
        {
            if (job.Reply == QuoteReply.Waiting) return job.ByMail ? "Offerte verstuurd. De klant reageert in deze mailwisseling." : "Prijs doorgegeven. De klant belt zo terug.";
            if (job.Reply == QuoteReply.Revise) return "De klant vraagt of het binnen " + Season.Money(job.CustomerBudget) + " kan.";
            return job.Approved ? "Klant: akkoord met " + Season.Money(job.Fee) + ". Laten we een tijd afspreken." : "Controleer de regels en bepaal je prijs.";
        }

        void AmountLine(string label, int amount, float y)
        {
            Text(label, px + 10, y, pw - 92, 18, 12, Cream);
            Text(Season.Money(amount), px + pw - 84, y, 74, 18, 12, Mint, true, TextAnchor.MiddleRight);
        }
        /// <summary>
        /// Builds the line-item block shared by quote and invoice sheets.
        /// </summary>
        void Amounts(Booking job, bool invoice)
        {
            Surface(px, py + 88, pw, 132, GarageGlass.Finish.Inset);
            Text(job.Client + "  ·  " + (invoice ? "HU-" + job.Id.ToString("0000") : job.QuoteNumber), px + 10, py + 90, pw - 20, 20, 13, Gold, true);
            // Counts as on account when flagged, or, before any quote, for deliveries and for
            // business pickups.
            bool onAccount = job.OnAccount || (job.QuoteDay == 0 && (!job.IsPickup || job.IsBusiness));
            string meta = job.IsPickup ? ((onAccount ? "Huur op factuur" : "Huur bij afhalen") + " · borg " + Season.Money(job.QuotedDeposit)) :
                "Speeldag " + job.WorkDay + " · " + (onAccount ? "op rekening, termijn 2 dagen" : "betaling na uitvoering");
            if (invoice) meta = job.DurationText + " · " + job.Place + (job.InvoiceDay > 0 ? " · opgemaakt op dag " + job.InvoiceDay : "");
            Text(meta, px + 10, py + 108, pw - 20, 17, 11, Mint);
            // Line items stack 15 units apart, starting below the meta line, and lines with a zero
            // amount are skipped.
            float line = py + 126;
            for (int i = 0; i < 3; i++)
                if (job.Kit[i] > 0) { AmountLine(job.Kit[i] + " × " + Season.Items[i], job.EquipmentLine(i), line); line += 15; }
            if (job.SpecialtyHire > 0) { AmountLine(Season.SpecialtyNames[job.Specialty - 1], job.SpecialtyHire, line); line += 15; }
            if (job.TransportLine > 0) { AmountLine("Vervoer · " + job.Distance + " km", job.TransportLine, line); line += 15; }
            // The specialty hire has its own line, so it is subtracted from the service line to
            // avoid counting it twice.
            AmountLine(job.IsPickup ? "Afhandeling" : "Uitvoering · " + job.DurationText, job.ServiceLine - job.SpecialtyHire, line); line += 15;
            // The price agreement line shows the difference between the proposed price and the
            // base price.
            if (job.PricePercent != 0) AmountLine("Prijsafspraak " + job.PricePercent + "%", job.ProposedPrice - job.BasePrice, line);
        }

        /// The opening pickup call, drawn over every other screen.
        void IncomingOpeningCall()
        {
            // The sheet needs the opening-pickup job, and without one nothing is drawn.
            var job = S.Jobs.FirstOrDefault(j => j.OpeningPickup);
            if (job == null) return;
            // Clearing and then recording a full-screen target with an empty action first means
            // the buttons added later are found first by the reverse search, and any other tap
            // lands on the catcher and does nothing.
            Clear();
            // This sheet owns all pointer input while it is shown.
            targets.Add(new() { rect = new(0, 0, w, h), invoke = () => { } });
            // A local pw shadows the phone content width field for this overlay.
            float pw = Mathf.Min(348f, w - 24f), x = (w - pw) / 2f, y = (h - 174f) / 2f;
            Fill(0, 0, w, h, new(0.015f, 0.045f, 0.055f, 0.57f));
            Surface(x, y, pw, 174, GarageGlass.Finish.Panel);
            Icon(GarageGlass.Glyph.Phone, x + 18, y + 17, 32, Mint);
            Text(g.CallAnswered ? "IN GESPREK" : "INKOMENDE OPROEP", x + 62, y + 10, pw - 77, 23, 11, Mint, true);
            Text(job.Client, x + 62, y + 30, pw - 75, 25, 19, Cream, true);
            string block = BookingBlock(job);
            int first = S.FirstSlotForOffer(job);
            // The pickup can still be offered only while the first free slot is within the job's
            // last slot.
            bool opening = first <= job.LastSlot;
            string copy = block != "" ? block :
                !opening ? "De afhaalbalie sluit zo." :
                "Ik kan om " + Season.ClockText(first) + " met de auto komen. Eén LED-spot voor de buurtborrel. € 55 huur en € 30 borg?";
            Text(g.CallAnswered ? copy : "Buurtborrel · iemand uit de straat belt je tijdens het offreren.", x + 18, y + 61, pw - 36, 54, 15, Cream);
            float half = (pw - 44) / 2;
            Button("Later", x + 16, y + 120, half, 39, () => g.FinishOpeningCall(false), true);
            // Answering is always possible. Agreeing needs an open slot and no booking block.
            Button(g.CallAnswered ? "Afhalen afspreken" : "Opnemen", x + 28 + half, y + 120, half, 39,
                () => { if (g.CallAnswered) g.FinishOpeningCall(true); else g.AnswerOpeningCall(); }, !g.CallAnswered || opening && block == "", true);
        }

        void QuoteSheet(Booking job, bool inMessage)
        {
            // Runs on every paint of a quote sheet and passes the job to the game.
            g.QueueOpeningCall(job);
            Caption(job.Title + "   /   " + (job.Reply == QuoteReply.Revise ? "Budget " + Season.Money(job.CustomerBudget) : Status(job)), 64);
            Amounts(job, false);
            // While the offer can still be changed, ±5% steps adjust the price. The buttons allow
            // the percentage to range from −20 to +25.
            if (S.CanOffer(job))
            {
                Button("−5%", px, py + 224, 52, 32, () => Change(S.AdjustOffer(job, -5)), job.PricePercent > -20);
                Text(Season.Money(job.ProposedPrice), px + 55, py + 224, pw - 110, 32, 17, Gold, true, TextAnchor.MiddleCenter);
                Button("+5%", px + pw - 52, py + 224, 52, 32, () => Change(S.AdjustOffer(job, 5)), job.PricePercent < 25);
                Act(job.Reply == QuoteReply.Revise ? "Nieuwe prijs versturen" : "Offerte versturen", 267,
                    () => Change(inMessage ? S.PaperQuote(job) : S.MakeQuote(job)), true, true);
                return;
            }
            string copy = job.Stage == Stage.Offer ? (job.Reply == QuoteReply.Waiting ? Season.Money(job.Fee) + " · " : "") + ReplyText(job) :
                job.Stage == Stage.Missed ? "De aanvraag is vervallen." : job.Billable ? InvoiceStatus(job) : "Afgesproken totaal " + Season.Money(job.Fee) + " · " + Status(job);
            Copy(copy, 222, 43);
            // An approved offer offers a one-tap booking when automation is fully active and the
            // proposed slot is free. Otherwise it opens the planner, or the coaster without a
            // license.
            if (job.Stage == Stage.Offer && job.Approved)
            {
                int proposed = S.FirstSlotForOffer(job);
                bool auto = S.Licensed && S.ConsultantHired && S.AutoDocuments &&
                    proposed <= job.LastSlot && BookingBlock(job) == "";
                Act(auto ? "Bevestig voorstel " + Season.ClockText(proposed) : S.Licensed ? "Afspraak plannen" : "Open bierviltje", 267,
                    () => { if (auto) g.Book(job, proposed, false); else if (S.Licensed) OpenDocument(App.Planner, job); else { requestView = RequestView.Brief; Clear(); } }, true, true);
            }
            else if (job.Billable)
                Act("Factuur openen", 267, () => { if (inMessage) { requestView = RequestView.Invoice; Clear(); } else OpenDocument(App.Invoices, job); });
            else if (job.Stage == Stage.Booked || job.Stage == Stage.Packed)
                Act("Open planning", 267, () => OpenDocument(App.Planner, job), S.Licensed);
        }

        /// <summary>
        /// A sent and settled invoice shows its paid day, settled without an invoice shows nothing
        /// due, a sent unsettled one shows its due day or payment at return, and an unsent one
        /// shows draft or to-invoice with the on-account term.
        /// </summary>
        static string InvoiceStatus(Booking job) => job.InvoiceSentDay > 0 && job.Settled
            ? "Verstuurd op dag " + job.InvoiceSentDay + (job.PaidDay > 0 ? " · betaald op dag " + job.PaidDay : " · voldaan")
            : job.Settled ? "Huur voldaan · openstaand € 0"
            : (job.InvoiceSentDay > 0 ? "Verstuurd dag " + job.InvoiceSentDay + (job.PaymentDueDay > 0 ? " · betaaldatum dag " + job.PaymentDueDay : " · betaling bij retour")
                : (job.InvoiceDay > 0 ? "Concept" : "Te factureren") + (job.OnAccount ? " · betaaltermijn 2 speldagen" : ""));

        void InvoiceSheet(Booking job)
        {
            Caption(job.Title + "   /   " + job.QuoteNumber, 64);
            Amounts(job, true);
            Text((job.FuelCode > 0 ? "Na tankcode " + Season.Money(job.FuelCode) + "  ·  " : "") + "Totaal " + Season.Money(job.InvoiceAmount) +
                (job.DepositReceived > 0 ? "   ·   Borg apart " + Season.Money(job.DepositReceived) : ""), px + 3, py + 220, pw - 6, 24, 14, Gold, true);
            Text(InvoiceStatus(job), px + 3, py + 244, pw - 6, 27, 13, Mint);
            // The first tap makes a draft and the second sends it. The button stays disabled once
            // the invoice has been sent.
            Act(job.InvoiceSentDay > 0 ? "Factuur verstuurd" : job.InvoiceDay == 0 ? "Conceptfactuur maken" : "Factuur versturen", 272,
                () => Change(job.InvoiceDay == 0 ? S.MakeInvoice(job) : S.SendInvoice(job)), !S.Finished && job.InvoiceSentDay == 0, true);
        }

        string ScheduleSummary(Booking job, int minute)
        {
            // Pickups report the pickup time and the return day, which is today plus the job's
            // nights.
            if (job.IsPickup)
                return "Afhalen " + Season.ClockText(minute) + " · retour dag " + (S.Day + job.Nights) + " om " + Season.ClockText(job.ReturnMinute);
            // Looks for an active opening pickup whose return falls on this job's work day, using
            // Due when set and otherwise WorkDay + Nights.
            var overlap = S.Jobs.FirstOrDefault(j => j.OpeningPickup && (j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Away) &&
                (j.Due > 0 ? j.Due : j.WorkDay + j.Nights) == job.WorkDay);
            // A conflict exists when departure is at or before that return and arrival plus setup
            // is at or after it. With return 300, departure 240, drive 30 and setup 40, 310 ≥ 300
            // is a conflict.
            if (overlap != null && minute <= overlap.ReturnMinute && minute + job.DriveMinutes + job.SetupMinutes >= overlap.ReturnMinute)
                return "Noor komt om " + Season.ClockText(overlap.ReturnMinute) + ". Kies een later vertrek of bel haar via het viltje.";
            return "Dag " + job.WorkDay + " · aankomst " + Season.ClockText(minute + job.DriveMinutes) + " · speelklaar " + Season.ClockText(minute + job.DriveMinutes + job.SetupMinutes);
        }
        /// <summary>
        /// Planner page for one job: picks a time in 15-minute steps and then books the offer or
        /// moves its slot.
        /// </summary>
        void PlannerSheet(Booking job)
        {
            Caption(job.Client + "   /   " + Status(job), 64);
            Surface(px, py + 91, pw, 94, GarageGlass.Finish.Inset);
            Text(job.Title, px + 12, py + 94, pw - 24, 28, 19, Gold, true);
            Text(Kit(job), px + 12, py + 124, pw - 24, 23, 14, Cream);
            Text(job.IsPickup ? "Balie · " + job.Vehicle + " · " + job.DurationText : job.Place + " · soundcheck " + Season.ClockText(job.RequestedMinute), px + 12, py + 150, pw - 24, 24, 13, Mint);
            // Jobs past booking show only their fixed appointment.
            bool offer = job.Stage == Stage.Offer;
            if (!offer && job.Stage != Stage.Booked && job.Stage != Stage.Packed && job.Stage != Stage.Scheduled)
            { Copy("Afspraak dag " + job.PlannedDay + " om " + Season.ClockText(job.PlannedMinute) + ".", 203); return; }
            int earliest = offer ? S.FirstSlotForOffer(job) : S.FirstSlot(job);
            // A zero slotOffset means nothing was chosen yet. A plan for today or later starts
            // from its planned minute, and the result never goes below the earliest slot.
            if (slotOffset == 0 && job.PlannedDay >= S.Day) slotOffset = job.PlannedMinute;
            slotOffset = Math.Max(earliest, slotOffset);
            string block = offer ? BookingBlock(job) : "";
            int minute = slotOffset;
            // Stepping past the last slot turns the summary into a block message and disables the
            // confirm button.
            if (block == "" && minute > job.LastSlot) block = "Geen passend tijdslot meer voor deze aanvraag.";
            Text(block == "" ? ScheduleSummary(job, minute) : block, px + 4, py + 188, pw - 8, 37, 13, Mint, true);
            // These steps skip Clear, because the next Paint redraws with the new minute before
            // any target from this frame matters.
            Button("−15", px, py + 227, 52, 34, () => slotOffset -= 15, minute > earliest);
            Text((job.IsPickup ? "Afhalen " : "Vertrek ") + Season.ClockText(minute), px + 55, py + 227, pw - 110, 34, 17, Cream, true, TextAnchor.MiddleCenter);
            Button("+15", px + pw - 52, py + 227, 52, 34, () => slotOffset += 15, minute + 15 <= job.LastSlot);
            // Offers are booked through g.Book. Existing jobs are replanned only when S.CanPlan
            // accepts the minute.
            Act(offer ? "Boeking bevestigen" : "Tijdslot wijzigen", 270, () => { if (offer) g.Book(job, minute, false); else Change(S.Plan(job, minute)); },
                block == "" && (offer || S.CanPlan(job, minute)), true);
        }

        // Business loan.
        void Bank()
        {
            Caption("ZAKELIJK KREDIET", 64);
            float cashWidth = (pw - 6) / 2;
            Stat(px, py + 91, cashWidth, "SALDO", Season.Money(S.Cash));
            Stat(px + cashWidth + 6, py + 91, cashWidth, "OPENSTAANDE LENING", Season.Money(S.Loan));
            Copy("Kredietlimiet " + Season.Money(S.CreditLimit) + (S.CanDoCableWork ? " · Bijverdienen aan het gereedschapsbord: twee haspels voor € 75." :
                " · 50% van je ontvangen huuromzet (" + Season.Money(S.Income) + ")."), 156);
            Copy("Gereserveerd " + Season.Money(S.ReservedCash) + " · vrij " + Season.Money(S.FreeCash) + ". Dagrente 2% · vandaag " + Season.Money(S.Interest) + ".", 198, 46);
            // Borrowing steps by at most 100. Repayment is limited by the loan and by cash, never
            // negative: with cash 60 and a loan of 250 it is 60.
            int available = Math.Min(100, S.CreditAvailable), repayment = Math.Min(S.Loan, Math.Max(0, S.Cash));
            Caption("BESCHIKBAAR   " + Season.Money(S.CreditAvailable), 243);
            Pair("Leen " + Season.Money(available), "Leen maximum", 269, () => Change(S.Borrow(available)), () => Change(S.Borrow(S.CreditAvailable)),
                available > 0 && !S.Finished, S.CreditAvailable > available && !S.Finished);
            // "Pay off everything" is shown separately only when the loan exceeds one 100 step and
            // cash covers all of it.
            Pair("Los " + Season.Money(Math.Min(100, repayment)) + " af", "Los alles af", 318, () => Change(S.Repay(Math.Min(100, repayment))),
                () => Change(S.Repay(S.Loan)), repayment > 0 && !S.Finished, S.Loan > 100 && S.Cash >= S.Loan && !S.Finished);
        }

        // Clock and rental settings.
        void Settings()
        {
            Caption("SPELINSTELLINGEN", 64);
            Act(S.ClockPaused ? "Tijd hervatten" : "Tijd pauzeren", 87, g.TogglePause, !S.Finished);
            Act("Spelsnelheid · " + (S.FastClock ? "3×" : "1×"), 129, g.ToggleSpeed, !S.Finished);
            Act("Markering · " + (S.HideGuide ? "uit" : "aan"), 171, () => { S.HideGuide = !S.HideGuide; g.Save(); });
            Act("Terrein · " + (g.OverviewMode ? "overzicht" : "speler volgen"), 213, g.SwitchCamera);
            // The orientation row appears only when the game allows choosing one.
            if (g.CanChooseOrientation) Act("Schermstand · " + g.OrientationLabel, 255, g.CycleOrientation);
            Act(!S.HasShiftStaff ? "Offline dienst · personeel nodig" : "Offline dienst vandaag · " + (S.OfflineShift ? "aan" : "uit"), 317,
                () => Change(S.SetOfflineShift(!S.OfflineShift)), S.HasShiftStaff && !S.Finished);
        }

        /// <summary>
        /// Six manual pages drawn from three parallel arrays indexed by page, which Pager keeps
        /// within the title count.
        /// </summary>
        void Help()
        {
            string[] titles =
            {
                "Je eerste productie", "Klanten en retouren", "Verhuurprogramma", "Bank en werkdag", "Rijden en optreden", "Personeel en vervoer"
            };
            string[] first =
            {
                "Open de mail van Podium aan de Maas, maak een offerte en lees de reactie van de klant. Na akkoord kies je een vertrektijd op je bierviltje.",
                "Particulieren betalen huur en borg bij het afhalen. Zakelijke afhaalklanten betalen de borg aan de balie en de huur op factuur.",
                "Open Verhuur → Offertes. Stel je prijs vast en verstuur de offerte. Bij een tegenreactie kun je de prijs herzien. Na akkoord plan je de klus.",
                "Je krediet groeit mee met de ontvangen huur. In Bank zie je hoeveel je nog kunt lenen en wat je bij de eerstvolgende dagsluiting aan rente betaalt.",
                "Tik op Gas geven en kies een vrije rijstrook bij de afzettingen. Bij aankomst loop je naar de markeringen voor podium, PA en licht.",
                "Na je eerste afgeronde klus kun je in Bedrijf een stagehand, chauffeur of showtechnicus inschakelen. Boek per productie of neem iemand in dienst."
            };
            string[] second =
            {
                "Sleep om te lopen. Pak de cases bij de rekken en laad ze op de gele markering. Verzegel de lading en stap in. Op een toetsenbord loop je met WASD en werk je met E.",
                "Na de huur komt de klant terug. Test ieder artikel, stuur schade naar het gereedschapsbord en reken de borg af. Herstel kost één ploeguur per artikel.",
                "Kies een haalbaar tijdslot. Na het afhalen of de afgeronde productie maak en verstuur je een factuur. Zakelijke klanten betalen twee speldagen later.",
                "De dag loopt van 08:00 tot 18:00. In Instellingen kun je pauzeren of versnellen. Via Seizoensoverzicht kun je de werkdag eerder afsluiten.",
                "Speel de cues op de mengtafel, breek af en rijd terug. Na het lossen kun je vanuit de aanvraag factureren. Herstel schade bij het gereedschapsbord.",
                "Zet in Instellingen de offline dienst aan. Een freelancer werkt alleen op zijn productie. Vaste krachten werken ook in de garage. De dienst wacht zodra jij nodig bent en eindigt uiterlijk om 18:00."
            };
            Caption("HANDLEIDING", 68);
            Text(titles[page], px + 4f, py + 101f, pw - 8f, 36f, 21, Gold, true);
            Copy(first[page], 143, 76);
            Copy(second[page], 222, 76);
            Pager(titles.Length, 319);
        }

        /// <summary>
        /// Loaded on the first title-screen paint and reused afterwards.
        /// </summary>
        Texture2D titleWorkshop;

        /// The landing page shows the workshop picture, the update status, the play and update
        /// actions and the installed version.
        void TitleScreen()
        {
            if (!titleWorkshop) titleWorkshop = Resources.Load<Texture2D>("TitleWorkshop");
            // Undoes the offset and scale so the background covers the whole screen, including
            // areas outside the safe area.
            Fill(-ox / scale, -oy / scale, Screen.width / scale, Screen.height / scale, new Color32(0xec, 0xe8, 0xde, 0xff));
            // Side-by-side layout when the canvas is more than 1.14 times as wide as it is tall.
            // Otherwise the picture stacks above the 251-unit panel.
            bool wideLanding = w > h * 1.14f;
            float panelWidth = wideLanding ? Mathf.Clamp(w * 0.4f, 252f, 386f) : Mathf.Min(w - 28f, 416f);
            float availableHeight = h - 251f - 34f;
            // The picture box is 3:2 landscape.
            float imageWidth = wideLanding ? Mathf.Min(w - panelWidth - 24f, 1.5f * h) : Mathf.Min(w - 12f, availableHeight * 1.5f);
            // Stacked example at 400×711: the panel is 372, the available height 426, and the
            // picture 388×258.7. The stack is centered with the panel top at y ≈ 363.3 and the
            // picture at ≈ 96.7.
            float imageHeight = imageWidth / 1.5f;
            float panelStartX = wideLanding ? (w - imageWidth - panelWidth - 10f) / 2f : (w - panelWidth) / 2f;
            float topPanelY = wideLanding ? (h - 251f) / 2f : (h - imageHeight - 251f - 8f) / 2f + imageHeight + 8f;
            var picture = new Rect(wideLanding ? panelStartX + panelWidth + 10f : (w - imageWidth) / 2f,
                wideLanding ? (h - imageHeight) / 2f : topPanelY - imageHeight - 8f, imageWidth, imageHeight);
            if (titleWorkshop) GUI.DrawTexture(picture, titleWorkshop, ScaleMode.ScaleToFit);
            Round(panelStartX, topPanelY + 4, panelWidth, 251, new Color32(0x1f, 0x2c, 0x28, 53), 22);
            Round(panelStartX, topPanelY, panelWidth, 251, Ink, 22);
            Surface(panelStartX, topPanelY, panelWidth, 251, GarageGlass.Finish.Panel);
            float x = panelStartX + 22, innerWidth = panelWidth - 44;
            Round(x, topPanelY + 22, 36, 4, Gold, 2);
            Text("Event Rental", x, topPanelY + 31, innerWidth, 45, 32, Cream, true);
            Text("Tycoon", x, topPanelY + 72, innerWidth, 49, 43, Gold, true);
            Text(g.Updates.StatusText, x, topPanelY + 129, innerWidth, 36, 13, Cream);
            float progress = g.Updates.Progress;
            // A negative progress hides the bar. Otherwise the gold fill is the progress fraction
            // of the inner width, at least 3 units.
            if (progress >= 0)
            {
                Round(x, topPanelY + 170, innerWidth, 3, Mint * 0.52f, 2);
                Round(x, topPanelY + 170, Mathf.Max(3, progress * innerWidth), 3, Gold, 2);
            }
            var updateAction = g.Updates.ExtraAction;
            // With an extra update action the play button takes 53% of the width after the 7-unit
            // gap, and the update button takes the rest.
            float primaryWidth = updateAction == null ? innerWidth : (innerWidth - 7) * 0.53f;
            Button(g.Updates.PlayLabel, x, topPanelY + 182, primaryWidth, 39, g.EnterGame, g.Updates.CanEnter, updateAction == null);
            if (updateAction != null) Button(updateAction, x + primaryWidth + 7, topPanelY + 182, innerWidth - primaryWidth - 7, 39, g.Updates.TakeAction, true, true);
            Text("Versie " + Application.version, x, topPanelY + 224, innerWidth, 20, 11, Mint);
        }

        // The beer-mat pad books an approved offer without the rental software.
        void Coaster(Booking job)
        {
            // slotOffset never goes below the earliest free slot, even when it was left at 0.
            int earliest = S.FirstSlotForOffer(job);
            slotOffset = Math.Max(slotOffset, earliest);
            int latest = job.LastSlot;
            float padY = py + 126;
            Round(px + 2, padY + 3, pw - 4, 131, new Color32(0x4b, 0x35, 0x25, 255), 18);
            Round(px, padY, pw, 131, new Color32(0xe8, 0xd3, 0xa8, 255), 18);
            Color dark = new Color32(0x2b, 0x43, 0x4a, 255);
            Text("BIERVILTJE  /  DAG " + job.WorkDay, px + 14, padY + 7, pw - 28, 22, 12, dark, true);
            Text(job.Client + "  ·  " + Season.Money(job.Fee), px + 14, padY + 30, pw - 28, 35, 15, dark, true);
            Fill(px + 14, padY + 65, pw - 28, 1, new(.36f, .29f, .18f, .35f));
            // Buttons stop at the earliest and last slots. A later slot past the last gives a
            // block message and disables booking.
            Button("−15", px + 10, padY + 79, 55, 37, () => slotOffset -= 15, slotOffset > earliest);
            Text((job.IsPickup ? "Afhalen " : "Vertrek ") + Season.ClockText(slotOffset), px + 70, padY + 72, pw - 140, 49, 15, dark, true, TextAnchor.MiddleCenter);
            Button("+15", px + pw - 65, padY + 79, 55, 37, () => slotOffset += 15, slotOffset + 15 <= latest);
            string block = BookingBlock(job);
            if (block == "" && slotOffset > latest) block = "Er past vandaag geen tijdslot meer.";
            // The trip cost shown is 18 + 2 per km + 6 per vehicle index: 12 km with vehicle 1
            // gives 48. Pickups show no trip cost.
            Copy(block == "" ? ScheduleSummary(job, slotOffset) + (job.IsPickup ? "" : " · rit " + Season.Money(18 + job.Distance * 2 + S.SelectedVehicle * 6)) : block, 265, 45);
            // Passes true to g.Book, where the planner passes false.
            Act("Boek op bierviltje", 318, () => g.Book(job, slotOffset, true), block == "", true);
        }

        void Business()
        {
            float half = pw / 2;
            // Switching tabs resets page, since vehicles and roles are paged separately.
            Tab("Wagenpark", px, py + 68, half, () => { teamPage = false; page = 0; Clear(); }, !teamPage);
            Tab("Personeel", px + half, py + 68, half, () => { teamPage = true; page = 0; Clear(); }, teamPage);
            int entries = teamPage ? Season.RoleNames.Length : Season.Vehicles.Length;
            // Each entry gets its own page, clamped to the number of roles or vehicles.
            page = Mathf.Clamp(page, 0, entries - 1);
            int i = page;
            var production = S.ActiveProduction;
            Surface(px, py + 112, pw, 86, GarageGlass.Finish.Inset);
            Text(teamPage ? Season.RoleNames[i] : Season.Vehicles[i], px + 12, py + 117, pw - 24, 31, 19, Gold, true);
            string[] description = { "Laadt de cases, bouwt op, breekt af en lost.", "Rijdt de heenrit en de terugrit.", "Bedient de mengtafel en voert de showcues uit." };
            Text(teamPage ? description[i] : "Laadruimte " + Season.VehicleCapacity[i] + " cases   ·   " + Season.Money(S.Cash) + " op de bank", px + 12, py + 150, pw - 24, 41, 13, Cream);
            bool editable = !S.Finished;
            if (teamPage)
            {
                // Employees, Freelancers and FleetMask are bitmasks indexed by role or vehicle.
                // Shift binds tighter than &, so bit i is tested.
                bool owned = (S.Employees & 1 << i) != 0;
                bool assigned = production != null && (production.Freelancers & 1 << i) != 0;
                int salary = Season.Salary[i], fee = Season.FreelanceFee[i];
                Text(!S.StaffUnlocked ? "Rond je eerste klus af om personeel te boeken." : owned ? "In dienst · " + Season.Money(salary) + " per dag" :
                    production == null ? "Neem een productie aan om een freelancer te boeken." : production.Title + (assigned ? " · freelancer geboekt" : ""),
                    px + 3, py + 199, pw - 6, 30, 13, Mint, true);
                // A freelancer needs unlocked staff, a current production, no hire for this role
                // already and the fee in spendable cash.
                Act("Per productie · " + Season.Money(fee), 230, () => Change(S.AssignWorker(i, false)), editable && S.StaffUnlocked && !owned && !assigned && production != null && S.CanSpend(fee));
                // Permanent hires pass three days of salary plus the daily salary to CanSpend,
                // matching the upfront cost and daily rate shown on the button.
                Act("In dienst · " + Season.Money(salary * 3) + " + " + Season.Money(salary) + "/dag", 271, () => Change(S.AssignWorker(i, true)),
                    editable && S.StaffUnlocked && !owned && S.CanSpend(salary * 3, salary));
            }
            else
            {
                bool bought = (S.FleetMask & 1 << i) != 0, selected = S.SelectedVehicle == i;
                Copy(production != null ? "Je wagen is gereserveerd voor " + production.Title + "." :
                    selected ? "Dit voertuig staat op het laadvlak." : bought ? "Dit voertuig is van jou." :
                    "Vrij " + Season.Money(S.FreeCash) + " · apart " + Season.Money(S.ReservedCash) + (S.NextDeparture == null ? " voor vaste lasten." : " voor " + S.NextDeparture.Title + "."), 203, 46);
                // A vehicle cannot be changed while a production holds it. Owned vehicles are
                // simply selected, and others must be affordable.
                Act(selected ? "In gebruik" : bought ? "Zet op het laadvlak" : "Koop · " + Season.Money(Season.VehiclePrice[i]), 258,
                    () => Change(S.ChooseVehicle(i)), editable && !selected && production == null && (bought || S.CanSpend(Season.VehiclePrice[i])), true);
            }
            Pager(entries, 319);
        }

        // The road shows the player's lane, the route progress and the roadworks barrier.
        void Driving(Booking job)
        {
            Fill(0, 0, w, h, new Color32(0x27, 0x49, 0x45, 255));
            float paveW = Mathf.Min(w - 40, 350), pave = (w - paveW) / 2, lane = (paveW - 20) / 3;
            Fill(pave - 7, 0, paveW + 14, h, new Color32(0xb7, 0xb1, 0x8f, 255));
            Fill(pave, 0, paveW, h, new Color32(0x35, 0x41, 0x46, 255));
            // Dashes scroll 61 units per km and repeat every 68 units, so they move down the
            // screen as RouteKm grows.
            float roll = job.RouteKm * 61;
            for (int divider = 1; divider < 3; divider++)
                for (float y = Mathf.Repeat(roll, 68) - 68; y < h; y += 68)
                    Round(pave + 10 + lane * divider - 2, y, 4, 31, Cream, 2);
            float wagonY = h - 137f;
            // The barrier is drawn while RoadGate is below 2, 43 units per km ahead of the wagon's
            // top edge, offset by 42. At 0.5 km ahead it sits 63.5 units above the wagon.
            if (job.RoadGate < 2)
            {
                float marker = job.BarrierKm - job.RouteKm;
                float y = wagonY - 42f - marker * 43;
                float left = pave + 10 + lane * job.BarrierLane + 6;
                Round(left, y, lane - 12, 13, Gold, 3);
                for (int i = 0; i < 4; i++) Fill(left + 5 + i * (lane - 24) / 4, y + 2, 7, 9, Ink);
            }
            float lx = pave + 10 + lane * (job.RoadLane + 0.5f);
            // Transports above 2 draw a larger vehicle. Transports from 2 up get a light cargo
            // box, and transport 1 draws a trailer.
            float truckWidth = job.Transport > 2 ? 41f : 31f;
            float truckHeight = job.Transport > 2 ? 67f : 44f;
            Round(lx - truckWidth / 2 - 3, wagonY + 7, truckWidth + 6, truckHeight - 12, Ink, 5);
            Round(lx - truckWidth / 2, wagonY, truckWidth, truckHeight, job.Transport < 2 ? Mint : Gold, 7);
            Round(lx - truckWidth / 2 + 4, wagonY + 6, truckWidth - 8, 12, Ink, 3);
            if (job.Transport >= 2) Round(lx - truckWidth / 2 + 3, wagonY + 24, truckWidth - 6, truckHeight - 29, Cream, 2);
            if (job.Transport == 1)
            {
                Fill(lx - 2, wagonY + 41, 4, 9, Gold);
                Round(lx - 13, wagonY + 50, 26, 26, new Color32(0xa4, 0xb4, 0xae, 255), 4);
            }
            // Dispatch brief and a constant driver instruction.
            float briefW = Mathf.Min(w - 90, 390);
            Surface(9, 8, briefW, 66, GarageGlass.Finish.Panel);
            string route = (job.Production == ProductionStep.Outbound ? "NAAR " : "TERUG NAAR ") +
                (job.Production == ProductionStep.Outbound ? job.Place.ToUpperInvariant() : "DE GARAGE");
            Text(route, 22, 13, briefW - 24, 22, 13, Mint, true);
            Text(Season.Vehicles[job.Transport] + "  ·  " + Mathf.CeilToInt(job.Distance - job.RouteKm) + " km", 22, 34, briefW - 24, 30, 18, Cream, true);
            PhoneKey(w - 64, 5);
            bool staffed = S.Staffed(job);
            // Counts as stuck when the barrier is still active, shares the wagon's lane and is
            // within 0.02 km.
            bool waitingForHelp = job.RoadGate < 2 && job.BarrierLane == job.RoadLane && job.RouteKm >= job.BarrierKm - .02f;
            float controlWidth = Mathf.Min(w - 20, 370), controlX = (w - controlWidth) / 2;
            Surface(controlX, h - 79, controlWidth, 70, GarageGlass.Finish.Panel);
            Text(S.ClockPaused ? "Gepauzeerd · hervat via Instellingen" : staffed ? "Je chauffeur rijdt" : waitingForHelp ? "Wegwerkzaamheden · wissel van strook" : "Wissel van strook bij een gele afzetting",
                controlX + 5, h - 77f, controlWidth - 10, 22, 12, Gold, true, TextAnchor.MiddleCenter);
            // Lane changes are manual only: disabled with a driver or a paused clock, and bounded
            // to lanes 0 to 2.
            Button("Links", controlX + 6, h - 55f, 73, 39, () => g.SetLane(-1), !staffed && !S.ClockPaused && job.RoadLane > 0);
            Button(staffed ? "Chauffeur rijdt" : g.Cruise ? "Remmen" : "Gas geven", controlX + 84, h - 55f,
                controlWidth - 168, 39, g.ToggleCruise, !S.ClockPaused && !staffed, true);
            Button("Rechts", controlX + controlWidth - 79, h - 55f, 73, 39, () => g.SetLane(1), !staffed && !S.ClockPaused && job.RoadLane < 2);
        }

        // Three faders, one per show cue.
        void Mixer(float x, float y, float width, float bottom)
        {
            Booking production = S.ActiveProduction;
            if (production == null || production.Production != ProductionStep.Show) return;
            // Operations counts cues already played, so it is also the index of the current cue
            // from 0 to 2.
            int cue = production.Operations;
            Text(production.Title + "   /   SET " + (production.Performances + 1) + " VAN " + production.Nights,
                x + 4, y + 65, width - 8, 26, 14, Mint, true);
            Surface(x, y + 103, width, 110, GarageGlass.Finish.Inset);
            Text("CUE " + (cue + 1) + "  /  3", x + 15, y + 114, width - 30, 26, 13, Gold, true);
            string[][] leadCues = { Season.Cues, new[] { "Open de draadloze microfoon", "Licht de verteller uit", "Sluit af met het applauslicht" },
                new[] { "Open de microfoon voor het welkom", "Start de filmprojectie", "Zet het zaallicht aan voor de aftiteling" } };
            string[] concertEncore = { "Open de spreekmicrofoon", "Licht de spreker uit", "Sluit de microfoon na het dankwoord" };
            // An encore uses its own three cues. Otherwise Specialty picks the cue set, with 0
            // using Season.Cues.
            string instruction = production.ConcertEncore ? concertEncore[cue] : leadCues[production.Specialty][cue];
            Text(instruction, x + 15, y + 146, width - 30, 52, 23, Cream, true);
            // A local names array shadows the static shortcut names here and labels the three
            // channels for the same show variant.
            string[] names = production.ConcertEncore ? new[] { "Microfoon", "Spreeklicht", "Afsluiten" } :
                production.Specialty == 2 ? new[] { "Welkom", "Projector", "Zaallicht" } :
                production.Specialty == 1 ? new[] { "Zender", "Volgspot", "Applaus" } : new[] { "Microfoon", "Showlicht", "Master fade" };
            float fader = (width - 12) / 3;
            for (int channel = 0; channel < 3; channel++)
            {
                int controlled = channel;
                for (int step = 0; step < 7; step++)
                {
                    // Each meter bounces at a rate that grows by channel, independent of the cue.
                    // Steps light once step + wave reaches 6, the first two in gold.
                    float wave = Mathf.PingPong(Time.unscaledTime * (4 + channel) + channel, 7);
                    Round(x + channel * (fader + 6) + fader * .32f, y + 234 + step * 9, fader * .36f, 6, step + wave >= 6 ? step < 2 ? Gold : Mint : Ink, 2);
                }
                // Every channel stays tappable unless the clock is paused. Only the current cue's
                // channel is highlighted, and the channel index is passed to g.ShowCue.
                Button(names[channel], x + channel * (fader + 6), bottom, fader, 42, () => g.ShowCue(controlled), !S.ClockPaused, channel == cue);
            }
        }
    }
}
