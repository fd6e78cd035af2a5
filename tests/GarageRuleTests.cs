/*
 * Checks the Season rules by calling them directly on a fresh career state, with no host or frames
 * involved. The helpers build a season at career start, find its concert request, add hand-made
 * pickup bookings and move the clock in game minutes. Each test makes Season calls in a fixed
 * order. Most of these calls refuse by returning false instead of throwing, so the tests check
 * those booleans along with stage, fee, cash and reputation fields. DamageNext is shared with the
 * played garage tests to force a damaged test result.
 */
using System;
using System.Linq;
using EventRental;
using Xunit;

/// <summary>The Season rules that the garage jobs rest on.</summary>
public class GarageRuleTests
{
    /// <summary>
    /// Every test starts from Season.New(5) with the garage career entered, so ids, cash and the
    /// job list begin the same each time.
    /// </summary>
    static Season Career() { var s = Season.New(5); s.EnterGarageCareer(); return s; }
    /// <summary>
    /// First throws when no job has FirstConcert set, so this relies on the career start containing
    /// the concert request.
    /// </summary>
    static Booking Concert(Season s) => s.Jobs.First(j => j.FirstConcert);
    static Booking Pickup(Season s, bool business)
    {
        // The Id comes from s.NextId, which is then advanced so it cannot clash with the season's
        // own jobs. Kit {0,1,1} asks for one each of items 1 and 2. LeadMinutes 30 is what
        // FirstSlotForOffer adds to the current minute.
        var b = new Booking { Id = s.NextId++, Created = s.Day, IsPickup = true, IsBusiness = business, Title = "t", Client = "c", Place = "p", Kit = new[] { 0, 1, 1 }, Nights = 1, Fee = 180, LeadMinutes = 30 };
        s.Jobs.Add(b); return b;
    }
    /// <summary>
    /// Game minutes are divided by 2.5 before AdvanceTime, so Minutes(s, 13) passes 5.2.
    /// </summary>
    static void Minutes(Season s, float minutes) => s.AdvanceTime(minutes / 2.5f);
    /// <summary>Picks a seed whose hidden test result finds the booking's next piece damaged.</summary>
    internal static void DamageNext(Season s, Booking b) => s.Seed = Enumerable.Range(0, 999).First(seed => { s.Seed = seed; return s.HasDamage(b); });

    [Fact]
    public void QuotesStayInStepsAndTheCustomerAnswersByBudget()
    {
        var s = Career(); var j = Concert(s); // 353, budget 110 % for id 1, by mail
        // Offers move only in steps of 5, so a step of 10 is refused. Five steps of +5 then reach
        // the cap.
        Assert.False(s.AdjustOffer(j, 10));
        for (int i = 0; i < 5; i++) Assert.True(s.AdjustOffer(j, 5));
        Assert.False(s.AdjustOffer(j, 5)); // +30 % is past the cap
        Assert.Equal(353, j.ReferenceFee);
        Assert.False(s.Work(j)); // a priced offer is not booked directly
        Assert.True(s.PaperQuote(j));
        // At +25 % the fee is 353 × 1.25 = 441.25, stored as 441. The customer's reply is due at
        // minute 12.
        Assert.Equal((441, QuoteReply.Waiting, 12), (j.Fee, j.Reply, j.ReplyMinute));
        // A second paper quote is refused while a reply is still waiting.
        Assert.False(s.PaperQuote(j));
        Minutes(s, 11); Assert.Equal(QuoteReply.Waiting, j.Reply);
        // At 13 minutes the reply arrives. 441 is over the customer's 110 % budget (388.3), so
        // they ask for a lower price.
        Minutes(s, 2); Assert.Equal(QuoteReply.Revise, j.Reply);
        Assert.Same(j, s.TakeCustomerReply());
        Assert.Equal("De klant vraagt om een lagere prijs.", s.Block(j));
        // Three steps of −5 bring the offer down from +25 % to +10 %.
        for (int i = 0; i < 3; i++) Assert.True(s.AdjustOffer(j, -5));
        Assert.True(s.PaperQuote(j));
        // The reissued quote gets the .2 suffix. Its fee is 353 × 1.10 = 388.3, kept as 388, which
        // is within budget, so the next reply is an approval.
        Assert.Equal(("OFF-0001.2", 388), (j.QuoteNumber, j.Fee));
        Minutes(s, 13);
        Assert.True(j.Approved);
    }

