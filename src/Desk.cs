/*
 * Draws the whole rental-desk screen again on every call to Draw, as an immediate-mode interface
 * on a Surface: header, one of three tab panels, the bookings column, the footer and, when open, a
 * modal dialog. Each frame's mouse position and click are kept in fields, and drawing helpers
 * hit-test against them while painting. Only one clicked action is kept per frame, and it runs
 * after all drawing, so the Season changes between frames and never halfway through one. Changes
 * go through Act, which shows the first journal entry as a five-second notice and passes the
 * Season to Save.
 */
using System;
using System.Linq;
using UnityEngine;

namespace EventRental {
public sealed class Desk {
    private const string Ink = "182D2C", Deep = "102422", Teal = "285C55", Mint = "BDE4CE", Gold = "FFC24A";
    private const string Paper = "F5F3EB", White = "FFFEF9", Line = "D7DBCF", Muted = "52665F", Red = "A34533", Soft = "E6EADF";
    /// <summary>
    /// Indexed by the integer value of a booking's Stage, so its order must follow that enum.
    /// </summary>
    private static readonly string[] Status = {"AANVRAAG", "GEBOEKT", "INGEPAKT", "OP LOCATIE", "RETOUR", "GEMIST"};
    public Season Game;
    public Action<Season> Save;
    public Action ClickSound;
    public bool Hover { get; private set; }
    public string SaveError = "";
    /// <summary>
    /// The tab index selects the panel: 0 depot, 1 gear, any other value the campaign. page and
    /// logPage are zero-based pages of three rows each. selected holds a booking Id, not a list
    /// index.
    /// </summary>
    private int tab, page, selected, logPage;
    private string modal = "", notice = "";
    private double noticeUntil, time;
    private float mx, my;
    private bool press, controls;
    private Action pending;
    private Surface s;

