using System.Linq;
using EventRental;
using UnityEngine;
using Xunit;

/// <summary>The garage jobs G1–G16, played through the host as a player does.</summary>
public class GarageTests : Game
{
    Booking Concert => S.Jobs.First(j => j.FirstConcert);
    Booking Noor => S.Jobs.FirstOrDefault(j => j.OpeningPickup);

    [Fact]
    public void G3_G4_QuoteTheConcertAnswerNoorAndBookOnTheCoaster()
    {
        Enter();
        Phone("Mail"); Click("Kadeconcert  ·  Aanvraag"); Click("Offerte opstellen");
        Host.Frame();
        Assert.True(Shows("INKOMENDE OPROEP") && Shows("Noor de Wit"), Dump());
        Click("Opnemen");
        Assert.True(Shows("IN GESPREK"));
        Click("Afhalen afspreken");
        Assert.Equal(Stage.Booked, Noor.Stage);
        Assert.False(S.OpeningCallRinging);
        Click("+5%");
        Assert.True(Shows("€ 371"));
        Click("Offerte versturen");
        Assert.Equal(QuoteReply.Waiting, Concert.Reply);
        Host.Wait(6); // the mail reply comes 12 game minutes later
        Assert.Equal(QuoteReply.Accepted, Concert.Reply);
        Click("Terug");
        Assert.True(Shows("BIERVILTJE  /  DAG 2"), Dump());
        Click("+15");
        Click("Boek op bierviltje");
        Assert.Equal((Stage.Scheduled, 75), (Concert.Stage, Concert.PlannedMinute));
    }

    [Fact]
    public void G4_LaterThenCallNoorBack()
    {
        Enter();
        Phone("Mail"); Click("Kadeconcert  ·  Aanvraag"); Click("Offerte opstellen");
        Host.Frame();
        Click("Later");
        Assert.Equal(Stage.Offer, Noor.Stage);
        Assert.False(S.OpeningCallRinging);
        Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        Phone("Telefoon"); Click("Spoedje voor de buurtborrel  ·  Aanvraag");
        ClickStarting("Afhalen om");
        Assert.Equal(Stage.Booked, Noor.Stage);
    }

    [Fact]
    public void G1_G2_PlayThenWalkToEverySpotAndUseIt()
    {
        Start("garage");
        Assert.True(Shows("Versie 1.0.0"));
        Click("Spelen");
        Assert.True(Shows("DAG 01") && Shows("Maak je eerste offerte · Kadeconcert"), Dump());
        void At(float x, float z, WorkSpot spot, string prompt)
        {
            Go(x, z);
            Assert.Equal(spot, G.Near);
            if (prompt != null) Assert.True(Shows(prompt), prompt + "\n" + Dump());
        }
        At(6.5f, 1.5f, WorkSpot.RepairBench, "Gereedschapsbord");
        Use(); Assert.Equal(ShiftPanel.Repairs, G.Panel); Host.Key(KeyCode.Escape);
        At(10, -1, WorkSpot.HomeOffice, "Aan je bureau");
        Click("Aan je bureau"); Assert.True(Shows("Bureau aan huis")); Host.Key(KeyCode.Escape);
        At(10, 3.5f, WorkSpot.Kitchen, "Aan de keukentafel");
        Use(); Assert.True(Shows("Aan de keukentafel")); Host.Key(KeyCode.Escape);
        At(8, 7.5f, WorkSpot.Gate, "Uitbouwen · € 850");
        Use(); Assert.True(Shows("Uitbouw vanaf twee afgeronde klussen en € 850."));
        At(4, 4, WorkSpot.StageDeck, "Podiumdeel meenemen");
        At(0, 4, WorkSpot.Lamp, "LED-spot meenemen");
        At(-4, 4, WorkSpot.Speaker, "PA-speaker meenemen");
        Use(); Assert.Equal(1, S.HandItem);
        Use(); Assert.Equal(0, S.HandItem);
        At(-4, 0, WorkSpot.PlanningTable, "Bekijk het bierviltje");
        Use(); Assert.True(Shows("Mijn bierviltje")); Host.Key(KeyCode.Escape);
        At(-5.3f, -2.8f, WorkSpot.Pickup, "Bekijk afhaalopdrachten");
        Use(); Assert.True(Shows("Afhalen") && Shows("Bezorgen")); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        At(0, -3, WorkSpot.Dock, null);
        Use(); Assert.True(Shows("Open Mail of Telefoon en neem een aanvraag aan."), Dump());
    }

    /// <summary>Noor's call taken and her pickup agreed, as the call's buttons do.</summary>
    Booking AgreeNoor()
    {
        Assert.NotNull(S.StartOpeningCall(Concert));
        G.FinishOpeningCall(true);
        return Noor;
    }

    [Fact]
    public void G5_LoadAPickupSealItAndTheCustomerPays()
    {
        Enter();
        var noor = AgreeNoor();
        Go(-4, 4); Use();
        Assert.True(Shows("Van dit artikel heb je genoeg voor de opdracht."), Dump());
        Go(0, 4); Use();
        Assert.Equal(1, G.Carry);
        Go(-5.3f, -2.8f);
        Assert.True(Shows("Case klaarzetten"), Dump());
        Use();
        Assert.Equal(new[] { 0, 1, 0 }, noor.Loaded);
        Use();
        Assert.Equal(Stage.Packed, noor.Stage);
        Assert.True(Until(() => G.pickup.AtCounter && G.pickup.Visitor == noor));
        int cash = S.Cash;
        Assert.True(Shows("Aan klant meegeven"), Dump());
        Use();
        Assert.Equal((Stage.Away, cash + 55, 30), (noor.Stage, S.Cash, noor.DepositReceived));
        Assert.True(Shows("Noor de Wit betaalt € 85 incl. borg."), Dump());
    }