    [Fact]
    public void AppointmentsKeepToTheSlotRules()
    {
        var s = Career(); var j = Concert(s);
        Assert.False(s.ConfirmAppointment(j, 60, true)); // not quoted yet
        s.PaperQuote(j); Minutes(s, 13);
        Assert.Equal(60, s.FirstSlotForOffer(j)); // a later day opens at 09:00
        // 45 is before the 09:00 opening and 70 is off the 15-minute grid. A slot past LastSlot is
        // refused as well.
        Assert.False(s.ConfirmAppointment(j, 45, true));
        Assert.False(s.ConfirmAppointment(j, 70, true));
        Assert.False(s.ConfirmAppointment(j, j.LastSlot + 15, true));
        Assert.False(s.ConfirmAppointment(j, 60, false)); // the planner needs the licence
        Assert.True(s.ConfirmAppointment(j, 90, true));
        // A production is Scheduled on its planned day rather than Booked right away.
        Assert.Equal((Stage.Scheduled, 2, 90), (j.Stage, j.PlannedDay, j.PlannedMinute));
        var p = Pickup(s, false);
        s.PaperQuote(p); Minutes(s, 13);
        int first = s.FirstSlotForOffer(p);
        // A pickup's first slot falls on a 15-minute step, no earlier than now plus its lead time.
        Assert.Equal(0, first % 15);
        Assert.True(first >= s.WorkMinutes + p.LeadMinutes);
        Assert.True(s.ConfirmAppointment(p, first, true));
        // Confirming a pickup books it straight away, with a 180-minute window from the pickup
        // minute to the deadline.
        Assert.Equal((Stage.Booked, first, first + 180), (p.Stage, p.PickupMinute, p.DeadlineMinute));
        // This late in the day, Block returns the too-little-time message for a new pickup instead
        // of allowing an appointment.
        var t = Career(); t.WorkMinutes = 560;
        Assert.Equal("Te weinig tijd voor een afhaalafspraak.", t.Block(Pickup(t, true)));
    }

    [Fact]
    public void AProductionDrivesPastBarriersPlaysOneShowADayAndCompletes()
    {
        var s = Career(); var j = Concert(s);
        // Two nights are set so the show runs on two days. EndDay moves to the work day, where the
        // job is Booked and loading.
        j.Nights = 2; s.PaperQuote(j); Minutes(s, 13); s.ConfirmAppointment(j, 60, true);
        s.EndDay();
        Assert.Equal((Stage.Booked, ProductionStep.Loading), (j.Stage, j.Production));
        // Pick loads one piece at a time until each Loaded count matches Kit.
        for (int i = 0; i < 3; i++) while (j.Loaded[i] < j.Kit[i]) s.Pick(j, i, 1);
        // Work seals the load. Departure then waits for the planned minute 60, which is shown as
        // 09:00.
        Assert.True(s.Work(j));
        Assert.Equal("Vertrek gepland om 09:00.", s.Block(j));
        // Once 60 minutes have passed, Work starts the outbound drive.
        Minutes(s, 60);
        Assert.True(s.Work(j));
        Assert.Equal(ProductionStep.Outbound, j.Production);
        Assert.False(s.Drive(j, 20, j.BarrierLane)); // stops at the first barrier, a third of the way
        // Driving into the barrier lane stops the van at exactly a third of the route.
        Assert.Equal(j.Distance / 3f, j.RouteKm);
        Assert.True(s.Drive(j, 20, (j.Id + 2) % 3)); // the lane that neither barrier blocks
        Assert.Equal(ProductionStep.Setup, j.Production);
        // Three setup actions are followed by three actions of the first show, which leaves
        // Performances at 1.
        for (int i = 0; i < 3; i++) Assert.True(s.ProductionAction(j));
        for (int i = 0; i < 3; i++) Assert.True(s.ProductionAction(j));
        Assert.Equal((ProductionStep.Show, 1), (j.Production, j.Performances));
        Assert.True(s.BetweenShows(j));
        Assert.False(s.ProductionAction(j)); // one show a day
        // The next day allows the second night's show. Its three actions end in Strike.
        s.EndDay();
        for (int i = 0; i < 3; i++) Assert.True(s.ProductionAction(j));
        Assert.Equal(ProductionStep.Strike, j.Production);
        Assert.True(s.ProductionAction(j) && s.ProductionAction(j));
        Assert.True(s.Drive(j, 99, j.Id % 3)); // back, the barriers stand one lane further
        Assert.Equal(ProductionStep.Unloading, j.Production);
        // The reputation is kept before unloading so the +5 on completion can be checked.
        int rep = s.Reputation;
        while (j.Production == ProductionStep.Unloading) Assert.True(s.ProductionAction(j));
        // Completing the job returns it due today and not yet paid.
        Assert.Equal((Stage.Returned, s.Day, false, rep + 5), (j.Stage, j.Due, j.Paid, s.Reputation));
    }

