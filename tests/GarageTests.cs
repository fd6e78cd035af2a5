/*
 * Plays the garage through the Host the way a player does, using Game's keys, clicks, walks and
 * frame loops, and checks the Season (S) and GarageShift (G) state behind the screen. Helpers that
 * call Season and GarageShift directly (AgreeNoor, ConcertOnItsDay, NoorAway, HandOver, TakeBack)
 * get through set-up quickly, so each test only plays the jobs it names. Order matters throughout.
 * Enter or Start comes first, each walk finishes before Use, and the clock is moved with
 * AdvanceTime or waited on with Until before any time-gated action. Screen-text checks pass Dump()
 * so that a failure lists every label drawn.
 */
using System.Linq;
using EventRental;
using UnityEngine;
using Xunit;

/// <summary>The garage jobs G1–G16, played through the host as a player does.</summary>
public class GarageTests : Game
{
    /// <summary>
    /// This reads S again on every call, so it follows the current season after a restart. First
    /// throws if no concert exists.
    /// </summary>
    Booking Concert => S.Jobs.First(j => j.FirstConcert);
    /// <summary>
    /// FirstOrDefault returns null when no opening pickup exists.
    /// </summary>
    Booking Noor => S.Jobs.FirstOrDefault(j => j.OpeningPickup);

    [Fact]
    public void G3_G4_QuoteTheConcertAnswerNoorAndBookOnTheCoaster()
    {
        Enter();
        Phone("Mail"); Click("Kadeconcert  ·  Aanvraag"); Click("Offerte opstellen");
        // One frame is needed before the incoming call shows up over the quote composer.
        Host.Frame();
        Assert.True(Shows("INKOMENDE OPROEP") && Shows("Noor de Wit"), Dump());
        Click("Opnemen");
        Assert.True(Shows("IN GESPREK"));
        // Agreeing the pickup books Noor and stops the ringing.
        Click("Afhalen afspreken");
        Assert.Equal(Stage.Booked, Noor.Stage);
        Assert.False(S.OpeningCallRinging);
        // +5 % on 353 is 370.65, shown as € 371.
        Click("+5%");
        Assert.True(Shows("€ 371"));
        Click("Offerte versturen");
        Assert.Equal(QuoteReply.Waiting, Concert.Reply);
        Host.Wait(6); // the mail reply comes 12 game minutes later
        Assert.Equal(QuoteReply.Accepted, Concert.Reply);
        Click("Terug");
        // Going back lands on the coaster for day 2.
        Assert.True(Shows("BIERVILTJE  /  DAG 2"), Dump());
        // +15 moves the slot from the first slot 60 to 75.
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
        // Later leaves Noor's request as an open offer but still stops the ringing.
        Click("Later");
        Assert.Equal(Stage.Offer, Noor.Stage);
        Assert.False(S.OpeningCallRinging);
        Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        Phone("Telefoon"); Click("Spoedje voor de buurtborrel  ·  Aanvraag");
        // The last label starting with the prefix is clicked, because the offered time follows the
        // clock.
        ClickStarting("Afhalen om");
        Assert.Equal(Stage.Booked, Noor.Stage);
    }

