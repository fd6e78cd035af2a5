using System.IO;
using EventRental;
using UnityEngine;
using Xunit;

/// <summary>The desk jobs D1–D6, played through the host with clicks on what the screen shows.</summary>
public class DeskTests : Game
{
    /// <summary>
    /// The desk season's save, kept in the host's data folder.
    /// </summary>
    string SaveFile => Path.Combine(Data, "seizoen.xml");

    /// <summary>
    /// The Kadeconcert kit: two PA-speakers (first +) and one LED-spot (second +), then it is
    /// sealed and dispatched.
    /// </summary>
    void Book() { Click("Boeking aannemen"); Click("Flightcases inpakken"); Click("+", 0); Click("+", 0); Click("+", 1); Click("Flightcases verzegelen"); Click("Bus laten vertrekken"); }
    /// <summary>
    /// On the last day the confirm button reads "Seizoen afronden" instead of "Volgende dag".
    /// </summary>
    void CloseDay() { Click("Dag afsluiten  ›"); Click(Shows("Seizoen afronden") ? "Seizoen afronden" : "Volgende dag"); }

    [Fact]
    public void D1_StartLoadsTheSaveOrItsBackupAndASecondCopySavesNothing()
    {
        Start("desk");
        // The desk host runs without the garage shift.
        Assert.Null(Find<GarageShift>());
        Assert.True(File.Exists(SaveFile) && Shows("01 / 14"));
        Click("Boeking aannemen");
        // The booking survives a restart, so accepting a request writes the save.
        Restart("desk");
        Assert.True(Shows("GEBOEKT") && Shows("Vaste lasten  € 65 / dag"));
        Click("Flightcases inpakken"); Click("+", 0); // a change that is saved, so .bak holds the booked season
        Host.Quit();
        // A truncated document leaves the main save unreadable, so loading has to fall back to the
        // backup.
        File.WriteAllText(SaveFile, "<Season>");
        Host = new Host("desk");
        Assert.True(Shows("GEBOEKT"));
        Host.Quit();
        string saved = File.ReadAllText(SaveFile);
        // While another store holds the save, a second host runs without saving.
        using (var first = new SeasonStore(Data))
        {
            Host = new Host("desk");
            Assert.True(Shows("Opslaan niet beschikbaar. Controleer of het spel al openstaat."));
            Click("Materieel"); Click("+1   € 310");
            // The purchase still works in memory: 1450 − 310 = 1140.
            Assert.True(Shows("€ 1.140"));
            Host.Quit();
        }
        // Nothing the second host did reaches the file.
        Assert.Equal(saved, File.ReadAllText(SaveFile));
    }

    [Fact]
    public void D2_TabsPinsTheStripAndEscape()
    {
        Start("desk");
        Click("VOORRAAD");
        Assert.True(Shows("Materieel & ploeg"));
        // Escape leaves the stock tab for the board.
        Host.Key(KeyCode.Escape);
        Assert.True(Shows("De verhuurloods"));
        // The van strip and the item chips both open the stock tab.
        Click("1 BUS VRIJ");
        Assert.True(Shows("Materieel & ploeg"));
        Click("Loods"); Click("LED-spot");
        Assert.True(Shows("Materieel & ploeg"));
        Click("Seizoen");
        Assert.True(Shows("Festival Kade"));
        Click("Dag afsluiten  ›");
        Assert.True(Shows("Dag 1 afsluiten?"));
        // Escape closes the confirmation without ending the day.
        Host.Key(KeyCode.Escape);
        Assert.False(Shows("Dag 1 afsluiten?"));
        Assert.True(Shows("Festival Kade"));
    }

    [Fact]
    public void D3_BuyRepairAndCapacity()
    {
        Start("desk");
        // One PA-speaker at 310 leaves 1140, and stock reads 3 / 3.
        Click("Materieel"); Click("+1   € 310");
        Assert.True(Shows("€ 1.140") && Shows("3 / 3"));
        Click("Loods"); Book(); CloseDay(); // Kadeconcert (id 1) returns on day 2: (1 + 2) % 3 == 0 wears a PA-speaker
        Click("Materieel");
        Assert.True(Shows("1 defect"), string.Join("\n", System.Linq.Enumerable.Select(Host.Screen(), l => l.Text)));
        // A repair costs one of the three crew hours.
        Click("Herstel   € 42", 0);
        Assert.True(Shows("0 defect") && Shows("2 / 3 ploeguren vrij"));
        Click("Extra medewerker   € 420");
        Assert.True(Shows("3 / 4 ploeguren vrij"));
        // 1140 − 42 trip − 65 overhead + 353 return − 42 repair − 420 worker − 590 bus = 334.
        Click("Extra bus   € 590");
        Assert.True(Shows("€ 334") && Shows("2 / 2 ritten vrij"));
        Click("Extra bus   € 590"); // cash 334 is short of 590: the button is disabled
        Assert.True(Shows("€ 334") && Shows("2 / 2 ritten vrij"));
    }