    /// <summary>
    /// A season loaded after it has already finished opens straight onto the result dialog.
    /// </summary>
    public Desk(Season game) { Game = game; if (game.Finished) modal = "result"; }
    /// <summary>
    /// Each press peels back one layer: first any open dialog, then a return to the depot tab.
    /// </summary>
    public void Escape() { if (modal != "") modal = ""; else if (tab != 0) tab = 0; }
    public void Draw(Surface surface, float mouseX, float mouseY, bool click, double seconds) {
        s = surface; mx = mouseX; my = mouseY; press = click; time = seconds;
        // When a dialog is open, hit-testing is off while the screen behind it is drawn, so clicks
        // can only reach the dialog.
        pending = null; Hover = false; controls = modal == "";
        Box(0, 0, 1280, 800, Paper); Header();
        if (tab == 0) Depot(); else if (tab == 1) Gear(); else Campaign();
        Bookings(); Footer();
        if (modal != "") { controls = true; Dialog(); }
        // The action is taken out of pending before it runs, so anything it draws or calls starts
        // from an empty slot. The click sound plays only when an action actually ran.
        if (pending != null) { var call = pending; pending = null; call(); if (ClickSound != null) ClickSound(); }
    }
    private void Box(int x, int y, int w, int h, string c) { s.Fill(x, y, w, h, c); }
    private void T(string v, int x, int y, int w, int h, int size = 16, string c = Ink, Face f = Face.Normal, Align a = Align.Left, bool wrap = false) { s.Text(v, x, y, w, h, size, c, f, a, wrap); }
    private void Tag(string v, int x, int y, int w, string c = Muted) { T(v, x, y, w, 20, 12, c, Face.Mono); }
    /// <summary>
    /// Right and bottom edges are excluded, so two touching boxes never both claim the same pixel.
    /// </summary>
    private bool Over(int x, int y, int w, int h) { return controls && mx >= x && mx < x + w && my >= y && my < y + h; }
    /// <summary>
    /// Hover is set by hovering alone, with no click needed. When several controls are hit in one
    /// frame, the first one drawn keeps the pending action.
    /// </summary>
    private bool Hit(int x, int y, int w, int h, Action act) { if (!Over(x, y, w, h)) return false; Hover = true; if (press && pending == null) pending = act; return true; }
    private void Button(string label, int x, int y, int w, int h, Action act, bool enabled = true, bool primary = false) {
        var hovered = enabled && Hit(x, y, w, h, act);
        // Disabled buttons skip Hit completely, so they neither react nor set Hover.
        Box(x, y, w, h, !enabled ? Soft : primary ? (hovered ? "FFD478" : Gold) : hovered ? Teal : Ink);
        T(label, x + 4, y, w - 8, h, 15, enabled ? (primary ? Deep : White) : Muted, Face.Bold, Align.Center);
    }
    private void Header() {
        Box(0, 0, 1280, 76, Deep); Box(26, 17, 43, 42, Gold); Case(34, 27, Deep, Gold);
        T("Event Rental Tycoon", 81, 10, 410, 36, 26, White, Face.Bold);
        Tag("KADEVERHUUR   /   ROTTERDAM", 83, 43, 365, "ABC4B8");
        Meter(575, "SEIZOENSDAG", Game.Day.ToString("00") + " / 14", White);
        Meter(797, "BEDRIJFSSALDO", Season.Money(Game.Cash), Gold);
        Meter(1040, "REPUTATIE", Game.Reputation + " / 100", Mint);
    }
    private void Meter(int x, string label, string val, string color) { Box(x - 17, 17, 1, 42, "425651"); Tag(label, x, 12, 182, "ABC4B8"); T(val, x, 33, 196, 31, 24, color, Face.Bold); }
    private void Case(int x, int y, string c, string inset) { Box(x + 8, y, 12, 3, c); Box(x + 7, y + 2, 3, 4, c); Box(x + 18, y + 2, 3, 4, c); Box(x, y + 5, 27, 18, c); Box(x + 2, y + 12, 23, 2, inset); Box(x + 5, y + 10, 3, 6, inset); Box(x + 19, y + 10, 3, 6, inset); }
    private void Heading(string key, string title) { Tag(key, 28, 89, 730); T(title, 26, 110, 746, 49, 36, Ink, Face.Bold); }
    private void Depot() {
        Heading("BEDRIJFSTERREIN   /   MAASHAVEN", "De verhuurloods");
        Box(26, 171, 752, 424, "ECE7DF"); s.Art("Depot", 26, 171, 752, 424);
        // The second pin shows vans minus today's trips, for example 3 vans with 1 trip gives "2
        // BUS VRIJ".
        Pin(42, 184, "VOORRAAD", () => tab = 1); Pin(42, 549, (Game.Vans - Game.Trips) + " BUS VRIJ", () => tab = 1); InventoryStrip();
    }
    private void Pin(int x, int y, string label, Action act) {
        int w = 36 + label.Length * 8; var hovered = Hit(x, y, w, 30, act);
        // The dot changes colour each time the time, scaled by 1.1, crosses a whole number, which
        // is about every 0.91 seconds.
        Box(x, y, w, 30, hovered ? Teal : Ink); int pulse = (int)(time * 1.1) % 2; Box(x + 10, y + 12, 6, 6, pulse == 0 ? Gold : Mint); T(label, x + 23, y, w - 24, 30, 12, White, Face.Mono);
    }
    private void InventoryStrip() {
        Tag("BESCHIKBAAR IN DE LOODS", 28, 605, 700);
        for (int i = 0; i < 3; i++) { int x = 26 + i * 254; bool hov = Hit(x, 633, 244, 70, () => tab = 1);
            Box(x, 633, 244, 70, hov ? "DCE7D9" : Soft); ItemIcon(i, x + 13, 652);
            T(Season.Items[i], x + 61, 641, 146, 28, 16, Ink, Face.Bold); T(Game.Free(i) + " van " + Game.Stock[i] + " vrij", x + 61, 667, 167, 24, 14, Muted);
        }
    }
    private void ItemIcon(int i, int x, int y) {
        if (i == 0) { Box(x + 6, y, 22, 33, Ink); Box(x + 12, y + 4, 10, 5, Mint); Box(x + 10, y + 14, 14, 13, Teal); Box(x + 14, y + 18, 6, 5, Mint); }
        else if (i == 1) { Box(x + 5, y + 3, 24, 16, Ink); Box(x + 9, y + 6, 16, 8, Gold); Box(x + 2, y + 12, 3, 12, Teal); Box(x + 29, y + 12, 3, 12, Teal); Box(x + 2, y + 23, 30, 3, Teal); Box(x + 15, y + 24, 4, 7, Ink); Box(x + 8, y + 31, 18, 3, Ink); }
        else { Box(x, y + 8, 35, 5, Ink); Box(x + 2, y + 13, 31, 3, Teal); Box(x + 3, y + 16, 3, 15, Ink); Box(x + 29, y + 16, 3, 15, Ink); Box(x + 6, y + 22, 23, 2, Teal); }
    }
    private void Gear() {
        Heading("MAGAZIJN   /   TECHNISCHE DIENST", "Materieel & ploeg");
        Tag("ARTIKEL", 40, 166, 170); Tag("VRIJ / TOTAAL", 230, 166, 152); Tag("INKOOP", 377, 166, 138); Tag("ONDERHOUD", 558, 166, 170);
        for (int i = 0; i < 3; i++) {
            // kind copies i so each button's lambda keeps its own row. A lambda that captured i
            // would see 3 when it ran after the loop.
            int kind = i, y = 194 + i * 79; Box(26, y, 752, 72, White); ItemIcon(i, 40, y + 19);
            T(Season.Items[i], 89, y, 138, 72, 17, Ink, Face.Bold);
            T(Game.Free(i) + " / " + Game.Stock[i], 230, y + 5, 130, 36, 22, Ink, Face.Bold);
            T(Game.Broken[i] + " defect", 230, y + 38, 142, 24, 14, Muted);
            Button("+1   " + Season.Money(Season.Prices[i]), 376, y + 17, 151, 38, () => Act(Game.Buy(kind)), !Game.Finished && Game.Cash >= Season.Prices[i], false);
            // A repair needs cash, at least one broken item of that kind and a free crew hour,
            // because Crew counts the hours already used against CrewLimit.
            Button("Herstel   " + Season.Money(Season.RepairPrices[i]), 554, y + 17, 202, 38, () => Act(Game.Repair(kind)), !Game.Finished && Game.Cash >= Season.RepairPrices[i] && Game.Broken[i] > 0 && Game.Crew < Game.CrewLimit, false);
        }
        Tag("CAPACITEIT PER WERKDAG", 28, 443, 710);
        UpgradeTile(26, true); UpgradeTile(409, false);
        T("Inpakken en repareren kosten elk één ploeguur. Elke bus rijdt één levering per dag.", 28, 617, 733, 68, 16, Muted, Face.Normal, Align.Left, true);
    }
    private void UpgradeTile(int x, bool van) {
        // Vans stop at 3 and cost 590 each. Crew stops at 5 and costs 420 each. The button shows
        // "fully upgraded" once the cap is reached.
        int current = van ? Game.Vans : Game.CrewLimit, cap = van ? 3 : 5, price = van ? 590 : 420;
        Box(x, 472, 369, 137, Soft); T(van ? "Transport" : "Werkploeg", x + 14, 480, 332, 31, 21, Ink, Face.Bold);
        T(van ? (Game.Vans - Game.Trips) + " / " + current + " ritten vrij" : (Game.CrewLimit - Game.Crew) + " / " + current + " ploeguren vrij", x + 15, 516, 331, 25, 15, Muted);
        Button(current == cap ? "Volledig uitgebreid" : (van ? "Extra bus" : "Extra medewerker") + "   " + Season.Money(price), x + 14, 560, 340, 36, () => Act(Game.Upgrade(van)), !Game.Finished && current < cap && Game.Cash >= price, false);
        T(van ? "Extra vaste lasten  € 25 / dag" : "Extra vaste lasten  € 15 / dag", x + 15, 538, 335, 20, 12, Muted);
    }
    private void Campaign() {
        Heading("SEIZOENSDOEL   /   DAG 10–13", "Festival Kade");
        Box(26, 171, 752, 268, "ECE7DF"); s.Art("Festival", 26, 171, 752, 268);
        Box(26, 439, 752, 107, Ink);
        T(Game.FestivalDone ? "Slotshow geleverd" : "Verdien de slotshow", 42, 447, 715, 37, 24, White, Face.Bold);
        T("Haal 65 reputatie, lever 4 speakers, 4 spots en 2 podiumdelen. Sluit dag 14 met een positief of nul saldo af.", 43, 482, 714, 55, 16, Mint, Face.Normal, Align.Left, true);
        T("Bedrijfsjournaal", 26, 553, 370, 36, 21, Ink, Face.Bold);
        // (count + 2) / 3 is division rounded up, so 7 entries give 3 pages. With none, it still
        // gives one page.
        int pages = Math.Max(1, (Game.Journal.Count + 2) / 3); Pager(615, 557, logPage, pages, change => logPage += change);
        for (int i = 0; i < 3 && logPage * 3 + i < Game.Journal.Count; i++) { int y = 594 + i * 36; Box(26, y, 752, 1, Line); T(Game.Journal[logPage * 3 + i], 30, y + 1, 740, 33, 15, Ink, Face.Normal, Align.Left, false); }
    }
    private void Bookings() {
        Box(799, 91, 1, 612, Line);
        // Pickup entries are left out of the list. page is clamped first, so if the list shrinks
        // from 7 to 4 entries, page 2 falls back to 1.
        var board = Game.Board().Where(j => !j.IsPickup).ToList(); int pages = Math.Max(1, (board.Count + 2) / 3); page = Math.Min(page, pages - 1);
        var current = board.FirstOrDefault(j => j.Id == selected);
        // This is safe because page is at most pages − 1, so page × 3 is always below board.Count
        // whenever the list is not empty.
        if (current == null && board.Count > 0) current = board[page * 3];
        if (current != null && selected != current.Id) selected = current.Id;
        // page follows the selected job, so a selection made elsewhere brings its page into view.
        if (current != null) page = board.IndexOf(current) / 3;
        Tag("PLANNING   /   VERHUURBALIE", 822, 89, 425);
        T("Boekingen", 820, 111, 252, 42, 29, Ink, Face.Bold);
        Pager(1091, 118, page, pages, change => { page += change; selected = board[page * 3].Id; });
        for (int i = 0; i < 3 && page * 3 + i < board.Count; i++) {
            var job = board[page * 3 + i]; int y = 164 + i * 57; bool sel = job == current;
            bool hov = Hit(822, y, 432, 51, () => selected = job.Id);
            Box(822, y, 432, 51, sel ? Ink : hov ? Soft : White); if (sel) Box(822, y, 5, 51, Gold);
            T(job.Title, 836, y + 2, 275, 26, 17, sel ? White : Ink, Face.Bold);
            T(job.Place + "   /   " + job.Distance + " km", 837, y + 28, 259, 20, 12, sel ? Mint : Muted, Face.Mono);
            T(Status[(int)job.Stage], 1090, y, 151, 51, 12, sel ? Gold : Teal, Face.Mono, Align.Right);
        }
        if (current == null) { T("De planning is rond", 825, 188, 414, 45, 23, Ink, Face.Bold); T("Alle ritten zijn afgehandeld. Bekijk je bedrijfsjournaal en sluit de dag af.", 825, 244, 410, 100, 17, Muted, Face.Normal, Align.Left, true); return; }
        Box(822, 345, 432, 358, White); Box(822, 345, 432, 4, Gold);
        Tag("WERKBON " + current.Id.ToString("000") + "   /   " + current.Client.ToUpperInvariant(), 838, 355, 401);
        T(current.Title, 837, 379, 399, 38, 26, Ink, Face.Bold); T(current.Brief, 838, 421, 398, 66, 15, Muted, Face.Normal, Align.Left, true);
        // col grows only for kinds the job asks for, so the chips stay packed to the left with no
        // gaps.
        int col = 0; for (int k = 0; k < 3; k++) if (current.Kit[k] != 0) {
            // Stock is marked short in red only while the job is still waiting to be accepted,
            // when fewer items are free than the kit needs.
            int x = 838 + col++ * 132; bool tight = current.Stage == Stage.Booked && Game.Free(k) < current.Kit[k]; Box(x, 495, 125, 33, tight ? "F5DED1" : Soft);
            T(current.Kit[k] + " × " + Season.Short[k], x, 495, 125, 33, 15, tight ? Red : Ink, Face.Mono, Align.Center);
        }
        Tag("HUURSOM", 838, 541, 130); Tag("RITKOSTEN", 990, 541, 126); Tag("RETOUR", 1129, 541, 108);
        // A job that has a due day shows that day. Any other job shows today plus its nights,
        // which is when it would return if it went out now.
        T(Season.Money(current.Fee), 838, 560, 143, 33, 22, Teal, Face.Bold); T(Season.Money(current.Travel), 990, 560, 123, 33, 20, Ink, Face.Bold); T("Dag " + (current.Due > 0 ? current.Due : Game.Day + current.Nights), 1129, 560, 114, 33, 20, Ink, Face.Bold);
        string blocked = Game.Block(current); string[] wait = {"Reserveer deze set voor levering vandaag.", "Gebruik één ploeguur om de cases in te pakken.", "Ritkosten worden bij vertrek afgeschreven."}, labels = {"Boeking aannemen", "Flightcases inpakken", "Bus laten vertrekken", "Materiaal op locatie", "Afgehandeld", "Levering gemist"};
        // When Block gives a reason, it takes the place of the hint. It is shown in red only for
        // the first three stages.
        T(blocked != "" ? blocked : wait[(int)current.Stage], 838, 603, 399, 40, 14, blocked != "" && (int)current.Stage <= 2 ? Red : Muted, Face.Normal, Align.Left, true);
        // Accepting a booking opens the packing dialog instead of calling Work at once. Every
        // later stage moves forward through Game.Work. The button is enabled only when Block
        // returns an empty string.
        Button(labels[(int)current.Stage], 838, 646, 400, 43, () => { if (current.Stage == Stage.Booked) { modal = "pack"; } else Act(Game.Work(current)); }, blocked == "", true);
    }
    private void Pager(int x, int y, int index, int count, Action<int> change) {
        // A single page draws no pager at all.
        if (count <= 1) return; Button("‹", x, y, 34, 28, () => change(-1), index > 0, false);
        T((index + 1) + " / " + count, x + 35, y, 84, 28, 13, Muted, Face.Mono, Align.Center);
        Button("›", x + 120, y, 34, 28, () => change(1), index < count - 1, false);
    }
    private void Footer() {
        Box(0, 723, 1280, 77, Deep); string[] tabs = {"Loods", "Materieel", "Seizoen"};
        // j copies i for the lambda, as in Gear.
        for (int i = 0; i < 3; i++) { int j = i; int x = 26 + i * 112; bool hov = Hit(x, 737, 105, 48, () => tab = j); if (i == tab || hov) Box(x, 737, 105, 48, Teal); if (i == tab) Box(x, 782, 105, 3, Gold); T(tabs[i], x, 737, 105, 46, 15, White, Face.Bold, Align.Center); }
        // Priority: a save error is always shown first, then a notice that has not run out, and
        // otherwise the daily overhead.
        string line = SaveError != "" ? SaveError : time < noticeUntil ? notice : "Vaste lasten  " + Season.Money(Game.Overhead) + " / dag";
        T(line, 388, 736, 620, 46, 15, Mint, Face.Normal, Align.Left, true);
        Button(Game.Finished ? "Seizoensuitslag" : "Dag afsluiten  ›", 1030, 738, 224, 46, () => modal = Game.Finished ? "result" : "night", true, true);
    }
    private void Dialog() {
        // The packing dialog draws its own panel and returns early. Every other modal value shares
        // the panel below.
        Box(0, 0, 1280, 800, "152A27CA"); if (modal == "pack") { Packing(); return; }
        // Any modal value other than "night" or "reset" is treated as the season result.
        Box(358, 190, 564, 416, White); Box(358, 190, 564, 7, Gold); bool night = modal == "night", reset = modal == "reset";
        Tag(night ? "DAGSTAAT   /   VERHUURBALIE" : reset ? "NIEUW SEIZOEN" : "SEIZOENSUITSLAG   /   KADEVERHUUR", 385, 220, 515);
        T(night ? "Dag " + Game.Day + " afsluiten?" : reset ? "Opnieuw beginnen?" : Game.Won ? "De kade is van jou!" : "Het doek is gevallen", 383, 247, 516, 62, 32, Ink, Face.Bold);
        string body;
        if (night) {
            // Open means accepted or packed but not yet gone out. The text warns that closing the
            // day costs 6 reputation for each such missed delivery.
            int open = Game.Jobs.Count(j => j.Stage == Stage.Booked || j.Stage == Stage.Packed);
            // Adds up the fees of jobs that are out and due back tomorrow, as the expected
            // returns.
            int due = Game.Jobs.Where(j => j.Stage == Stage.Away && j.Due == Game.Day + 1).Sum(j => j.Fee);
            body = "Vaste lasten vandaag    " + Season.Money(Game.Overhead) + "\n" + (Game.Day == Season.LastDay ? "Na vandaag volgt de seizoensuitslag." : "Verwachte retourbetaling morgen    " + Season.Money(due)) + "\n\n" + (open > 0 ? open + " aangenomen boeking(en) staan nog in de loods. Afsluiten kost 6 reputatie per gemiste levering." : "Je leveringen zijn verwerkt. Openstaande aanvragen vervallen aan het einde van de dag.");
        } else if (reset) {
            body = "Je huidige seizoen maakt plaats voor een nieuwe campagne van veertien dagen met een verse planning.";
        } else {
            body = (Game.Won ? "Festival Kade kreeg zijn slotshow en de boeken zijn sluitend." : !Game.FestivalDone ? "De slotshow van Festival Kade is dit seizoen niet geleverd." : "De slotshow is geleverd, maar je eindigt met een negatief saldo.") + "\n\nAfgeronde boekingen    " + Game.Completed + "\nOmzet    " + Season.Money(Game.Income) + "\nEindsaldo    " + Season.Money(Game.Cash);
        }
        T(body, 385, 317, 505, 187, 18, Muted, Face.Normal, Align.Left, true);
        // From the result dialog this jumps to tab 2, where the journal is shown.
        Button(night || reset ? "Terug" : "Bekijk het journaal", 385, 528, 215, 49, () => { modal = ""; if (!night && !reset) tab = 2; }, true, false);
        Button(night ? (Game.Day == Season.LastDay ? "Seizoen afronden" : "Volgende dag") : "Nieuw seizoen", 614, 528, 279, 49, () => {
            // After EndDay, paging and selection go back to the start because the board has
            // changed. The result dialog replaces this one when the season has ended.
            if (night) { Game.EndDay(); page = logPage = selected = 0; modal = Game.Finished ? "result" : ""; Act(true); }
            else if (!reset) modal = "reset";
            else { Game = Season.New(Environment.TickCount); page = logPage = selected = tab = 0; modal = ""; Act(true); }
        }, true, true);
    }
    private void Packing() {
        // Works on the selected job. Once Work moves it past Booked, the next frame closes the
        // dialog.
        var job = Game.Jobs.FirstOrDefault(j => j.Id == selected);
        if (job == null || job.Stage != Stage.Booked) { modal = ""; return; }
        Box(300, 166, 680, 467, White); Box(300, 166, 680, 7, Gold);
        Tag("PAKLIJST   /   WERKBON " + job.Id.ToString("000"), 324, 192, 620);
        T(job.Title, 322, 219, 631, 47, 32, Ink, Face.Bold);
        T("Zet de gevraagde aantallen klaar. Verzegelen kost één ploeguur.", 324, 276, 626, 38, 16, Muted);
        for (int i = 0; i < 3; i++) {
            // A row is tinted as done when the loaded count equals the kit count, and this
            // includes kinds that are not requested (0 / 0).
            int kind = i, y = 324 + i * 64; Box(324, y, 632, 55, job.Loaded[i] == job.Kit[i] ? Soft : Paper); ItemIcon(i, 338, y + 10);
            T(Season.Items[i], 392, y, 178, 55, 18, Ink, Face.Bold); T(job.Kit[i] == 0 ? "Niet gevraagd" : job.Loaded[i] + " / " + job.Kit[i] + " klaar", 582, y, 177, 55, 15, Muted, Face.Mono);
            Button("−", 795, y + 8, 60, 39, () => Pick(job, kind, -1), job.Loaded[i] > 0, false);
            Button("+", 867, y + 8, 74, 39, () => Pick(job, kind, 1), job.Loaded[i] < job.Kit[i], true);
        }
        Button("Terug naar loods", 324, 553, 230, 49, () => modal = "", true, false);
        // Sealing needs every loaded count to match the kit in order, and no blocking reason. Only
        // a successful Work closes the dialog and records the change.
        Button("Flightcases verzegelen", 575, 553, 381, 49, () => { if (Game.Work(job)) { modal = ""; Act(true); } }, job.Loaded.SequenceEqual(job.Kit) && Game.Block(job) == "", true);
    }
    /// <summary>
    /// Changes to packing counts are saved right away but, unlike Act, post no notice.
    /// </summary>
    private void Pick(Booking job, int kind, int delta) { if (Game.Pick(job, kind, delta) && Save != null) Save(Game); }
    private void Act(bool changed) {
        if (!changed) return;
        // The first journal entry becomes the footer notice for five seconds, and the journal goes
        // back to its first page.
        logPage = 0; notice = Game.Journal.Count > 0 ? Game.Journal[0] : ""; noticeUntil = time + 5;
        if (Save != null) Save(Game);
    }
}}