    [Fact]
    public void G1_G2_PlayThenWalkToEverySpotAndUseIt()
    {
        // Start without Enter stays on the title screen, where the other game's DepotGame is
        // absent.
        Start("garage");
        Assert.Null(Find<DepotGame>());
        Assert.True(Shows("De garage is klaar.") && Shows("Versie 1.0.0"));
        Click("Spelen");
        Assert.True(Shows("DAG 01") && Shows("Maak je eerste offerte · Kadeconcert"), Dump());
        // At walks to a point, checks that the nearest spot is the expected one and, when a prompt
        // is given, that it is drawn.
        void At(float x, float z, WorkSpot spot, string prompt)
        {
            Go(x, z);
            Assert.Equal(spot, G.Near);
            if (prompt != null) Assert.True(Shows(prompt), prompt + "\n" + Dump());
        }
        At(6.5f, 1.5f, WorkSpot.RepairBench, "Gereedschapsbord");
        Use(); Assert.Equal(ShiftPanel.Repairs, G.Panel); Host.Key(KeyCode.Escape);
        At(10, -1, WorkSpot.HomeOffice, "Aan je bureau");
        // The office is opened by clicking its prompt instead of pressing Use.
        Click("Aan je bureau"); Assert.True(Shows("Bureau aan huis")); Host.Key(KeyCode.Escape);
        At(10, 3.5f, WorkSpot.Kitchen, "Aan de keukentafel");
        Use(); Assert.True(Shows("Aan de keukentafel")); Host.Key(KeyCode.Escape);
        At(8, 7.5f, WorkSpot.Gate, "Uitbouwen · € 850");
        // Using the gate before its conditions are met shows them instead of expanding.
        Use(); Assert.True(Shows("Uitbouw vanaf twee afgeronde klussen en € 850."));
        At(4, 4, WorkSpot.StageDeck, "Podiumdeel meenemen");
        At(0, 4, WorkSpot.Lamp, "LED-spot meenemen");
        At(-4, 4, WorkSpot.Speaker, "PA-speaker meenemen");
        Use(); Assert.Equal(1, S.HandItem);
        // A second Use at the same spot puts the piece back, leaving the hand at 0.
        Use(); Assert.Equal(0, S.HandItem);
        At(-4, 0, WorkSpot.PlanningTable, "Bekijk het bierviltje");
        Use(); Assert.True(Shows("Mijn bierviltje")); Host.Key(KeyCode.Escape);
        At(-5.3f, -2.8f, WorkSpot.Pickup, "Bekijk afhaalopdrachten");
        Use(); Assert.True(Shows("Afhalen") && Shows("Bezorgen")); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        // The dock has no fixed prompt here. With no job open, using it asks for a request to be
        // taken.
        At(0, -3, WorkSpot.Dock, null);
        Use(); Assert.True(Shows("Open Mail of Telefoon en neem een aanvraag aan."), Dump());
    }

    /// <summary>Noor's call taken and her pickup agreed, as the call's buttons do.</summary>
    Booking AgreeNoor()
    {
        // The concert is passed to StartOpeningCall, which must return a call.
        // FinishOpeningCall(true) agrees the pickup, as the call's button does.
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
        // Noor's request needs no speaker, so using the speaker spot only reports that there are
        // enough.
        Assert.True(Shows("Van dit artikel heb je genoeg voor de opdracht."), Dump());
        Go(0, 4); Use();
        Assert.Equal(1, G.Carry);
        Go(-5.3f, -2.8f);
        Assert.True(Shows("Case klaarzetten"), Dump());
        // The first Use at the pickup bay puts the carried LED spot in the case. The second seals
        // it as Packed.
        Use();
        Assert.Equal(new[] { 0, 1, 0 }, noor.Loaded);
        Use();
        Assert.Equal(Stage.Packed, noor.Stage);
        // Until runs frames for up to 60 seconds until Noor stands at the counter.
        Assert.True(Until(() => G.pickup.AtCounter && G.pickup.Visitor == noor));
        int cash = S.Cash;
        Assert.True(Shows("Aan klant meegeven"), Dump());
        Use();
        // The hand-over takes 55 rent and a 30 deposit, which makes up the € 85 in the message.
        Assert.Equal((Stage.Away, cash + 55, 30), (noor.Stage, S.Cash, noor.DepositReceived));
        Assert.True(Shows("Noor de Wit betaalt € 85 incl. borg."), Dump());
    }

    /// <summary>The concert quoted on paper, accepted, booked on the coaster for 09:00 on its day, and that day begun.</summary>
    Booking ConcertOnItsDay()
    {
        Assert.True(S.PaperQuote(Concert));
        // AdvanceTime(5) is 12.5 game minutes, enough for the mail reply to arrive.
        S.AdvanceTime(5);
        G.Book(Concert, 60, true);
        while (S.Day < Concert.WorkDay) G.NextDay();
        // The concert's day opens with loading.
        Assert.Equal(ProductionStep.Loading, Concert.Production);
        return Concert;
    }

    void Drive()
    {
        var job = Concert;
        // W starts cruising, and the loop then handles each of the two barriers.
        Host.Key(KeyCode.W);
        Assert.True(G.Cruise);
        for (int gate = 0; gate < 2; gate++)
        {
            // This waits until the drive ends, passes this gate, or reaches the barrier in the
            // van's own lane.
            Assert.True(Until(() => !job.Driving || job.RoadGate > gate || job.RouteKm >= job.BarrierKm && job.RoadLane == job.BarrierLane));
            if (job.Driving && job.RoadGate == gate)
            {
                Assert.True(Shows("Wegwerkzaamheden · wissel van strook"), Dump());
                // When blocked, the van steers one lane over: left from lane 2, right otherwise.
                Host.Key(job.RoadLane == 2 ? KeyCode.A : KeyCode.D);
            }
        }
        Assert.True(Until(() => !job.Driving));
    }

