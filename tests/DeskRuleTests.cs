using System.Linq;
using EventRental;
using Xunit;

/// <summary>The Season rules that the desk jobs rest on.</summary>
public class DeskRuleTests
{
    /// <summary>
    /// Every fact builds its own season, so state changed by one test never reaches another.
    /// </summary>
    static Season New() => Season.New(11);
    static Booking Job(Season s, string title) => s.Jobs.First(j => j.Title == title);

    [Fact]
    public void BlockReasonsComeInOrder()
    {
        // Each step keeps the earlier conditions and adds one more, so each expected message shows
        // which reason outranks the ones before it.
        var s = New();
        var concert = Job(s, "Kadeconcert");
        // An empty string means nothing blocks the job.
        Assert.Equal("", s.Block(concert));
        Assert.Equal("Kies een aanvraag.", s.Block(new Booking { Kit = new[] { 1, 0, 0 } }));
        s.Crew = s.CrewLimit;
        Assert.Equal("De ploeg is vandaag volledig ingepland.", s.Block(concert));
        // Crew is still full here, so the departed-trips message outranks the full-crew one.
        s.Trips = s.Vans;
        Assert.Equal("Alle ritten van vandaag zijn vertrokken.", s.Block(concert));
        s.Trips = s.Crew = 0;
        s.Broken[0] = 1;
        Assert.Equal("Tekort: 1 × PA-speaker.", s.Block(concert));
        // The season starts at 45 reputation, below the headliner's 65.
        concert.Headliner = true;
        Assert.Equal("Minimaal 65 reputatie nodig.", s.Block(concert));
        // A deadline equal to the current minute already counts as the soundcheck having begun.
        concert.DeadlineMinute = 240; s.WorkMinutes = 240;
        Assert.Equal("De soundcheck is begonnen.", s.Block(concert));
        // The finished season outranks every other reason.
        s.Finished = true;
        Assert.Equal("Het seizoen is afgelopen.", s.Block(concert));
    }

    [Fact]
    public void PackingSealingAndDispatch()
    {
        var s = New();
        var j = Job(s, "Kadeconcert"); // kit 2 PA, 1 LED, travel 42
        Assert.False(s.Pick(j, 0, 1)); // not booked yet
        // On an offer, Work books it; picking is refused until then.
        Assert.True(s.Work(j));
        // Nothing is loaded yet, so a step back below zero is refused.
        Assert.False(s.Pick(j, 0, -1));
        Assert.False(s.Pick(j, 2, 1)); // not requested
        // A step of two is refused even though the kit asks for two; only single pieces go in.
        Assert.False(s.Pick(j, 0, 2));
        Assert.True(s.Pick(j, 0, 1) && s.Pick(j, 0, 1));
        // A third PA-speaker would pass the kit's two.
        Assert.False(s.Pick(j, 0, 1));
        Assert.False(s.Work(j)); // incomplete
        Assert.True(s.Pick(j, 1, 1) && s.Work(j));
        // Sealing uses one crew hour.
        Assert.Equal((Stage.Packed, 1), (j.Stage, s.Crew));
        // One short of the 42 trip, so dispatch is blocked on cash.
        s.Cash = 41;
        Assert.Equal("Onvoldoende saldo voor de rit.", s.Block(j));
        // With a fuel code of the full trip cost, dispatch goes ahead without taking cash: the
        // balance stays 41 while Trips rises.
        j.FuelCode = 42;
        Assert.True(s.Work(j));
        Assert.Equal((Stage.Away, 2, 41, 1), (j.Stage, j.Due, s.Cash, s.Trips));
    }

    [Fact]
    public void EndDayPaysReturnsOnTheirDueDayWearsAndMissesWhatStayed()
    {
        var s = New();
        var away = Job(s, "Kadeconcert");
        away.Stage = Stage.Away; away.Due = 3;
        var left = Job(s, "Licht op de Markt");
        left.Stage = Stage.Packed;
        s.EndDay();
        // One day's overhead of 65 is paid, and the job left packed is missed for 6 reputation.
        // Day-1 offers expire and day-2 requests appear.
        Assert.Equal((2, 1450 - 65, 45 - 6, Stage.Missed), (s.Day, s.Cash, s.Reputation, left.Stage));
        Assert.Equal(Stage.Away, away.Stage);
        Assert.DoesNotContain(s.Jobs, j => j.Created == 1 && j.Stage == Stage.Offer);
        Assert.Contains(s.Jobs, j => j.Created == 2);
        s.EndDay();
        // The return pays on its due day: 1450 − 2 × 65 + 353 = 1673, and reputation goes up 5.
        Assert.Equal((Stage.Returned, 1450 - 130 + 353, 39 + 5), (away.Stage, s.Cash, s.Reputation));
        // (Id 1 + day 3) % 3 != 0: no wear. Id 2 returning on day 4 wears item (2 + 4) % 5 % 3 = 1,
        // the LED-spot; this kit holds none, so the next item present wears.
        Assert.Equal(new[] { 0, 0, 0 }, s.Broken);
        var worn = new Booking { Id = 2, Kit = new[] { 1, 0, 1 }, Stage = Stage.Away, Due = 4, Fee = 10, Title = "x", Client = "y" };
        s.Jobs.Add(worn);
        s.EndDay();
        Assert.Equal(new[] { 0, 0, 1 }, s.Broken);
    }

    [Fact]
    public void TheLastDayFinishesTheSeason()
    {
        var s = New();
        while (!s.Finished) s.EndDay();
        // The season closes on day 14, and after that buying is refused.
        Assert.Equal(14, s.Day);
        Assert.False(s.Won);
        Assert.False(s.Buy(0));
    }

    [Fact]
    public void FreeLeavesOutReservedBrokenAndWorkshopPieces()
    {
        var s = New();
        s.Jobs.Clear();
        s.Jobs.Add(new Booking { Kit = new[] { 2, 0, 0 }, Stage = Stage.Booked });
        // Only the pieces after the first InspectedCount are still held: here one LED-spot and the
        // third item.
        s.Jobs.Add(new Booking { Kit = new[] { 0, 3, 1 }, Stage = Stage.Inspection, InspectedCount = 2 });
        s.Jobs.Add(new Booking { Kit = new[] { 1, 0, 0 }, Stage = Stage.Returned });
        // HandItem counts from one, so 3 is the third item.
        s.Broken[1] = 1; s.HandItem = 3;
        // Free is stock less booked kits, uninspected pieces, broken ones and the piece in hand. A
        // returned kit frees its pieces again, and the result is not clamped at zero.
        Assert.Equal(new[] { 0, 3 - 1 - 1, 1 - 1 - 1 }, new[] { s.Free(0), s.Free(1), s.Free(2) });
    }
}