    [Fact]
    public void D4_TheBoardPackingAndDispatchAndABlockedRequest()
    {
        Start("desk");
        Assert.False(Shows("Afhaalbalie") || Shows("1 / 2")); // the counter pickups stay off the desk board
        Click("Tuinbruiloft");
        Assert.True(Shows("WERKBON 003   /   ATELIER BLOEM"));
        Click("Kadeconcert"); Click("Boeking aannemen"); Click("Flightcases inpakken");
        // One piece in and one out brings the count back to zero.
        Click("+", 0); Click("−", 0);
        Assert.True(Shows("0 / 2 klaar"));
        Click("Flightcases verzegelen"); // not complete: nothing happens
        Assert.True(Shows("PAKLIJST   /   WERKBON 001"));
        Click("+", 0); Click("+", 0); Click("+", 1); Click("Flightcases verzegelen");
        Assert.True(Shows("INGEPAKT"));
        Click("Tuinbruiloft");
        // The shortage shows before any attempt, in the warning colour.
        var reason = Label("Tekort: 1 × PA-speaker.");
        Assert.Equal((Color32)reason.Color, new Color32(0xA3, 0x45, 0x33, 0xff));
        Click("Boeking aannemen");
        // Trying to book anyway leaves the reason in place.
        Assert.True(Shows("Tekort: 1 × PA-speaker."));
        Click("Kadeconcert"); Click("Bus laten vertrekken");
        // Dispatch takes the 42 trip: 1450 − 42 = 1408.
        Assert.True(Shows("OP LOCATIE") && Shows("€ 1.408"));
        for (int day = 1; day < 10; day++) CloseDay(); // from day 10 the headliner makes a fourth request
        Click("›");
        // The fourth request is paged onto a second board page; the festival and the counter stay
        // off it.
        Assert.True(Shows("2 / 2") && Shows("WERKBON") && !Shows("Festival Kade") && !Shows("Afhaalbalie"));
    }

    [Fact]
    public void D5_FestivalGoalJournalPagerAndFooterNotice()
    {
        Start("desk");
        // Three LED-spots at 180 each, each logged in the journal.
        Click("Materieel"); Click("+1   € 180"); Click("+1   € 180"); Click("+1   € 180");
        Assert.True(Shows("D01   LED-spot ingekocht en direct beschikbaar."));
        // The footer notice times out and the overhead line returns.
        Host.Wait(5.5f);
        Assert.True(Shows("Vaste lasten  € 65 / dag"));
        Click("Seizoen");
        Assert.True(Shows("Verdien de slotshow") && Shows("1 / 2"));
        Click("›", 0);
        // The second journal page holds the season's opening entry.
        Assert.True(Shows("2 / 2") && Shows("D01   De garage is open. Je eerste aanvragen liggen klaar."));
    }

    [Fact]
    public void D6_CloseTheDayTheSeasonResultAndANewSeason()
    {
        Start("desk");
        Book();
        Click("Dag afsluiten  ›");
        // The dispatched concert pays its fee on the day it returns.
        Assert.True(Shows("Verwachte retourbetaling morgen    € 353"));
        Click("Volgende dag");
        Assert.True(Shows("02 / 14") && Shows("€ 1.696") && Shows("50 / 100")); // 1450 - 42 - 65 + 353, +5 reputation
        for (int day = 2; day <= 14; day++) CloseDay();
        Assert.True(Shows("Het doek is gevallen") && Shows("Afgeronde boekingen    1") && Shows("Eindsaldo    € 851")); // 13 more days of € 65
        Click("Nieuw seizoen");
        Assert.True(Shows("Opnieuw beginnen?"));
        // The first click only asks; the second confirms.
        Click("Nieuw seizoen");
        Assert.True(Shows("01 / 14") && Shows("€ 1.450") && Shows("Kadeconcert"));
    }
}