    [Fact]
    public void G5_G6_LoadTheVanDriveSetUpPlayStrikeAndUnload()
    {
        Enter();
        var job = ConcertOnItsDay();
        // Two item-0 pieces come from x = −4 and one item-1 piece from x = 0, each carried to the
        // dock and loaded.
        foreach (var (x, item) in new[] { (-4f, 0), (-4f, 0), (0f, 1) })
        {
            Go(x, 4); Use(); Assert.Equal(item, G.Carry);
            Go(0, -3); Assert.True(Shows("Case inladen"), Dump()); Use();
        }
        // This Use seals the van. The next one only reports the planned departure.
        Use();
        Assert.Equal(Stage.Packed, job.Stage);
        Use();
        Assert.True(Shows("Vertrek gepland om 09:00"), Dump());
        // The van leaves only once the clock reaches minute 60.
        Assert.True(Until(() => S.WorkMinutes >= 60));
        Use();
        Assert.True(job.Driving && Shows("NAAR ROTTERDAM"), Dump());
        Drive();
        Assert.Equal(ProductionStep.Setup, job.Production);
        // The three setup tasks are done at their own spots on the site.
        foreach (var (x, z, task) in new[] { (58f, 1f, "Leg het podium"), (60f, 1f, "Sluit de PA aan"), (62f, 1f, "Richt de spots") })
        {
            Go(x, z); Assert.True(Shows(task), Dump()); Use();
        }
        Go(57.5f, -1); Use();
        Assert.Equal(ShiftPanel.Mixing, G.Panel);
        // Showlicht first is out of order, so Operations stays at 0.
        Click("Showlicht");
        Assert.Equal(0, job.Operations);
        // In the right order the show ends, and the panel returns to the street for the strike.
        Click("Microfoon"); Click("Showlicht"); Click("Master fade");
        Assert.Equal((ProductionStep.Strike, ShiftPanel.Street), (job.Production, G.Panel));
        // One strike step at the mixing spot and one at the stage start the drive back.
        Use(); Go(58, 1); Use();
        Assert.Equal(ProductionStep.Inbound, job.Production);
        Drive();
        Assert.Equal(ProductionStep.Unloading, job.Production);
        // Each return is a case taken from the dock and put back at its shelf. The job completes
        // after the third.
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
        // Unload(noor, 1, 1) loads the single LED spot and Work seals it. After the clock reaches
        // the pickup minute, Work hands it over.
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
        // The damage is forced before the next day, so the return tests as damaged.
        GarageRuleTests.DamageNext(S, noor);
        G.NextDay();
        Go(-5.3f, -2.8f);
        Assert.True(Until(() => G.ReturnAtCounter == noor));
        Assert.True(Shows("Retour aannemen"), Dump());
        Use();
        Assert.Equal((Stage.Inspection, ShiftPanel.Inspection), (noor.Stage, G.Panel));
        Click("Test lichtstanden");
        Assert.True(Shows("Schade vastgesteld"), Dump());
        // Releasing a damaged piece is refused, and the game points to the tool board instead.
        Click("Vrijgeven");
        Assert.True(Shows("Er is schade. Stuur dit artikel naar het gereedschapsbord."), Dump());
        Click("Naar gereedschapsbord");
        Assert.True(Shows("Borgafrekening") && Shows("Volledig terug · € 30"), Dump());
        int cash = S.Cash;
        // 24 for the repair is kept from the 30 deposit. Cash rises by 24 and the piece is counted
        // in Broken[1].
        Click("Verreken € 24");
        Assert.Equal((Stage.Returned, cash + 24, 1), (noor.Stage, S.Cash, S.Broken[1]));
        Assert.Equal(ShiftPanel.Street, G.Panel);
    }