    [Fact]
    public void ReturnsComeInLineAndTheDepositCoversRepairsAtMost()
    {
        var s = Career();
        var a = Pickup(s, false); var b = Pickup(s, false);
        // Both pickups are away, due on day 2, with a deposit of 20. Only b has a return slot (30,
        // which is 08:30).
        foreach (var p in new[] { a, b }) { p.Stage = Stage.Away; p.Due = 2; p.DepositReceived = 20; }
        b.ReturnSlot = 30;
        s.EndDay();
        Assert.Same(b, s.NextReturn());
        // b has a slot, so it is next in line, and a cannot be received ahead of it.
        Assert.False(s.ReceiveReturn(a));
        Assert.False(s.ReceiveReturn(b)); // before 08:30
        Minutes(s, 30);
        Assert.True(s.ReceiveReturn(b));
        Assert.False(s.SortReturn(b, false)); // not tested yet
        Assert.True(s.Examine(b));
        // Sorting against the hidden test result fails, so passing the opposite of HasDamage is
        // refused.
        Assert.False(s.SortReturn(b, !s.HasDamage(b)));
        // DamageNext reseeds the season so the next piece tests as damaged, and sorting it as
        // damaged succeeds.
        DamageNext(s, b);
        Assert.True(s.SortReturn(b, true));
        while (b.InspectionItem >= 0) { s.Examine(b); s.SortReturn(b, s.HasDamage(b)); }
        Assert.True(b.AwaitingRefund);
        // The repair bill of at least 24 is larger than the 20 deposit.
        Assert.True(b.RepairBill >= 24);
        int cash = s.Cash;
        Assert.True(s.SettleDeposit(b, true));
        // Settling with a deduction keeps only the 20 deposit even though the bill is 24 or more.
        // Cash rises by that 20 and the job is Returned.
        Assert.Equal((20, cash + 20, Stage.Returned), (b.DepositDeducted, s.Cash, b.Stage));
        s.EndDay();
        Assert.Equal(30, s.ReturnAppointment(a)); // overdue: expected at opening
        Minutes(s, 30);
        Assert.True(s.ReceiveReturn(a));
        while (a.InspectionItem >= 0) { s.Examine(a); s.SortReturn(a, s.HasDamage(a)); }
        cash = s.Cash;
        // Settling without a deduction refunds the whole deposit, so cash stays where it was.
        Assert.True(s.SettleDeposit(a, false));
        Assert.Equal((0, cash), (a.DepositDeducted, s.Cash));
    }

    [Fact]
    public void TheLicenceLastsADayRenewsWhileCashAllowsAndAutomates()
    {
        var s = Career();
        // Consultancy is refused without a licence.
        Assert.False(s.HireConsultant());
        int cash = s.Cash;
        Assert.True(s.ActivateLicense());
        // The licence costs 260, and a second activation on the same day is refused.
        Assert.Equal(cash - 260, s.Cash);
        Assert.False(s.ActivateLicense());
        Assert.True(s.HireConsultant());
        // Hiring the consultant quotes every open offer except the opening pickup.
        Assert.All(s.Jobs.Where(j => j.Stage == Stage.Offer && !j.OpeningPickup), j => Assert.True(j.QuoteDay > 0));
        s.EndDay();
        Assert.True(s.Licensed);
        // With 19 in cash the renewal fails at EndDay. Both Licensed and RenewLicense drop, and
        // the newest journal entry records why.
        s.Cash = 19;
        s.EndDay();
        Assert.False(s.Licensed || s.RenewLicense);
        Assert.Contains("Saldo te laag voor licentieverlenging.", s.Journal[0]);
        // Without a licence MakeQuote is refused.
        Assert.False(s.MakeQuote(s.Jobs.First(j => j.Stage == Stage.Offer)));
    }