    /// <summary>The concert quoted on paper, accepted, booked on the coaster for 09:00 on day 2, and day 2 begun.</summary>
    Booking ConcertDayTwo()
    {
        Assert.True(S.PaperQuote(Concert));
        S.AdvanceTime(5);
        G.Book(Concert, 60, true);
        G.NextDay();
        Assert.Equal(ProductionStep.Loading, Concert.Production);
        return Concert;
    }

    void Drive()
    {
        var job = Concert;
        Host.Key(KeyCode.W);
        Assert.True(G.Cruise);
        for (int gate = 0; gate < 2; gate++)
        {
            Assert.True(Until(() => !job.Driving || job.RoadGate > gate || job.RouteKm >= job.BarrierKm && job.RoadLane == job.BarrierLane));
            if (job.Driving && job.RoadGate == gate)
            {
                Assert.True(Shows("Wegwerkzaamheden · wissel van strook"), Dump());
                Host.Key(job.RoadLane == 2 ? KeyCode.A : KeyCode.D);
            }
        }
        Assert.True(Until(() => !job.Driving));
    }

    [Fact]
    public void G5_G6_LoadTheVanDriveSetUpPlayStrikeAndUnload()
    {
        Enter();
        var job = ConcertDayTwo();
        foreach (var (x, item) in new[] { (-4f, 0), (-4f, 0), (0f, 1) })
        {
            Go(x, 4); Use(); Assert.Equal(item, G.Carry);
            Go(0, -3); Assert.True(Shows("Case inladen"), Dump()); Use();
        }
        Use();
        Assert.Equal(Stage.Packed, job.Stage);
        Use();
        Assert.True(Shows("Vertrek gepland om 09:00"), Dump());
        Assert.True(Until(() => S.WorkMinutes >= 60));
        Use();
        Assert.True(job.Driving && Shows("NAAR ROTTERDAM"), Dump());
        Drive();
        Assert.Equal(ProductionStep.Setup, job.Production);
        foreach (var (x, z, task) in new[] { (58f, 1f, "Leg het podium"), (60f, 1f, "Sluit de PA aan"), (62f, 1f, "Richt de spots") })
        {
            Go(x, z); Assert.True(Shows(task), Dump()); Use();
        }
        Go(57.5f, -1); Use();
        Assert.Equal(ShiftPanel.Mixing, G.Panel);
        Click("Showlicht");
        Assert.Equal(0, job.Operations);
        Click("Microfoon"); Click("Showlicht"); Click("Master fade");
        Assert.Equal((ProductionStep.Strike, ShiftPanel.Street), (job.Production, G.Panel));
        Use(); Go(58, 1); Use();
        Assert.Equal(ProductionStep.Inbound, job.Production);
        Drive();
        Assert.Equal(ProductionStep.Unloading, job.Production);
        foreach (var x in new[] { -4f, -4f, 0f })
        {
            Go(0, -3); Use(); Assert.True(job.ReturnInHand);
            Go(x, 4); Use(); Assert.False(job.ReturnInHand);
        }
        Assert.Equal((ProductionStep.Complete, Stage.Returned), (job.Production, job.Stage));
        Assert.True(Shows("Kadeconcert · te factureren € 353"), Dump());
    }

    /// <summary>Noor's LED-spot handed over on day 1 through the counter's calls, due back on day 2 at 09:00.</summary>
    Booking NoorAway()
    {
        var noor = AgreeNoor();
        Assert.True(S.Unload(noor, 1, 1) && S.Work(noor));
        S.AdvanceTime((noor.PickupMinute - S.WorkMinutes) / 2.5f);
        Assert.True(S.Work(noor));
        return noor;
    }

    [Fact]
    public void G7_ReceiveTestSortAndSettleAReturn()
    {
        Enter();
        var noor = NoorAway();
        // A season whose hidden test result finds this LED-spot damaged.
        S.Seed = Enumerable.Range(0, 99).First(seed => { S.Seed = seed; return S.HasDamage(noor); });
        G.NextDay();
        Go(-5.3f, -2.8f);
        Assert.True(Until(() => G.ReturnAtCounter == noor));
        Assert.True(Shows("Retour aannemen"), Dump());
        Use();
        Assert.Equal((Stage.Inspection, ShiftPanel.Inspection), (noor.Stage, G.Panel));
        Click("Test lichtstanden");
        Assert.True(Shows("Schade vastgesteld"), Dump());
        Click("Vrijgeven");
        Assert.True(Shows("Er is schade. Stuur dit artikel naar het gereedschapsbord."), Dump());
        Click("Naar gereedschapsbord");
        Assert.True(Shows("Borgafrekening") && Shows("Volledig terug · € 30"), Dump());
        int cash = S.Cash;
        Click("Verreken € 24");
        Assert.Equal((Stage.Returned, cash + 24, 1), (noor.Stage, S.Cash, S.Broken[1]));
        Assert.Equal(ShiftPanel.Street, G.Panel);
    }
}