    /// <summary>A pickup through the game's calls: quoted on paper, accepted, booked, loaded, sealed and handed over.</summary>
    void HandOver(Booking b)
    {
        // The pickup is quoted and booked only when it is still an offer. AdvanceTime(6) is 15
        // game minutes, which covers the reply.
        if (b.Stage == Stage.Offer) { Assert.True(S.PaperQuote(b)); S.AdvanceTime(6); G.Book(b, S.FirstSlotForOffer(b), true); }
        for (int i = 0; i < 3; i++) while (b.Loaded[i] < b.Kit[i]) Assert.True(S.Unload(b, i, 1));
        Assert.True(S.Work(b));
        // The extra .01 makes the clock end at or past the pickup minute rather than just short of
        // it.
        if (S.WorkMinutes < b.PickupMinute) S.AdvanceTime((b.PickupMinute - S.WorkMinutes) / 2.5f + .01f);
        Assert.True(S.Work(b));
    }

    /// <summary>The pickup's return on its due day: received, tested, sorted and the deposit refunded.</summary>
    void TakeBack(Booking b)
    {
        while (S.Day < b.Due) G.NextDay();
        // If the return appointment is still ahead, the clock is moved past it first.
        if (S.WorkMinutes < S.ReturnAppointment(b)) S.AdvanceTime((S.ReturnAppointment(b) - S.WorkMinutes) / 2.5f + .01f);
        Assert.True(S.ReceiveReturn(b));
        while (b.InspectionItem >= 0) Assert.True(S.Examine(b) && S.SortReturn(b, S.HasDamage(b)));
        // A deposit still open is refunded in full.
        if (b.AwaitingRefund) Assert.True(S.SettleDeposit(b, false));
        Assert.Equal(Stage.Returned, b.Stage);
    }

    [Fact]
    public void G8_RentalSoftwareLicencePlanningInvoicesAndAutomation()
    {
        Enter();
        // The next day brings the rental software's own jobs.
        G.NextDay();
        Phone("Verhuur"); Click("Opdrachten"); Click("Afhalen");
        Assert.True(Shows("Café De Lijn"), Dump());
        Click("Bezorgen");
        // Buying the package sets both the licence and its automatic renewal.
        Click("Terug"); Click("Pakket en licentie"); Click("Pakket kopen · € 260");
        Assert.True(S.Licensed && S.RenewLicense);
        var business = S.Jobs.First(j => j.IsPickup && j.IsBusiness && j.Created == S.Day);
        Click("Offertes");
        // The pager is turned up to nine times until the business pickup's offer is on screen.
        for (int page = 0; page < 9 && !Shows(business.Title); page++) NextPage();
        Click("Offerte versturen");
        Assert.Equal(S.Day, business.QuoteDay);
        // The reply is waited on for at most 10 seconds.
        Assert.True(Until(() => business.Reply == QuoteReply.Accepted, 10));
        Click("Terug"); Click("Planning");
        Assert.True(Shows(business.Title), Dump());
        Click("Boeking bevestigen");
        Assert.Equal(Stage.Booked, business.Stage);
        HandOver(business);
        Phone("Verhuur"); Click("Facturen"); Click("Conceptfactuur maken"); Click("Factuur versturen");
        // The sent invoice is due two days later.
        Assert.Equal(S.Day + 2, business.PaymentDueDay);
        int cash = S.Cash;
        G.NextDay();
        Assert.True(S.Licensed);
        // At the next day the overhead and the licence renewal are both charged.
        Assert.Equal(cash - S.Overhead - Season.LicensePrice, S.Cash);
        G.NextDay();
        Assert.True(business.Paid);
        Phone("Verhuur"); Click("Licentie en consultancy"); Click("Consultancy inkopen · € 180");
        Assert.True(S.AutoDocuments);
        // Once consultancy is bought, every open offer created today is already quoted.
        Assert.All(S.Jobs.Where(j => j.Stage == Stage.Offer && !j.OpeningPickup && j.Created == S.Day), j => Assert.True(j.QuoteDay > 0));
        // This click turns automation off.
        Click("Automatisering · aan");
        Assert.False(S.AutoDocuments);
    }