    [Fact]
    public void LoansFollowIncomeAndInterestRoundsUp()
    {
        var s = Career();
        // With no income there is no credit at all.
        Assert.False(s.Borrow(1));
        s.Income = 500;
        Assert.False(s.Borrow(251));
        // Credit is half of income, so 500 gives 250: 251 is refused and 51 leaves 199. Interest
        // is 2 % of 51 = 1.02, rounded up to 2.
        Assert.True(s.Borrow(51));
        Assert.Equal((2, 199), (s.Interest, s.CreditAvailable));
        // Repaying more than the 51 owed is refused.
        Assert.False(s.Repay(52));
        int cash = s.Cash;
        s.EndDay();
        // EndDay charges the 65 overhead and the 2 interest.
        Assert.Equal(cash - 65 - 2, s.Cash);
        Assert.True(s.Repay(51));
        Assert.Equal(0, s.Interest);
        // The reserve holds each day's costs until the next departure plus its trip.
        var j = s.Jobs.First(b => !b.IsPickup && b.Stage == Stage.Offer);
        j.Stage = Stage.Scheduled; j.ServiceDay = s.Day + 2;
        // With departure two days away, the reserve is two days of 65 overhead plus the trip's
        // Travel cost.
        Assert.Equal(2 * 65 + j.Travel, s.ReservedCash);
        // Spending one more than cash minus the reserve is refused.
        Assert.False(s.CanSpend(s.Cash - s.ReservedCash + 1));
    }

    [Fact]
    public void StaffAreBookedOnceUnlockedAndCareForFreePieces()
    {
        var s = Career();
        Assert.False(s.AssignWorker(0, true));
        // A Returned booking stands in for a finished job, which unlocks staff.
        s.Jobs.Add(new Booking { Id = 99, Kit = new[] { 1, 0, 0 }, Stage = Stage.Returned, Title = "t", Client = "c" });
        Assert.False(s.AssignWorker(0, false)); // a freelancer needs a production
        int cash = s.Cash;
        Assert.True(s.AssignWorker(0, true));
        // An employee costs 105 up front and adds 35 a day to the base overhead of 65.
        Assert.Equal((cash - 105, 65 + 35), (s.Cash, s.Overhead));
        Assert.False(s.AssignWorker(0, true));
        Minutes(s, 30); // 20 minutes of cleaning, staff take 10 more
        Assert.Equal(1, s.CareDone.Sum());
        Assert.False(s.StartCare(CareKind.Cleaning)); // nothing in hand
        // Taking the loose item 2 leaves none of it free.
        Assert.True(s.TakeLooseItem(2));
        Assert.Equal(0, s.Free(2));
        Assert.True(s.StartCare(CareKind.Maintenance));
        // The item cannot go back while its maintenance is running. After 20 minutes the hand and
        // the task are both empty.
        Assert.False(s.ReturnLooseItem(2));
        Minutes(s, 20);
        Assert.Equal((0, CareKind.None), (s.HandItem, s.HandTask));
    }

    [Fact]
    public void AnOfflineShiftRunsOnlyWithStaffAndStopsAtTheNextReturn()
    {
        var s = Career();
        Assert.False(s.SetOfflineShift(true)); // no staff
        // The returned booking unlocks staff, and worker 1 is hired so the offline shift can run.
        s.Jobs.Add(new Booking { Id = 99, Kit = new[] { 1, 0, 0 }, Stage = Stage.Returned, Title = "t", Client = "c" });
        s.AssignWorker(1, true);
        Assert.True(s.SetOfflineShift(true));
        // A pickup due back today at slot 90 is where the shift must stop.
        var due = Pickup(s, false); due.Stage = Stage.Away; due.Due = 1; due.ReturnSlot = 90;
        long t = DateTime.UtcNow.Ticks;
        // A second MarkAway keeps the first time, so the whole absence counts.
        s.MarkAway(t); s.MarkAway(t + 5);
        Assert.Equal(t, s.AwaySinceUtc);
        Assert.True(s.ResumeShift(t + TimeSpan.FromSeconds(600).Ticks)); // 1500 game minutes, capped
        // Although 600 seconds away would be worth more, the clock stops at the return slot 90.
        Assert.Equal(90, s.WorkMinutes);
        Assert.EndsWith("retour bij de balie.", s.LastShiftReport);
        Assert.False(s.ResumeShift(t + TimeSpan.FromSeconds(700).Ticks)); // the absence is used up
        // With the clock paused, resuming runs no shift and clears the away time.
        s.MarkAway(t); s.ClockPaused = true;
        Assert.False(s.ResumeShift(t + TimeSpan.FromSeconds(60).Ticks));
        Assert.Equal(0, s.AwaySinceUtc);
    }
}