    [Fact]
    public void G9_G10_StockSpecialtyGearAndTheBank()
    {
        Enter();
        // One more of item 0 for € 310 brings its stock to 3.
        Phone("Verhuur"); Click("Voorraad en inkoop"); Click("+1  € 310");
        Assert.Equal(3, S.Stock[0]);
        Click("Specialistisch materieel");
        Assert.True(Shows("Vanaf 1 afgeronde klussen") && Shows("Magazijnkar · uitbouw nodig") == false, Dump());
        // Clicking the locked specialty row buys nothing.
        Click("Vanaf 1 afgeronde klussen");
        Assert.False(S.OwnsSpecialty(0));
        Phone("Bank");
        // With no rent received yet the credit limit is € 0.
        Assert.True(Shows("Kredietlimiet € 0 · 50% van je ontvangen huuromzet (€ 0)."), Dump());
        var noor = AgreeNoor(); HandOver(noor); TakeBack(noor); // € 55 rent: credit € 27
        Phone("Verhuur"); Click("Voorraad en inkoop"); Click("Specialistisch materieel"); Click("Kopen · € 260");
        Assert.True(S.OwnsSpecialty(0));
        // Owning specialty 0 adds open offers that need it.
        Assert.Contains(S.Jobs, j => j.Specialty == 1 && j.Stage == Stage.Offer);
        Click("Terug naar basisvoorraad");
        Assert.True(Shows("Magazijnkar · uitbouw nodig"), Dump());
        Phone("Bank"); Click("Leen € 27");
        Assert.Equal(27, S.Loan);
        int cash = S.Cash;
        G.NextDay();
        // Interest on 27 is 0.54, rounded up to 1.
        Assert.Equal(cash - S.Overhead - 1, S.Cash); // 2 % interest, rounded up
        Phone("Bank"); Click("Los € 27 af");
        Assert.Equal(0, S.Loan);
    }

    [Fact]
    public void G11_VehiclesAndStaff()
    {
        Enter();
        Phone(); Click("Bedrijf");
        Assert.True(Shows("Eigen auto") && Shows("In gebruik"), Dump());
        // The vehicle is bought on the second page, and FleetMask 3 shows both of the first two
        // vehicles owned.
        NextPage(); Click("Koop · € 520");
        Assert.Equal((3, 1), (S.FleetMask, S.SelectedVehicle));
        Click("Personeel");
        Assert.True(Shows("Rond je eerste klus af om personeel te boeken."), Dump());
        // Noor is handed over, the concert's day is reached, and Noor is then taken back, which
        // finishes the job that unlocks staff.
        var noor = AgreeNoor(); HandOver(noor);
        var job = ConcertOnItsDay();
        TakeBack(noor);
        Phone(); Click("Bedrijf"); Click("Personeel"); Click("Per productie · € 85");
        // A freelancer is booked for the concert that is underway.
        Assert.Equal(1, job.Freelancers);
        NextPage(); Click("In dienst · € 90 + € 30/dag");
        Assert.Equal(2, S.Employees);
    }

    [Fact]
    public void G12_SettingsAndHelp()
    {
        Enter();
        Phone("Instellingen");
        Click("Tijd pauzeren"); Assert.True(S.ClockPaused);
        Click("Tijd hervatten"); Assert.False(S.ClockPaused);
        Click("Spelsnelheid · 1×"); Assert.Equal(3, S.ClockRate);
        Click("Markering · aan"); Assert.True(S.HideGuide);
        Click("Terrein · speler volgen"); Assert.True(G.OverviewMode);
        // The offline shift needs staff, and no screen-orientation option appears on this
        // platform.
        Assert.True(Shows("Offline dienst · personeel nodig") && !Shows("Schermstand"));
        Click("Help");
        Assert.True(Shows("Je eerste productie"));
        NextPage();
        Assert.True(Shows("Klanten en retouren"));
        Host.Quit();
        // An Android host offers the orientation setting.
        Host = new Host("garage", RuntimePlatform.Android);
        Host.Key(KeyCode.Return);
        Phone("Instellingen"); Click("Schermstand · Automatisch");
        // Upright also requires every label to fit within 800 units of width.
        bool Upright() => UnityEngine.Screen.orientation == ScreenOrientation.Portrait && Host.Screen().All(l => l.Rect.xMax <= 800);
        Assert.True(Shows("Schermstand · Staand") && Upright(), Dump());
        Host.Quit();
        // A fresh Android start keeps portrait on the title screen.
        Host = new Host("garage", RuntimePlatform.Android);
        Assert.True(Upright() && Shows("Spelen"), Dump());
    }

    [Fact]
    public void G13_ToolBoardRepairCareAndCableWork()
    {
        Enter();
        var noor = AgreeNoor(); HandOver(noor);
        GarageRuleTests.DamageNext(S, noor);
        TakeBack(noor);
        Go(6.5f, 1.5f); Use();
        Click("Herstel € 24");
        // Paying the € 24 repair clears Broken[1].
        Assert.Equal((0, 1), (S.Broken[1], S.Crew));
        Host.Key(KeyCode.Escape);
        Go(-4, 4); Use();
        Assert.Equal(1, S.HandItem);
        Go(6.5f, 1.5f); Use(); Click("Schoonmaken · 10 min");
        Assert.Equal(CareKind.Cleaning, S.HandTask);
        // Cleaning finishes within 10 seconds of frames and is counted in CareDone[0].
        Assert.True(Until(() => S.HandItem == 0, 10));
        Assert.Equal(1, S.CareDone[0]);
        // Buying item 1 until it is refused, then ending up to five days, drains free cash. After
        // that the bench offers the paid cable job.
        while (S.Buy(1)) { }
        for (int day = 0; day < 5 && S.FreeCash >= 0; day++) G.NextDay();
        Go(6.5f, 1.5f); Use();
        int cash = S.Cash;
        Click("Test 2 haspels voor de buurman · 20 min · +€ 75");
        Assert.Equal(cash + 75, S.Cash);
    }

    [Fact]
    public void G13_G9_LunchExpandTheGarageAndTheCart()
    {
        Enter();
        var noor = AgreeNoor(); HandOver(noor); TakeBack(noor);
        // The second private pickup is the one created on the current day.
        var second = S.Jobs.First(j => j.IsPickup && !j.IsBusiness && j.Created == S.Day);
        HandOver(second); TakeBack(second);
        // The clock is moved just past the start of lunch so the kitchen offers lunch.
        S.AdvanceTime((Season.LunchStart - S.WorkMinutes) / 2.5f + .1f);
        Go(10, 3.5f); Use(); Click("Mee lunchen");
        Assert.True(S.Eating);
        Assert.True(Until(() => !S.Eating));
        Host.Key(KeyCode.Escape);
        Go(10, -1); Use(); Click("Garage naar achteren uitbouwen");
        Assert.True(S.HasWarehouse);
        Host.Key(KeyCode.Escape);
        // After the expansion, the gate prompt opens the stock.
        Go(8, 7.5f);
        Assert.True(Shows("Voorraad openen"), Dump());
        Use(); Click("Magazijnkar · € 390");
        Assert.True(S.HasCart);
        var order = S.Jobs.First(j => j.IsPickup && !j.IsBusiness && j.Created == S.Day); // day 3: a van load, two of a kind
        Assert.True(S.PaperQuote(order)); S.AdvanceTime(6); G.Book(order, S.FirstSlotForOffer(order), true);
        Assert.Equal(Stage.Booked, order.Stage);
        Go(-5, 6.5f); Use();
        // With the cart, a single Use picks up two cases.
        Assert.Equal(2, G.Pieces);
        Assert.True(Shows("Twee cases op de kar · naar het afhaalvak."), Dump());
    }

    [Fact]
    public void G14_CoasterRowsFollowMoveNoorAndOpenTheDocument()
    {
        Enter();
        var noor = AgreeNoor();
        Go(-4, 0); Use();
        Assert.True(Shows("Mijn bierviltje"), Dump());
        // Following the job pins it, so PinnedJob is no longer 0.
        Click("Volg klus");
        Assert.NotEqual(0, S.PinnedJob);
        HandOver(noor);
        Go(-4, 0); Use();
        // The coaster is paged forward up to nine times until the call row shows.
        for (int page = 0; page < 9 && !Shows("Bel Noor · retour om 13:15"); page++) Click("›");
        Click("Bel Noor · retour om 13:15");
        // Minutes count from 08:00, so 315 is 13:15.
        Assert.Equal(315, noor.ReturnSlot);
        // The first ‹ arrow is clicked to page back.
        Click("‹", 0);
        for (int page = 0; page < 9 && !Shows("Open de offerte"); page++) Click("›");
        Click("Open de offerte");
        Assert.True(G.Panel == ShiftPanel.Phone && Shows("Offerte versturen"), Dump());
        Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        var job = ConcertOnItsDay();
        S.Cash = 30; // short of the € 42 trip: the coaster offers a fuel code
        Go(-4, 0); Use();
        Click("Vraag tankcode · € 42");
        Assert.Equal(42, job.FuelCode);
    }

    [Fact]
    public void G15_SeasonOverviewCloseTheDayResultAndRestart()
    {
        Enter();
        Phone(); Click("Seizoen");
        Assert.True(Shows("Van garagebox naar Festival Kade"), Dump());
        // Closing and confirming the day moves the season to day 2.
        Click("Dag afsluiten"); Click("Bevestigen");
        Assert.Equal(2, S.Day);
        Assert.True(Shows("Dag 2 · De garage is open."), Dump());
        while (!S.Finished) G.NextDay();
        // One frame draws the result screen after the last day.
        Host.Frame();
        Assert.True(Shows("Seizoen afgesloten") && Shows("Niet geleverd"), Dump());
        // Restarting brings the season back to day 1, unfinished.
        Click("Nieuw seizoen"); Click("Opnieuw beginnen");
        Assert.Equal((1, false), (S.Day, S.Finished));
    }

    [Fact]
    public void G16_SavesWithABackupAndReloads()
    {
        Enter();
        Phone("Instellingen"); Click("Tijd pauzeren");
        int minute = (int)S.WorkMinutes;
        // A restart keeps the paused clock and the minute it stopped at.
        Restart("garage");
        Assert.True(S.ClockPaused);
        Assert.Equal(minute, (int)S.WorkMinutes);
        var prefs = System.IO.Path.Combine(Data, "prefs.json");
        // The prefs file also holds the backup slot under the '.previous' key.
        Assert.Contains("Kadeverhuur.Garage.v1.previous", System.IO.File.ReadAllText(prefs));
        Host.Key(KeyCode.Return); Phone("Instellingen"); Click("Tijd hervatten");
        Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape); Host.Wait(13); // the autosave
        minute = (int)S.WorkMinutes;
        Host.Quit();
        var slots = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(System.IO.File.ReadAllText(prefs));
        // The main slot is overwritten with text that is not valid JSON.
        slots["Kadeverhuur.Garage.v1"] = "{kapot";
        System.IO.File.WriteAllText(prefs, System.Text.Json.JsonSerializer.Serialize(slots));
        Host = new Host("garage");
        // Loading falls back to the backup, which is from before the latest minute.
        Assert.InRange((int)S.WorkMinutes, 1, minute - 1);
    }

    [Fact]
    public void G16_TheWindowsPlayerMovesTheDeskSaveIntoTheGarageSlotOnce()
    {
        // XDG_DATA_HOME points inside Config, so Dispose removes the desk save too.
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateDirectory(Config).FullName);
        var folder = SeasonStore.WindowsDirectory();
        // A desk save with 999 in cash is written before the Windows player starts.
        using (var desk = new SeasonStore(folder)) { var season = desk.Load(); season.Cash = 999; desk.Save(season); }
        Host = new Host("garage", RuntimePlatform.WindowsPlayer);
        Assert.Equal(999, S.Cash);
        Host.Key(KeyCode.Return); Phone("Verhuur"); Click("Voorraad en inkoop"); Click("+1  € 180");
        Host.Quit();
        Host = new Host("garage", RuntimePlatform.WindowsPlayer);
        // The second start keeps the spent 180 instead of importing the desk save again, so the
        // move happens once.
        Assert.Equal(999 - 180, S.Cash);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "Garage", "seizoen.xml")));
    }

    [Fact]
    public void G16_StaffWorkAnOfflineShiftWhileTheGameIsAway()
    {
        Enter();
        var noor = AgreeNoor(); HandOver(noor); TakeBack(noor);
        Phone(); Click("Bedrijf"); Click("Personeel"); Click("In dienst · € 105 + € 35/dag");
        // The offline shift is switched on with an employee hired.
        Phone("Instellingen"); Click("Offline dienst vandaag · uit");
        Assert.True(S.OfflineShift);
        Host.Key(KeyCode.Escape); Host.Key(KeyCode.Escape);
        float minute = S.WorkMinutes;
        // Losing focus records when the game went away.
        Host.Run("focus off", _ => { });
        Assert.NotEqual(0, S.AwaySinceUtc);
        // After two real seconds away, regaining focus runs the shift. The clock gains at least 4
        // game minutes and a report is shown.
        Host.Run("sleep 2", _ => { });
        Host.Run("focus on", _ => { });
        Assert.True(S.WorkMinutes >= minute + 4, S.WorkMinutes + " " + minute);
        Assert.StartsWith("Personeelsdienst", S.LastShiftReport);
        Assert.True(Shows(S.LastShiftReport), Dump());
    }
}
