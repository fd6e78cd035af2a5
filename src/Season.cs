/*
 * Holds the whole state of a fourteen-day equipment-rental season and applies each player action
 * and clock tick to it. Most actions, such as quoting, planning, packing, departing, receiving
 * returns, buying, borrowing and hiring, are guard-checked methods. When a precondition fails they
 * return false and change nothing. When they succeed they change Cash, Jobs or the stock counters
 * and prepend a line to Journal through Log. AdvanceTime turns real seconds into day minutes and,
 * on each slice, resolves quote replies, enforces deadlines, runs workshop care and lets staff
 * work; at minute 600 it calls EndDay, which charges daily costs, settles invoices and returns and
 * calls Arrivals for the next day's requests. Block explains why a booking cannot advance,
 * Transition moves it through Offer, Booked, Packed and Away, and the Career flag adds vehicles,
 * staff, live productions, licensing and calendar checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EventRental
{
    /// <summary>
    /// Every field is public and mutable, so all of them make up a saved season; PrepareWorkshop
    /// rebuilds the workshop arrays when a loaded value is null or has the wrong length.
    /// </summary>
    [Serializable]
    public class Season
    {
        /// <summary>
        /// Each new Booking takes NextId++, so ids are unique and grow in creation order; Agenda
        /// and Board use the id as their last tiebreak.
        /// </summary>
        public int Version = 1, Day = 1, Cash = 1450, Reputation = 45, Vans = 1, CrewLimit = 3, NextId = 1;
        /// <summary>
        /// InterruptedQuote is the Id of the draft set aside by the opening call, or 0 when there
        /// is none. Agenda ranks PinnedJob's rows third. CableWorkDay limits DoCableWork to one run
        /// per day. ServiceIncome adds up what cable work has earned.
        /// </summary>
        public int InterruptedQuote, PinnedJob, CableWorkDay, ServiceIncome;
        /// <summary>
        /// FollowupOffered makes the concert follow-up appear at most once. OfflineShift lets staff
        /// keep working while the player is away; EndDay switches it off.
        /// </summary>
        public bool FollowupOffered, OfflineShift;
        /// <summary>
        /// This is a UTC tick count in 100-nanosecond units (ResumeShift divides by 1e7 to get
        /// seconds). 0 means no absence is being recorded.
        /// </summary>
        public long AwaySinceUtc;
        public string LastShiftReport;
        /// <summary>
        /// Stock and Broken are indexed like Items. CareDone holds one counter per item per care
        /// kind at index code-1, where codes 1–3 are cleaning and 4–6 are maintenance (see
        /// TaskCode).
        /// </summary>
        public int[] Stock = { 2, 3, 1 }, Broken = new int[3], CareDone = new int[Items.Length * 2];
        public List<Booking> Jobs = new List<Booking>();
        public List<string> Journal = new List<string>();
        /// <summary>
        /// These are minutes after the 08:00 start, so lunch runs from 12:30 to 13:00.
        /// </summary>
        public const int LunchStart = 270, LunchEnd = 300;
        /// <summary>
        /// HandItem stores item index plus one, so 0 means empty hands. LastLunchDay allows one
        /// lunch per day.
        /// </summary>
        public int HandItem, CareDay, LastLunchDay;
        public CareKind HandTask;
        /// <summary>
        /// HandMinutes is progress on the task in hand. Eating stays true while WorkMinutes is
        /// below LunchUntil.
        /// </summary>
        public float HandMinutes, LunchUntil;
        public bool Career;
        /// <summary>
        /// StaffCare holds, per role, the care code that employee is working on, or 0 when idle.
        /// StaffProgress holds the minutes already spent on it.
        /// </summary>
        public int[] StaffCare = new int[RoleNames.Length];
        public float[] StaffProgress = new float[RoleNames.Length];
        /// <summary>
        /// FleetMask has one bit per vehicle index, Employees one bit per role and SpecialtyStock
        /// one bit per specialty.
        /// </summary>
        public int FleetMask, SelectedVehicle, Employees, SpecialtyStock;
        /// <summary>
        /// OpeningCallMade allows the day-one call only once. OpeningCallRinging stays true until
        /// EndDay and, meanwhile, halts offline shifts.
        /// </summary>
        public bool OpeningCallMade, OpeningCallRinging;
        public const int LastDay = 14;
        /// <summary>
        /// The 600 working minutes span 08:00 to 18:00.
        /// </summary>
        public const int DayMinutes = 600;
        /// <summary>
        /// One day takes 240 real seconds at normal speed, which is 2.5 game minutes per real
        /// second.
        /// </summary>
        public const float RealSecondsPerDay = 240f;
        public float WorkMinutes;
        /// <summary>
        /// Trips counts today's departures outside Career mode and is compared with Vans. Crew
        /// counts today's packing and repair tasks and is compared with CrewLimit. EndDay resets
        /// both.
        /// </summary>
        public int Trips, Crew;
        public static readonly string[] Vehicles = { "Eigen auto", "Auto met aanhanger", "Bestelbus", "Kleine vrachtauto", "Grote vrachtauto" };
        /// <summary>
        /// These arrays run parallel to Vehicles. Block compares VehicleCapacity with a job's
        /// CaseCount, and index 0 costs nothing.
        /// </summary>
        public static readonly int[] VehicleCapacity = { 3, 5, 8, 12, 18 }, VehiclePrice = { 0, 520, 1450, 2800, 4800 };
        public static readonly string[] RoleNames = { "Stagehand", "Chauffeur", "Showtechnicus" };
        /// <summary>
        /// Freelancers are paid per production. A permanent hire pays three days of Salary up
        /// front, and Salary then joins Payroll every day.
        /// </summary>
        public static readonly int[] FreelanceFee = { 85, 70, 95 }, Salary = { 35, 30, 45 };
        /// <summary>
        /// A performance is complete after one ProductionAction per cue.
        /// </summary>
        public static readonly string[] Cues = { "Open de zangmicrofoon", "Zet het refrein in het licht", "Fade uit op het slotakkoord" };
        public static readonly string[] SpecialtyNames = { "Draadloze microfoonset", "Projector met scherm" };
        /// <summary>
        /// SpecialtyMilestones gives the number of completed jobs each purchase needs.
        /// </summary>
        public static readonly int[] SpecialtyPrices = { 260, 590 }, SpecialtyMilestones = { 1, 3 };
        public static readonly string[] Items = { "PA-speaker", "LED-spot", "Podiumdeel" };
        public static readonly string[] Short = { "PA", "LED", "POD" };
        /// <summary>
        /// All four arrays run parallel to Items: purchase price, repair cost (also the deposit
        /// deduction), per-piece pickup rate and per-piece production rate.
        /// </summary>
        public static readonly int[] Prices = { 310, 180, 245 }, RepairPrices = { 42, 24, 32 }, CollectionRates = { 80, 35, 65 }, ProductionRates = { 87, 45, 80 };
        /// <summary>
        /// Seed feeds both the daily Random in Arrivals and the damage hash, so one seed replays
        /// the same season.
        /// </summary>
        public int Income, Expenses, Seed;
        public bool Finished;
        public bool HasWarehouse;

        /// <summary>
        /// Each row holds title, place, client and brief, and Kits at the same index gives its
        /// piece counts per item.
        /// </summary>
        private static readonly string[][] Events =
        {
            new[] {"Kadeconcert","Rotterdam","Podium aan de Maas","Wat kost een set voor zang en gitaar op de kade? Graag inclusief opbouw en iemand achter de mengtafel."},
            new[] {"Licht op de Markt","Gouda","Stichting Marktplein","We zoeken warm podiumlicht voor het marktplein. Kunnen jullie het podium en de spots ook opbouwen?"},
            new[] {"Tuinbruiloft","Delft","Atelier Bloem","Kunnen jullie de ceremonie tussen de fruitbomen versterken? Ook achterin moet het jawoord te horen zijn."},
            new[] {"Clubnacht Noord","Rotterdam","Club Perron","Voor onze dj zoeken we geluid en licht in de kleine zaal. Sturen jullie ons een prijs inclusief bediening?"},
            new[] {"Film in het Park","Leiden","Buitenbeeld","Voor de film spreekt onze presentator het publiek toe. Kunnen jullie een podium en twee speakers verzorgen?"},
            new[] {"De Makersbeurs","Schiedam","Collectief Stroom","Onze makers geven demonstraties op het binnenplein. Wat kost een laag podium met spraakversterking?"},
            new[] {"Zondagsjazz","Dordrecht","Jazzwerf","Er speelt een kwartet op de werf. Kunnen jullie podium, licht en geluid leveren? Laden kan bij de zijdeur."},
            new[] {"Modeshow West","Den Haag","Studio Vouw","We willen de catwalk van twee kanten uitlichten. Kun je een offerte sturen voor de set en de bediening?"}
        };
        /// <summary>
        /// Arrivals clones these kits, so editing a booking's Kit never changes the template.
        /// </summary>
        private static readonly int[][] Kits = { new[] {2,1,0},new[] {0,3,1},new[] {1,1,0},new[] {2,3,0},new[] {2,0,1},new[] {1,0,2},new[] {2,2,1},new[] {0,4,1} };

        /// <summary>
        /// Cable work is possible only when FreeCash is negative, once per day, at the garage, with
        /// empty hands and with 20 minutes left in the day.
        /// </summary>
        public bool CanDoCableWork => Career && !Finished && !ClockPaused && AtGarage(ActiveProduction) && !Eating && CableWorkDay != Day && FreeCash < 0 && HandItem == 0 && CarriedItemPlusOne == 0 && WorkMinutes + 20f < DayMinutes;
        /// <summary>
        /// Pays 75 and uses 20 game minutes. The real-second figure undoes AdvanceTime's scaling:
        /// at fast clock 4800/(600×3) ≈ 2.67 s, and 2.67×3×600/240 = 20 minutes. ClockRate cannot
        /// be 0 here because the guard excludes a paused clock.
        /// </summary>
        public bool DoCableWork()
        {
            if (!CanDoCableWork) return false;
            CableWorkDay = Day;
            ServiceIncome += 75;
            Cash += 75;
            AdvanceTime(4800f / (DayMinutes * ClockRate));
            Log("Twee kabelhaspels van de buurman getest en opgerold. Direct " + Money(75) + " ontvangen.");
            return true;
        }
        /// <summary>
        /// Staff are available if anyone is permanently employed or the running production has
        /// hired freelancers.
        /// </summary>
        public bool HasShiftStaff => Employees != 0 || (ActiveProduction != null && ActiveProduction.Freelancers != 0);
        /// <summary>
        /// Enabling fails without staff. Any change also clears a pending absence timestamp.
        /// </summary>
        public bool SetOfflineShift(bool enable) { if (Finished || enable == OfflineShift || (enable && !HasShiftStaff)) return false; OfflineShift = enable; AwaySinceUtc = 0; return true; }
        /// <summary>
        /// Only the first call records a time, so later calls do not shorten the absence.
        /// </summary>
        public void MarkAway(long utcTicks) { if (AwaySinceUtc == 0 && OfflineShift && HasShiftStaff && !ClockPaused && !Finished) AwaySinceUtc = utcTicks; }
        /// <summary>
        /// Simulates staff work for the real time the player was away, and stops where a player
        /// decision is needed.
        /// </summary>
        public bool ResumeShift(long utcTicks)
        {
            var since = AwaySinceUtc;
            // The timestamp is cleared before any check, so a second call with the same ticks does
            // nothing.
            AwaySinceUtc = 0;
            if (since <= 0 || utcTicks <= since || !OfflineShift || !HasShiftStaff || ClockPaused || Finished) return false;
            // Elapsed seconds scale to game minutes and are capped at one day. For example, 60 s
            // away gives 60×600/240 = 150 minutes.
            var budget = (float)Math.Min(DayMinutes, (utcTicks - since) / 1e7 * DayMinutes / RealSecondsPerDay);
            var startMinute = WorkMinutes;
            PrepareWorkshop();
            var careBefore = CareDone.Sum();
            var next = NextReturn();
            // Time halts at the next counter return: immediately if one is already in inspection,
            // otherwise at its appointment.
            float stop = next == null ? DayMinutes : next.Stage == Stage.Inspection ? WorkMinutes : ReturnAppointment(next);
            // Pickups still waiting to be handed over also cap the shift at their pickup minute.
            foreach (var pickup in Jobs.Where(j => j.IsPickup && (j.Stage == Stage.Booked || j.Stage == Stage.Packed))) stop = Math.Min(stop, pickup.PickupMinute);
            while (budget > 0.001f && WorkMinutes < stop && HasShiftStaff)
            {
                var job = ActiveProduction;
                // The loop breaks when the player must act: something is carried, the phone rings,
                // the role is unstaffed, cases are sealed, a return is in hand, or today's show is
                // already done.
                if (HandItem != 0 || CarriedItemPlusOne != 0 || OpeningCallRinging || (job != null && (!Staffed(job) || job.Stage == Stage.Packed || job.ReturnInHand || (job.Production == ProductionStep.Show && BetweenShows(job)))) || (job == null && Employees == 0)) break;
                var lunch = LunchTime;
                // Steps are at most one minute and never cross 12:30 or 13:00, so LunchTime stays
                // accurate for each slice.
                var step = Math.Min(1f, Math.Min(budget, stop - WorkMinutes));
                if (WorkMinutes < LunchStart) step = Math.Min(step, LunchStart - WorkMinutes);
                if (lunch) step = Math.Min(step, LunchEnd - WorkMinutes);
                WorkMinutes += step; budget -= step;
                TickWorkshop(step, lunch);
                // During lunch the crew only keeps working when the production is away from the
                // garage.
                if (!lunch || !AtGarage(job)) CrewTick(step);
                foreach (var reply in Jobs.Where(j => j.Stage == Stage.Offer && j.Reply == QuoteReply.Waiting && WorkMinutes >= j.ReplyMinute)) ResolveQuote(reply);
                if (job != null && job.Stage == Stage.Returned) break;
            }
            // Rather than calling EndDay, the shift pauses the clock at the end of the day.
            if (WorkMinutes >= DayMinutes) ClockPaused = true;
            var careDone = CareDone.Sum() - careBefore;
            // The "retour bij de balie" note is added only when the shift stopped exactly at the
            // next return's appointment.
            LastShiftReport = "Personeelsdienst " + ClockText((int)startMinute) + "–" + ClockText((int)WorkMinutes) + (careDone > 0 ? " · " + careDone + " werkplaatstaken klaar" : "") + (next != null && WorkMinutes >= stop && stop == ReturnAppointment(next) ? " · retour bij de balie" : "") + ".";
            Log(LastShiftReport);
            return true;
        }
        /// <summary>
        /// Adds the follow-up speech request once, after the first concert has been returned and
        /// paid, and dates it on the first free day.
        /// </summary>
        void OfferConcertFollowup()
        {
            if (!Career || Finished || FollowupOffered || Day >= LastDay || !Jobs.Any(j => j.FirstConcert && j.Stage == Stage.Returned && j.Paid)) return;
            int day = Day + 1;
            while (day <= LastDay && Jobs.Any(j => !j.IsPickup && HoldsReservation(j) && j.WorkDay <= day && ReservedThrough(j) >= day)) ++day;
            if (day > LastDay) return;
            FollowupOffered = true;
            Jobs.Add(new Booking { Id = NextId++, Created = Day, ServiceDay = day, ConcertEncore = true, Client = "Podium aan de Maas", Title = "Toespraak op de kade", Place = "Rotterdam", Nights = 1, Distance = 12, Kit = new[] { 1, 1, 0 }, Fee = 285, Brief = "Dank voor het Kadeconcert! We kregen complimenten over het geluid. Kun je onze spreker bij de volgende toespraak versterken en uitlichten? We ontvangen graag weer een offerte." });
            Log("De podiummeester mailt je opnieuw voor een toespraak op de kade.");
        }
        /// <summary>
        /// Computes the cash to keep back: days until the next departure times the daily costs,
        /// plus that departure's travel if no fuel code covers it. For example, next departure in 2
        /// days, Overhead 65, no loan, travel 40: 2×65+40 = 170.
        /// </summary>
        int Reserve(int extraDaily, bool newLicense)
        {
            if (!Career || Finished) return 0;
            var next = NextDeparture;
            // With nothing scheduled, one day of costs is reserved, or none on the last day.
            int days = next == null ? (Day < LastDay ? 1 : 0) : Math.Max(0, next.WorkDay - Day);
            // newLicense adds the licence fee before RenewLicense is set, so ActivateLicense
            // reserves for it too.
            int daily = Overhead + Interest + extraDaily + (RenewLicense || newLicense ? LicensePrice : 0);
            return days * daily + (next != null && next.FuelCode == 0 ? next.Travel : 0);
        }
        public int ReservedCash => Reserve(0, false);
        public int FreeCash => Cash - ReservedCash;
        /// <summary>
        /// Cash minus the reserve must cover the price. extraDaily lets a purchase that raises
        /// daily costs include them in the check.
        /// </summary>
        public bool CanSpend(int price, int extraDaily = 0, bool newLicense = false) => price >= 0 && Cash - Reserve(extraDaily, newLicense) >= price;
        /// <summary>
        /// A fuel code is possible only for the active, not yet departed delivery when cash is
        /// below travel but the fee covers it.
        /// </summary>
        public bool NeedsFuelCode(Booking job) => Career && !Finished && job != null && !job.IsPickup && job == ActiveProduction && (job.Stage == Stage.Booked || job.Stage == Stage.Packed) && job.FuelCode == 0 && Cash < job.Travel && job.Fee >= job.Travel;
        public bool RequestFuelCode(Booking job)
        {
            if (!NeedsFuelCode(job)) return false;
            // The client's code pays for the trip, so departure skips Spend(Travel), and Miss
            // clears the code again.
            job.FuelCode = job.Travel;
            Log(job.Client + " stuurt een tankcode van " + Money(job.FuelCode) + ". Resterend " + Money(job.InvoiceAmount) + ".");
            return true;
        }
        /// <summary>
        /// The return can be moved only once (ReturnSlot 0) and only before the booking is due
        /// back.
        /// </summary>
        public bool CanMoveNoor(Booking j) => !Finished && j != null && j.OpeningPickup && j.ReturnSlot == 0 && (j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Away) && (j.Stage != Stage.Away || j.Due > Day || (j.Due == Day && WorkMinutes < j.ReturnMinute));
        public bool MoveNoor(Booking j)
        {
            if (!CanMoveNoor(j)) return false;
            // 315 minutes after opening is 13:15.
            j.ReturnSlot = 315;
            Log("Noor brengt haar LED-spot om 13:15 terug bij de balie.");
            return true;
        }
        /// <summary>
        /// Builds the to-do list from every job that has not been missed. Each row gets a priority,
        /// day and minute and is sorted at the end.
        /// </summary>
        public List<AgendaEntry> Agenda()
        {
            var rows = new List<AgendaEntry>();
            foreach (var j in Jobs)
            {
                if (j.Stage == Stage.Missed) continue;
                // This local function captures the current j, so every row points at the job that
                // produced it.
                void Add(AgendaAction action, string title, string detail, int priority, int day, int minute) => rows.Add(new AgendaEntry { Job = j, Action = action, Title = title, Detail = detail, Priority = priority, Day = day, Minute = minute });
                if (j.IsPickup && (j.Stage == Stage.Away || j.Stage == Stage.Inspection))
                {
                    // The return can be taken now if it is due today or earlier and it is already
                    // in inspection or its appointment time has passed.
                    var ready = j.Due <= Day && (j.Stage == Stage.Inspection || WorkMinutes >= ReturnAppointment(j));
                    Add(AgendaAction.Return, ready ? "Neem de retour aan bij de balie" : "Retour aan de afhaalbalie", j.Client + " · " + ClockText(ReturnAppointment(j)) + " · borg " + Money(j.DepositReceived), ready ? 1 : 7, j.Due, ReturnAppointment(j));
                }
                if (j.Stage == Stage.Booked || j.Stage == Stage.Packed || j == ActiveProduction)
                {
                    if (NeedsFuelCode(j)) Add(AgendaAction.Fuel, "Bel voor een tankcode", "Rit " + Money(j.Travel) + " · saldo " + Money(Cash) + " · tekort " + Money(j.Travel - Cash), 0, Day, 0);
                    var task = j.IsPickup ? "Zet de afhaling klaar" : "Laad de cases";
                    // Once every case is loaded, the task changes to sealing.
                    if (j.Stage == Stage.Booked && j.Loaded.Sum() == j.CaseCount) task = "Verzegel de cases";
                    if (j.Stage == Stage.Packed) task = j.IsPickup ? "Geef de bestelling mee" : "Vertrek vanaf het laadvlak";
                    // This branch applies to the active production, which is Away while
                    // travelling, performing or unloading.
                    if (j.Stage == Stage.Away) task = j.Driving ? "Rijd naar " + (j.Production == ProductionStep.Outbound ? j.Place : "de garage") : j.Production == ProductionStep.Setup ? "Bouw het podium op" : j.Production == ProductionStep.Show ? "Draai de show" : j.Production == ProductionStep.Strike ? "Breek de show af" : "Los de cases en berg ze op";
                    Add(AgendaAction.Pack, task, j.Stage == Stage.Away ? j.Place : j.Loaded.Sum() + "/" + j.CaseCount + " geladen · " + ClockText(j.PlannedMinute), 2, Day, j.PlannedMinute);
                }
                else if (j.Stage == Stage.Scheduled) Add(AgendaAction.Scheduled, "Vertrek naar " + j.Place, ClockText(j.PlannedMinute) + " · rit " + Money(j.Travel), 7, j.WorkDay, j.PlannedMinute);
                // Jobs on account show either an invoice step or, after sending, a payment wait on
                // PaymentDueDay.
                if (j.OnAccount && j.Billable && !j.Paid)
                {
                    if (j.InvoiceSentDay == 0) Add(AgendaAction.Invoice, j.InvoiceDay == 0 ? "Maak de factuur" : "Verstuur de factuur", j.Client + " · " + Money(j.InvoiceAmount), 3, Day, 0);
                    else Add(AgendaAction.Payment, "Wacht op betaling", Money(j.InvoiceAmount) + " · " + j.Client, 8, j.PaymentDueDay, 0);
                }
                // Offer rows follow a fixed order: approved, waiting, opening callback, ongoing or
                // first quote, plain request.
                if (j.Stage == Stage.Offer && j.WorkDay >= Day)
                {
                    if (j.Approved) Add(AgendaAction.Plan, "Spreek een tijd af", j.Client + " heeft je prijs goedgekeurd", 4, Day, 0);
                    else if (j.Reply == QuoteReply.Waiting) Add(AgendaAction.Reply, "Wacht op de klant", j.Client + " bekijkt je offerte", 8, Day, j.ReplyMinute);
                    else if (j.OpeningPickup) Add(AgendaAction.Recall, "Bel Noor terug", "Eén LED-spot voor de buurtborrel", 6, Day, 0);
                    else if (j.Id == InterruptedQuote || j.FirstConcert || j.ConcertEncore || j.Reply == QuoteReply.Revise) Add(AgendaAction.Quote, j.Reply == QuoteReply.Revise ? "Herzie de prijs" : j.Id == InterruptedQuote ? "Ga verder met je offerte" : j.ConcertEncore ? "Offreer de toespraak" : "Maak je eerste offerte", j.Client, 5, Day, 0);
                    else Add(AgendaAction.Request, "Bekijk de aanvraag", j.Client, 11, j.WorkDay, 0);
                }
                if (j.FirstConcert && j.PaidDay == Day && j.Paid) Add(AgendaAction.Receipt, "Je eerste concert is betaald", j.Client + " · " + Money(j.InvoiceAmount) + " ontvangen", 7, Day, 0);
            }
            // Priorities 0–2 stay first, the pinned job's rows take rank 3 and all others move up
            // by one. For example, a pinned Quote row (5) sorts as 3, ahead of an unpinned Invoice
            // row (3→4).
            return rows.OrderBy(r => r.Priority < 3 ? r.Priority : r.Job.Id == PinnedJob ? 3 : r.Priority + 1).ThenBy(r => r.Day).ThenBy(r => r.Minute).ThenBy(r => r.Job.Id).ToList();
        }

        /// <summary>
        /// The licence counts only on the day it was paid for; EndDay renews it each morning.
        /// </summary>
        public bool Licensed => SoftwareOwned && LicenseDay == Day;
        public int CreditLimit => Income / 2;
        public int CreditAvailable => Math.Max(0, CreditLimit - Loan);
        /// <summary>
        /// Daily interest is 2% rounded up: Loan 100 gives 2, Loan 101 gives (101+49)/50 = 3. The
        /// long sum keeps a large loan from overflowing.
        /// </summary>
        public int Interest => (int)((Loan + 49L) / 50);
        /// <summary>
        /// Credit is capped at half of all income received, less what is already borrowed.
        /// </summary>
        public bool Borrow(int amount) { if (Finished || amount <= 0 || amount > CreditAvailable) return false; Loan += amount; Cash += amount; Log(Money(amount) + " geleend bij de bank."); return true; }
        public bool Repay(int amount) { if (Finished || amount <= 0 || amount > Cash || amount > Loan) return false; Loan -= amount; Cash -= amount; Log(Money(amount) + " afgelost."); return true; }
        /// <summary>
        /// The first activation also buys the software: 240+20 = 260. Later activations cost 20.
        /// </summary>
        public bool ActivateLicense() { var price = LicensePrice + (SoftwareOwned ? 0 : SoftwarePrice); if (Finished || Licensed || !CanSpend(price, 0, true)) return false; Spend(price); SoftwareOwned = true; RenewLicense = true; LicenseDay = Day; Log("Verhuurlicentie actief. Betaald " + Money(price) + "."); AutomateDocuments(); return true; }
        /// <summary>
        /// The consultant needs an active licence and is a one-time purchase. It turns automation
        /// on and runs it at once.
        /// </summary>
        public bool HireConsultant() { if (Finished || !Licensed || ConsultantHired || !CanSpend(ConsultancyPrice)) return false; Spend(ConsultancyPrice); ConsultantHired = AutoDocuments = true; Log("Consultancy afgerond. Documenten worden automatisch verwerkt."); AutomateDocuments(); return true; }
        public bool SetAutomation(bool enabled) { if (Finished || !Licensed || !ConsultantHired || AutoDocuments == enabled) return false; AutoDocuments = enabled; if (enabled) AutomateDocuments(); return true; }
        public bool MakeQuote(Booking job) { if (!Licensed) return false; return RecordQuote(job); }

        /// <summary>
        /// An offer can be quoted if it arrived today or is for a future day, has no pending quote
        /// unless a revision was asked, and its deadline has not passed.
        /// </summary>
        public bool CanOffer(Booking job) => !Finished && job != null && Jobs.Contains(job) && job.Stage == Stage.Offer && (job.Created == Day || job.WorkDay > Day || (job.WorkDay == Day && job.QuoteDay > 0)) && (job.QuoteDay == 0 || job.Reply == QuoteReply.Revise) && (job.WorkDay > Day || job.DeadlineMinute == 0 || WorkMinutes < job.DeadlineMinute);

        /// <summary>
        /// Only steps of ±5 percent are allowed, within −20 to +25. ReferenceFee saves the original
        /// fee before the first change.
        /// </summary>
        public bool AdjustOffer(Booking job, int delta)
        {
            if (!Career || !CanOffer(job) || Math.Abs(delta) != 5) return false;
            var next = job.PricePercent + delta;
            if (next < -20 || next > 25) return false;
            if (job.ReferenceFee == 0) job.ReferenceFee = job.Fee;
            job.PricePercent = next;
            return true;
        }
        /// <summary>
        /// Outside Career a quote is only recorded. In Career the fee becomes the proposed price
        /// and a reply is scheduled 12 minutes later by mail or 5 minutes later otherwise.
        /// </summary>
        private bool RecordQuote(Booking job)
        {
            if (!CanOffer(job)) return false;
            if (Career)
            {
                if (job.ReferenceFee == 0) job.ReferenceFee = job.Fee;
                job.Fee = job.ProposedPrice;
                job.Reply = QuoteReply.Waiting;
                ++job.QuoteRevision;
                job.ReplyMinute = (int)WorkMinutes + (job.ByMail ? 12 : 5);
            }
            job.QuoteDay = Day;
            if (InterruptedQuote == job.Id) InterruptedQuote = 0;
            Log("Offerte " + job.Id + " verstuurd aan " + job.Client + " voor " + Money(job.Fee) + ".");
            return true;
        }
        /// <summary>
        /// Today's slots round up to the next quarter hour, and not before the pickup minute. For
        /// example, WorkMinutes 62.3 → 63 → (63+14)/15×15 = 75 (09:15).
        /// </summary>
        public int FirstSlot(Booking job) => job.WorkDay > Day ? FirstSlotForOffer(job) : ((Math.Max((int)Math.Ceiling(WorkMinutes), job.IsPickup ? job.PickupMinute : 0) + 14) / 15) * 15;
        /// <summary>
        /// A pickup needs 45 minutes before closing, and may only move while more than 21 minutes
        /// remain before its current time. Planning the same slot again is rejected.
        /// </summary>
        public bool CanPlan(Booking job, int minute) => !Finished && Licensed && job != null && Jobs.Contains(job) && (job.Stage == Stage.Booked || job.Stage == Stage.Packed || job.Stage == Stage.Scheduled) && minute >= FirstSlot(job) && minute % 15 == 0 && (job.ReferenceFee == 0 || minute <= job.LastSlot) && minute < (job.DeadlineMinute > 0 ? job.DeadlineMinute : DayMinutes) && (!job.IsPickup || (minute + 45 < DayMinutes && (minute == job.PickupMinute || WorkMinutes < job.PickupMinute - 21))) && (job.PlannedDay != job.WorkDay || job.PlannedMinute != minute);
        public bool Plan(Booking job, int minute) { if (!CanPlan(job,minute)) return false; SetAppointment(job,minute); Log(job.Title + " ingepland om " + ClockText(minute) + "."); return true; }
        /// <summary>
        /// A pickup's window closes 180 minutes after the slot, or 210 for business clients, and
        /// never after the end of the day.
        /// </summary>
        private void SetAppointment(Booking job,int minute) { job.PlannedDay=Math.Max(Day,job.WorkDay); job.PlannedMinute=minute; if(job.IsPickup){job.PickupMinute=minute; job.DeadlineMinute=Math.Min(DayMinutes,minute+(job.IsBusiness?210:180));} }
        public bool MakeInvoice(Booking job) { if (Finished || (!Licensed && !Career) || job == null || !Jobs.Contains(job) || job.InvoiceDay != 0 || !job.Billable) return false; job.InvoiceDay = Day; Log("Huurfactuur " + job.Id + " aangemaakt voor " + job.Client + " · " + Money(job.InvoiceAmount) + "."); return true; }
        /// <summary>
        /// Only on-account unpaid jobs get a due date, two days after sending. EndDay collects
        /// payment when that day arrives.
        /// </summary>
        public bool SendInvoice(Booking job) { if (Finished || job == null || !Jobs.Contains(job) || !job.Billable || job.InvoiceDay == 0 || job.InvoiceSentDay != 0) return false; job.InvoiceSentDay = Day; if (job.OnAccount && !job.Paid) job.PaymentDueDay = Day + 2; Log("Factuur HU-" + job.Id.ToString("0000") + " verstuurd aan " + job.Client + "."); return true; }
        public int OpenInvoices => Jobs.Where(j => j.OnAccount && j.InvoiceSentDay > 0 && !j.Paid).Sum(j => j.InvoiceAmount);
        /// <summary>
        /// Runs each document step in order, so one pass can quote, plan, create an invoice and
        /// send it. Every step still goes through its own guard.
        /// </summary>
        private void AutomateDocuments()
        {
            if (!Licensed || !ConsultantHired || !AutoDocuments || Finished) return;
            foreach (var job in Jobs)
            {
                if (job.Stage == Stage.Offer && job.QuoteDay == 0 && !job.OpeningPickup) MakeQuote(job);
                if ((job.Stage == Stage.Booked || job.Stage == Stage.Packed) && job.PlannedDay == 0) Plan(job, FirstSlot(job));
                if (job.Billable && job.InvoiceDay == 0) MakeInvoice(job);
                if (job.Billable && job.InvoiceSentDay == 0) SendInvoice(job);
            }
        }
        /// <summary>
        /// The warehouse cart lets Unload add two pieces at once instead of one.
        /// </summary>
        public bool BuyCart() { if (Finished || HasCart || !HasWarehouse || !CanSpend(CartPrice)) return false; Spend(CartPrice); HasCart = true; Log("Magazijnkar aangeschaft. Twee gelijke flightcases per looprit."); return true; }
        public bool FastClock;
        public bool ClockPaused;
        public int ClockRate => ClockPaused ? 0 : FastClock ? 3 : 1;
        /// <summary>
        /// Turns elapsed minutes into clock time from 08:00, clamped to the day. For example, 135 →
        /// 615 → "10:15".
        /// </summary>
        public static string ClockText(int elapsed) { var minute = 480 + Math.Max(0, Math.Min(DayMinutes, elapsed)); return (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00"); }
        /// <summary>
        /// CarriedItemPlusOne uses the same plus-one coding as HandItem. CarriedForBooking is the
        /// id of the booking being carried for, which CrewTick checks.
        /// </summary>
        public int CarriedItemPlusOne, CarriedForBooking, CarriedPieces;
        public bool HasCart;
        public int CollectionBoardDay;
        public const int SoftwarePrice = 240, LicensePrice = 20, ConsultancyPrice = 180, CartPrice = 390, WarehousePrice = 850;
        public bool SoftwareOwned, RenewLicense, ConsultantHired, AutoDocuments, HideGuide;
        public int LicenseDay, Loan;
        /// <summary>
        /// Holds only the most recent reply. TakeCustomerReply hands it out once and then clears
        /// it.
        /// </summary>
        Booking latestCustomerReply;

        /// <summary>
        /// A quote is accepted when the fee is within the customer's budget; otherwise the customer
        /// asks for a revision.
        /// </summary>
        private void ResolveQuote(Booking j){j.Reply=j.Fee<=j.CustomerBudget?QuoteReply.Accepted:QuoteReply.Revise;latestCustomerReply=j;Log(j.Client+(j.Approved?" gaat akkoord met de offerte.":" vraagt om een lagere prijs."));}
        public Booking TakeCustomerReply(){var job=latestCustomerReply;latestCustomerReply=null;return job;}
        /// <summary>
        /// Converts real seconds to game minutes and runs them in slices, each with workshop, crew,
        /// reply and deadline checks. For example, 2 s at fast clock gives 2×3×600/240 = 15
        /// minutes.
        /// </summary>
        public void AdvanceTime(float realSeconds)
        {
            // The !(x > 0) test also rejects NaN.
            if (Finished || ClockPaused || !(realSeconds>0f) || float.IsInfinity(realSeconds)) return;
            var remaining=realSeconds*ClockRate*DayMinutes/RealSecondsPerDay;
            while(remaining>0f && !Finished)
            {
                // On the last day, after closing, an unfinished production keeps working in
                // 6-minute crew ticks while the clock stays at 600.
                if(WorkMinutes>=DayMinutes && Day==LastDay && ActiveProduction!=null){CrewTick(Math.Min(remaining,6f));return;}
                var step=Math.Min(remaining,DayMinutes-WorkMinutes);
                var lunch=LunchTime;
                // With employees, slices stop at the lunch boundaries so workshop and crew see the
                // right lunch state.
                if(Career && Employees!=0){if(WorkMinutes<LunchStart)step=Math.Min(step,LunchStart-WorkMinutes);else if(lunch)step=Math.Min(step,LunchEnd-WorkMinutes);}
                // With any staff, slices are at most 3 minutes so automatic work happens at a
                // steady pace.
                if(Career && (Employees!=0||(ActiveProduction!=null && ActiveProduction.Freelancers!=0)))step=Math.Min(step,3f);
                WorkMinutes+=step; remaining-=step;
                if(Career){OpenScheduledProduction();PrepareWorkshop();TickWorkshop(step,lunch);if(!lunch||!AtGarage(ActiveProduction))CrewTick(step);}
                foreach(var j in Jobs)
                {
                    if(j.Stage==Stage.Offer&&j.Reply==QuoteReply.Waiting&&WorkMinutes>=j.ReplyMinute)ResolveQuote(j);
                    // A passed deadline drops an unbooked offer without penalty, but Miss costs
                    // reputation for booked, packed or scheduled jobs.
                    if(j.WorkDay<=Day&&j.DeadlineMinute>0&&WorkMinutes>=j.DeadlineMinute)
                    {
                        if(j.Stage==Stage.Offer){j.Stage=Stage.Missed;}
                        else if(j.Stage==Stage.Booked||j.Stage==Stage.Packed||j.Stage==Stage.Scheduled)Miss(j);
                    }
                }
                // EndDay either resets WorkMinutes to 0 and the loop continues into the new day,
                // or leaves it at 600 on the last day and the loop stops.
                if(WorkMinutes>=DayMinutes){EndDay();if(WorkMinutes>=DayMinutes)break;}
            }
        }
        private void Miss(Booking j){j.FuelCode=0;j.Stage=Stage.Missed;Reputation=Math.Max(0,Reputation-6);Log("Levering gemist: "+j.Title+". Reputatie −6.");}
        /// <summary>
        /// Needs two completed jobs. Vans is raised to 2, so the 25 daily van cost is reserved when
        /// there was only one.
        /// </summary>
        public bool OpenWarehouse(){ if(Finished||HasWarehouse||Completed<2||!CanSpend(WarehousePrice,Vans<2?25:0))return false; Spend(WarehousePrice); HasWarehouse=true; Stock[0]++;Stock[1]++;Stock[2]++; Vans=Math.Max(Vans,2); Log("De garage is naar achteren uitgebouwd. De langere stellingen bieden ruimte voor drie extra verhuurstukken." );return true; }

        public static Season New(int seed)
        {
            var season = new Season { Seed = seed };
            season.Arrivals();
            season.Log("De garage is open. Je eerste aanvragen liggen klaar.");
            return season;
        }

        /// <summary>
        /// Dutch grouping, for example 1450 → "€ 1.450".
        /// </summary>
        public static string Money(int v) => "€ " + v.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("nl-NL"));
        public int Completed => Jobs.Count(j => j.Stage == Stage.Returned);
        public int HeldDeposits => Jobs.Where(j => j.Stage == Stage.Away || j.Stage == Stage.Inspection).Sum(j => j.DepositReceived);
        public int RecoveredRepairs => Jobs.Sum(j => j.DepositDeducted);
        public bool FestivalDone => Jobs.Any(j => j.Headliner && j.Stage == Stage.Returned);
        /// <summary>
        /// Winning needs the festival returned and cash at least equal to the loan.
        /// </summary>
        public bool Won => FestivalDone && Cash - Loan >= 0;
        /// <summary>
        /// For example, Vans 2 and CrewLimit 4 with no staff: 65+25+15 = 105 per day.
        /// </summary>
        public int Overhead => 65 + (Vans - 1) * 25 + (CrewLimit - 3) * 15 + Payroll;
        /// <summary>
        /// Counts usable pieces of an item now: stock minus broken, reserved and in the workshop.
        /// Jobs in inspection or unloading hold only what has not been checked yet.
        /// </summary>
        public int Free(int i)
        {
            int reserved = 0;
            foreach (var j in Jobs)
                if (j.Stage == Stage.Inspection || j.Production == ProductionStep.Unloading)
                    reserved += j.Remaining(i);
                else if (j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Away)
                    reserved += j.Kit[i];
            return Stock[i] - Broken[i] - reserved - InWorkshop(i);
        }
        /// <summary>
        /// Headliners come first, then other jobs, then those away, each group ordered by id.
        /// </summary>
        public List<Booking> Board() => Jobs.Where(OnBoard).OrderBy(j => j.Stage == Stage.Away ? 2 : j.Headliner ? 0 : 1).ThenBy(j => j.Id).ToList();
        bool OnBoard(Booking j) => j.Stage == Stage.Away || j.Stage == Stage.Inspection || j.Stage == Stage.Scheduled || j.Stage == Stage.Booked || j.Stage == Stage.Packed || ((j.Created == Day || j.WorkDay > Day) && j.Stage != Stage.Missed);
        public int Appointment(Booking j) => j.Stage == Stage.Offer ? (int)WorkMinutes + j.LeadMinutes : j.PickupMinute;
        public bool HasPickupOffer => Jobs.Any(j => j.IsPickup && j.Stage == Stage.Offer && Block(j) == "");
        /// <summary>
        /// An overdue return is expected at minute 30 (08:30) on later days.
        /// </summary>
        public int ReturnAppointment(Booking job) => job.Due >= Day ? job.ReturnMinute : 30;
        /// <summary>
        /// A job already in inspection wins at once. Otherwise the earliest due day, then minute,
        /// then id is chosen among pickups due today or earlier.
        /// </summary>
        public Booking NextReturn()
        {
            Booking job = null;
            foreach (var candidate in Jobs)
            {
                if (!candidate.IsPickup || candidate.Due > Day) continue;
                if (candidate.Stage == Stage.Inspection) return candidate;
                if (candidate.Stage == Stage.Away && (job == null || candidate.Due < job.Due || (candidate.Due == job.Due && (candidate.ReturnMinute < job.ReturnMinute || (candidate.ReturnMinute == job.ReturnMinute && candidate.Id < job.Id))))) job = candidate;
            }
            return job;
        }
        public bool ReceiveReturn(Booking job)
        {
            // Returns must be taken in NextReturn order and not before their appointment.
            if (Finished || job == null || job != NextReturn() || job.Stage != Stage.Away || WorkMinutes < ReturnAppointment(job)) return false;
            job.Stage = Stage.Inspection; Log(job.Client + " heeft het materieel bij de afhaalbalie ingeleverd."); return true;
        }
        public bool Examine(Booking job)
        {
            // A negative InspectionItem means every piece has been checked.
            if (Finished || job == null || job.Stage != Stage.Inspection || !Jobs.Contains(job) || job.ConditionTested || job.InspectionItem < 0) return false;
            job.ConditionTested = true;
            return true;
        }
        /// <summary>
        /// Deterministic damage roll from seed, job id, due day and pieces checked so far. It is
        /// true when the mixed hash is divisible by 5, so it repeats for the same inputs.
        /// </summary>
        public bool HasDamage(Booking job) { unchecked { var h = (uint)(Seed + job.Id * 977 + job.Due * 31 + job.InspectedCount * 131); h = (h ^ (h >> 16)) * 0x45d9f3b; return (h ^ (h >> 16)) % 5 == 0; } }
        public bool SortReturn(Booking job, bool toWorkshop)
        {
            // The sort is accepted only when toWorkshop matches HasDamage, so a wrong choice is
            // refused and can be tried again.
            if (Finished || job == null || job.Stage != Stage.Inspection || !Jobs.Contains(job) || !job.ConditionTested || HasDamage(job) != toWorkshop) return false;
            var item = job.InspectionItem;
            if (item < 0) return false;
            if (toWorkshop)
            {
                Broken[item]++;
                ++job.DamageCount;
                job.RepairBill += RepairPrices[item];
            }
            ++job.InspectedCount; job.ConditionTested = false;
            Log(Items[item] + (toWorkshop ? " met schade naar het gereedschapsbord." : " gecontroleerd en weer verhuurbaar."));
            // If all pieces are checked and no deposit was taken, the return closes here;
            // otherwise SettleDeposit closes it.
            if (job.InspectionItem < 0 && job.DepositReceived == 0) CloseReturn(job);
            return true;
        }
        public bool SettleDeposit(Booking job, bool deductRepairs)
        {
            if (Finished || job == null || !job.IsPickup || !Jobs.Contains(job) || !job.AwaitingRefund) return false;
            // The deduction equals the recoverable damage or nothing, and only that part stays as
            // cash.
            job.DepositDeducted = deductRepairs ? job.RecoverableDamage : 0;
            Cash += job.DepositDeducted;
            Log(job.Client + " krijgt " + Money(job.DepositReceived - job.DepositDeducted) + " borg terug. Verrekend met reparaties: " + Money(job.DepositDeducted) + ".");
            CloseReturn(job);
            return true;
        }
        /// <summary>
        /// A finished return adds 5 reputation, up to 100.
        /// </summary>
        private void CloseReturn(Booking job) { job.Stage = Stage.Returned; Reputation = Math.Min(100, Reputation + 5); Log("Retour van " + job.Client + " afgerond. Schade bij " + job.DamageCount + " van " + job.InspectedCount + " stuks."); }
        /// <summary>
        /// Gives the reason a booking cannot advance, or an empty string when Transition may go
        /// ahead.
        /// </summary>
        public string Block(Booking j)
        {
            if (Finished) return "Het seizoen is afgelopen.";
            if (j == null || !Jobs.Contains(j)) return "Kies een aanvraag.";
            // Uses the Stage order: every stage up to Packed is stopped once today's deadline has
            // passed.
            if (j.DeadlineMinute > 0 && j.WorkDay == Day && WorkMinutes >= j.DeadlineMinute && j.Stage <= Stage.Packed) return j.IsPickup ? "Het afhaalvenster is gesloten." : "De soundcheck is begonnen.";
            switch (j.Stage)
            {
                case Stage.Offer:
                    if (j.Reply == QuoteReply.Waiting) return "De klant bekijkt je offerte.";
                    if (j.Reply == QuoteReply.Revise) return "De klant vraagt om een lagere prijs.";
                    if (Career && j.WorkDay <= Day && ActiveProduction != null) return "Rond eerst je lopende productie af.";
                    if (Career && j.WorkDay <= Day && Jobs.Any(b => b.Stage == Stage.Booked || b.Stage == Stage.Packed)) return "Maak eerst je lopende paklijst af.";
                    // In Career the selected vehicle must hold all cases, while outside Career the
                    // daily trips are limited by Vans.
                    if (Career && !j.IsPickup && j.CaseCount > VehicleCapacity[SelectedVehicle]) return "Te weinig laadruimte. Kies groter vervoer bij Bedrijf.";
                    if (!Career && !j.IsPickup && Trips >= Vans) return "Alle ritten van vandaag zijn vertrokken.";
                    if (j.IsPickup && Appointment(j) + 45 >= DayMinutes) return "Te weinig tijd voor een afhaalafspraak.";
                    if (j.WorkDay <= Day && Crew >= CrewLimit) return "De ploeg is vandaag volledig ingepland.";
                    if (j.Headliner && Reputation < 65) return "Minimaal 65 reputatie nodig.";
                    // Career checks stock day by day through CalendarConflict and never reaches
                    // the same-day Free check below.
                    if (Career) return CalendarConflict(j);
                    for (int i = 0; i < Items.Length; ++i) if (Free(i) < j.Kit[i]) return "Tekort: " + (j.Kit[i] - Free(i)) + " × " + Items[i] + ".";
                    return "";
                case Stage.Scheduled: return "Vertrek op dag " + j.WorkDay + " om " + ClockText(j.PlannedMinute) + ".";
                case Stage.Booked:
                    if (Crew >= CrewLimit) return "De ploeg is vandaag volledig ingepland.";
                    return "";
                case Stage.Packed:
                    if (j.IsPickup) return WorkMinutes >= j.PickupMinute ? "" : "Klant verwacht om " + ClockText(j.PickupMinute) + ".";
                    if (j.Production == ProductionStep.Loading && j.PlannedDay == Day && WorkMinutes < j.PlannedMinute) return "Vertrek gepland om " + ClockText(j.PlannedMinute) + ".";
                    if (j.Production == ProductionStep.None && Trips >= Vans) return "Alle bussen zijn vandaag onderweg.";
                    // A delivery can leave if a fuel code covers travel or cash does.
                    return j.FuelCode != 0 || Cash >= j.Travel ? "" : "Onvoldoende saldo voor de rit.";
                case Stage.Away:
                    if (!j.IsPickup) return "Retour en betaling op dag " + j.Due + ".";
                    return "Retour aan de balie op dag " + j.Due + " om " + ClockText(j.ReturnMinute) + ".";
                case Stage.Inspection: return "Materieel in controle bij de afhaalbalie.";
                default: return "Afgehandeld.";
            }
        }
        /// <summary>
        /// Career offers with an adjusted price must be booked through ConfirmAppointment, not
        /// here.
        /// </summary>
        public bool Work(Booking j) { if (Career && j != null && j.Stage == Stage.Offer && j.ReferenceFee > 0) return false; return Transition(j, true); }
        private bool Transition(Booking j, bool processDocuments)
        {
            if (Block(j) != "") return false;
            if (j.Stage == Stage.Offer)
            {
                if (Career && !j.Approved) return false;
                // A delivery for a later day becomes Scheduled at the first free slot and returns
                // early, without the booked log and without document automation.
                if (Career && !j.IsPickup) { j.Transport = SelectedVehicle; if (j.WorkDay > Day) { j.Stage = Stage.Scheduled; SetAppointment(j, FirstSlotForOffer(j)); return true; } BeginStep(j, ProductionStep.Loading); }
                // A pickup's appointment is now plus its lead time, and its window closes 180 or
                // 210 minutes later.
                if (j.IsPickup) { j.PickupMinute=Appointment(j); j.DeadlineMinute=Math.Min(DayMinutes,j.PickupMinute+(j.IsBusiness?210:180)); }
                j.Stage = Stage.Booked;
                Log(j.Title + " geboekt. Materiaal gereserveerd.");
            }
            else if (j.Stage == Stage.Booked)
            {
                // Packing needs Loaded to equal Kit piece for piece.
                if (!j.Loaded.SequenceEqual(j.Kit)) return false;
                // Sealing the cases uses one of today's crew slots.
                j.Stage = Stage.Packed; ++Crew;
                Log("De flightcases voor " + j.Title + " staan klaar.");
            }
            else if (j.Stage == Stage.Packed)
            {
                j.Stage = Stage.Away; j.Due = Day + j.Nights;
                if (j.IsPickup)
                {
                    // Private pickups pay rent at handover; on-account clients are invoiced
                    // instead.
                    if (!j.OnAccount) Pay(j);
                    j.DepositReceived = j.QuotedDeposit;
                    Log(j.Client + (j.OnAccount ? " huurt op factuur en betaalt " : " betaalt " + Money(j.Fee) + " huur en ") + Money(j.DepositReceived) + " borg. Retour op dag " + j.Due + " om " + ClockText(j.ReturnMinute) + ".");
                }
                else
                {
                    // A Career production starts its outbound drive; otherwise the departure uses
                    // a trip.
                    if (j.Production == ProductionStep.Loading) BeginStep(j, ProductionStep.Outbound);
                    else ++Trips;
                    if (j.FuelCode == 0) Spend(j.Travel);
                    Log(j.Driving ? Vehicles[j.Transport] + " vertrokken naar " + j.Place + "." : "Bus vertrokken naar " + j.Place + ". Retour op dag " + j.Due + ".");
                }
            }
            if (processDocuments) AutomateDocuments();
            return true;
        }
        public bool Pick(Booking j, int item, int delta)
        {
            // Loads or unloads one piece, only while Booked, within 0 and the kit count.
            if (Finished || j == null || !Jobs.Contains(j) || j.Stage != Stage.Booked || item < 0 || item > 2 || (delta != 1 && delta != -1)) return false;
            var v = j.Loaded[item] + delta;
            if (v < 0 || v > j.Kit[item]) return false;
            j.Loaded[item] = v;
            return true;
        }
        public bool Buy(int i)
        {
            if (Finished || i < 0 || i > 2 || !CanSpend(Prices[i]))
                return false;

            Stock[i]++;
            Spend(Prices[i]);
            Log(Items[i] + " ingekocht en direct beschikbaar.");
            return true;
        }

        /// <summary>
        /// Adds 1 piece to Loaded, or up to 2 with the cart, without going over the kit.
        /// </summary>
        public bool Unload(Booking j, int item, int pieces)
        {
            int limit = HasCart ? 2 : 1;
            if (pieces < 1 || pieces > limit || Finished || j == null || !Jobs.Contains(j) || j.Stage != Stage.Booked || item < 0 || item > 2 || j.Loaded[item] + pieces > j.Kit[item]) return false;
            j.Loaded[item] += pieces;
            return true;
        }

        public bool Repair(int i)
        {
            // Repair checks Cash directly, not CanSpend, and uses a crew slot.
            if (Finished || i < 0 || i > 2 || Broken[i] == 0 || Crew >= CrewLimit || Cash < RepairPrices[i])
                return false;

            Broken[i]--;
            ++Crew;
            Spend(RepairPrices[i]);
            Log(Items[i] + " gerepareerd en terug in de voorraad.");
            return true;
        }

        public bool Upgrade(bool van)
        {
            // A van costs 590 and adds 25 a day (up to 3 vans); a crew member costs 420 and adds
            // 15 a day (up to 5).
            int price = van ? 590 : 420;
            if (Finished || !CanSpend(price, van ? 25 : 15) || (van ? Vans >= 3 : CrewLimit >= 5))
                return false;
            Spend(price);
            if (van) ++Vans; else ++CrewLimit;
            Log(van ? "Een extra bus staat klaar voor vertrek." : "Een extra medewerker draait vanaf vandaag mee.");
            return true;
        }

        /// <summary>
        /// Closes the day: misses, expiries, costs, the day change, payments, delivery returns, new
        /// arrivals and licence renewal, in that order.
        /// </summary>
        public void EndDay()
        {
            if (Finished) return;
            // On the last day an open return or a travelling production keeps the day at 600
            // without closing the season.
            if (Day == LastDay && (NextReturn() != null || (ActiveProduction != null && ActiveProduction.Stage == Stage.Away))) { WorkMinutes = DayMinutes; return; }
            foreach (var j in Jobs.Where(j => j.Stage == Stage.Booked || j.Stage == Stage.Packed || (j.Stage == Stage.Scheduled && j.WorkDay <= Day))) Miss(j);
            // Pending replies for future offers move back by one day's minutes, so a reply due at
            // 605 arrives at minute 5 tomorrow.
            foreach (var j in Jobs.Where(j => j.Stage == Stage.Offer && j.WorkDay > Day && j.Reply == QuoteReply.Waiting)) j.ReplyMinute=Math.Max(0,j.ReplyMinute-DayMinutes);
            foreach (var j in Jobs.Where(j => j.QuoteDay > 0 && j.Stage == Stage.Offer && j.WorkDay <= Day)) j.Stage = Stage.Missed;
            // Unquoted offers drop off once their day arrives; in Career this already happens one
            // day earlier. Old missed rush jobs are removed too.
            Jobs.RemoveAll(j => j.QuoteDay == 0 && ((j.Stage == Stage.Offer && j.WorkDay <= (Career ? Day + 1 : Day)) || (j.Stage == Stage.Missed && j.DeadlineMinute > 0 && j.Created < Day)));
            OpeningCallRinging = false;
            OfflineShift = false;
            AwaySinceUtc = 0;
            CarriedItemPlusOne = CarriedForBooking = 0;
            Spend(Overhead);
            var interest = Interest;
            if (interest > 0) { Spend(interest); Log("Dagrente bank " + Money(interest) + "."); }
            // The last day is charged in full before the season is closed, with no advance to
            // another day.
            if (Day == LastDay) { WorkMinutes = DayMinutes; Finished = true; Log("Seizoen afgesloten."); return; }
            ++Day; WorkMinutes = 0; Trips = Crew = 0;
            // Runs after the day change, so a due date equal to the new day is paid that morning.
            foreach (var due in Jobs.Where(j => !j.Paid && j.InvoiceSentDay > 0 && j.PaymentDueDay > 0 && j.PaymentDueDay <= Day)) { Pay(due); Log(due.Client + " betaalt factuur HU-" + due.Id.ToString("0000") + " · " + Money(due.InvoiceAmount) + "."); }
            // Delivered jobs without a production return automatically on their due day and are
            // paid then.
            foreach (var j in Jobs.Where(j => !j.IsPickup && j.Production == ProductionStep.None && j.Stage == Stage.Away && j.Due <= Day))
            {
                j.Stage = Stage.Returned;
                var wasPaid = j.Paid;
                Pay(j);
                Reputation = Math.Min(100, Reputation + (j.Headliner ? 12 : 5));
                Log(j.Title + (wasPaid ? " retour in de voorraad." : " retour. " + Money(j.Fee) + " ontvangen."));
                // Sometimes sends one kit item to maintenance. For example, Id 4 on Day 5: 9%3 =
                // 0, 9%5%3 = 1 (LED-spot); if the kit has no LED-spot, the next item is tried.
                if ((j.Id + Day) % 3 == 0) { var item = (j.Id + Day) % 5 % Items.Length; while (j.Kit[item] == 0) item = (item + 1) % Items.Length; Broken[item]++; Log(Items[item] + " naar het gereedschapsbord voor onderhoud."); }
            }
            Arrivals();
            OfferConcertFollowup();
            OpenScheduledProduction();
            // Renewal needs only Cash, not the reserve. If cash is too low, auto-renewal stops
            // until ActivateLicense is used again.
            if (RenewLicense && SoftwareOwned && Cash >= LicensePrice) { Spend(LicensePrice); LicenseDay = Day; AutomateDocuments(); }
            else if (RenewLicense) { RenewLicense = false; Log("Saldo te laag voor licentieverlenging."); }
        }
        /// <summary>
        /// Spending counts towards Expenses and can take Cash below zero.
        /// </summary>
        void Spend(int amount) { Cash -= amount; Expenses += amount; }
        /// <summary>
        /// A second call does nothing, so the auto-return and the invoice payment cannot both pay.
        /// </summary>
        void Pay(Booking j) { if (j.Paid) return; Cash += j.InvoiceAmount; Income += j.InvoiceAmount; j.Paid = true; j.PaidDay = Day; }
        /// <summary>
        /// The newest entry goes first, with a zero-padded day prefix such as "D07".
        /// </summary>
        void Log(string entry) => Journal.Insert(0, "D" + Day.ToString("00") + "   " + entry);
        void Arrivals()
        {
            if (Day >= LastDay) return;
            // The seed per day makes each day's requests the same when the season is replayed.
            var random = new Random(Seed + Day * 719);
            // Day 1 offers events 0, 1 and 2. Later days start at a random event and step by 3,
            // for example first 5 → 5, 0, 3.
            int first = Day == 1 ? 0 : random.Next(Events.Length);
            for (int offset = 0; offset < 3; ++offset)
            {
                var index = (first + (Day == 1 ? offset : offset * 3)) % Events.Length;
                var e = Events[index];
                var kit = (int[])Kits[index].Clone();
                int distance = Day == 1 && offset == 0 ? 12 : random.Next(8, 39);
                // One or two nights, never past the last day.
                int nights = Math.Min(Day == 1 && offset == 0 ? 1 : random.Next(1, 3), LastDay - Day);
                // For example, Kit {2,1,0}, 12 km, 1 night: 110+174+45+24 = 353.
                Jobs.Add(new Booking { Id = NextId++, Created = Day, Title = e[0], Place = e[1], Client = e[2], Brief = e[3], Kit = kit, Distance = distance, Nights = nights, Fee = 110 + kit[0] * ProductionRates[0] + kit[1] * ProductionRates[1] + kit[2] * ProductionRates[2] + distance * 2 + (nights - 1) * 120, });
                // From day 2, the second request gets a deadline between 240 and 360 in 30-minute
                // steps and a rush premium of 90 plus 10 for every three days.
                if (offset == 1 && Day >= 2) { var j = Jobs[Jobs.Count - 1]; j.DeadlineMinute = 240 + random.Next(0, 5) * 30; j.RushPremium = 90 + 10 * (Day / 3); j.Fee += j.RushPremium; }
            }
            // From day 7, odd days in Career add the large dock production.
            if (Career && Day >= 7 && Day % 2 == 1) Jobs.Add(new Booking { Id = NextId++, Created = Day, Title = "Haven Live", Client = "Stichting Haven Live", Place = "Dordrecht", Brief = "Twee podia aan het dok. Verzorg de opbouw, de show en de afbouw met je eigen ploeg.", Kit = new[] { 6, 6, 3 }, Fee = 2950, Distance = 32, Nights = 1 });
            // From day 10 the festival is offered until one is reserved or returned.
            if (Day >= 10 && !Jobs.Any(j => j.Headliner && (HoldsReservation(j) || j.Stage == Stage.Returned))) Jobs.Add(new Booking { Id = NextId++, Created = Day, Title = "Festival Kade", Place = "Rotterdam", Client = "Festivalbureau Kade", Brief = "De slotshow aan de Maas. Lever de complete set en sluit het seizoen af met je naam op de crewlijst.", Kit = new[] { 4, 4, 2 }, Fee = 2200, Distance = 26, Nights = 1, Headliner = true });
            DateNewProductions();
            if (Career && Day % 2 == 0) for(int i=0;i<SpecialtyNames.Length;++i) if(OwnsSpecialty(i)) AddSpecialtyRequest(i);
            EnsurePickupBoard();
        }

        /// <summary>
        /// Ensures one private and one business pickup are offered each day. CollectionBoardDay
        /// keeps this to one run per day.
        /// </summary>
        public void EnsurePickupBoard()
        {
            if (Finished || Day >= LastDay || CollectionBoardDay == Day) return;
            if (!Jobs.Any(j => j.IsPickup && !j.IsBusiness && j.Created == Day)) AddPickup(false);
            if (!Jobs.Any(j => j.IsPickup && j.IsBusiness && j.Created == Day)) AddPickup(true);
            CollectionBoardDay = Day;
        }

        void AddPickup(bool business)
        {
            int offset = (Day - 1) % 3;
            // The vehicle type rotates with the day, and business clients are shifted by two.
            var vehicle = (CollectionVehicle)((offset + (business ? 2 : 0)) % 3);
            int[] loads = vehicle == CollectionVehicle.Aanhanger ? new[] { 1, 1, 1 } : vehicle == CollectionVehicle.Auto ? new[] { 1, 1, 0 } : new[] { 2, 2, 1 };
            string[] names = { "Noor de Wit", "Sam Vermeer", "Lina Bakker" }, companies = { "Studio Haven", "Café De Lijn", "West Events" }, house = { "Tuinfeest", "Familiedag", "Verjaardagsborrel" }, office = { "Perspresentatie", "Live-avond", "Bedrijfsfeest" };
            // Private pickups last one night and business pickups two, capped at the season end.
            int nights = Math.Min(business ? 2 : 1, LastDay - Day);
            // For example, a private car pickup {1,1,0}: 65+80+35 = 180.
            Jobs.Add(new Booking { Id = NextId++, Created = Day, Title = (business ? office : house)[offset], Client = (business ? companies : names)[offset], Place = "Afhaalbalie", IsPickup = true, IsBusiness = business, Vehicle = vehicle, LeadMinutes = business ? 45 : 30, Kit = loads, Nights = nights, Fee = 65 + loads[0] * CollectionRates[0] + loads[1] * CollectionRates[1] + loads[2] * CollectionRates[2] + (business ? 40 : 0), Brief = business ? "We halen de set zelf op voor ons evenement. Kun je de huur op factuur zetten en de borg apart vermelden?" : "Ik haal de spullen zelf op voor mijn feest. Wat kost de huur en hoeveel borg moet ik meenemen?" });
        }

        /// <summary>
        /// The earliest upcoming delivery by work day and planned minute, used by Reserve.
        /// </summary>
        public Booking NextDeparture => Jobs.Where(j => !j.IsPickup && (j.Stage == Stage.Scheduled || j.Stage == Stage.Booked || j.Stage == Stage.Packed)).OrderBy(j => j.WorkDay).ThenBy(j => j.PlannedMinute).FirstOrDefault();

        static bool HoldsReservation(Booking j) => j.Stage == Stage.Scheduled || j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Away || j.Stage == Stage.Inspection;
        /// <summary>
        /// Returns the last day a job holds its gear, never before today. Pickups, non-Career jobs
        /// and finished productions hold until due; live productions hold through their last show
        /// day.
        /// </summary>
        int ReservedThrough(Booking j)
        {
            int through = j.IsPickup || !Career || (j.Stage == Stage.Away && j.Production == ProductionStep.None) ? Math.Max(j.Due, j.WorkDay + j.Nights) : j.WorkDay + j.Nights - 1;
            return Math.Max(Day, through);
        }
        string CalendarConflict(Booking job)
        {
            // Deliveries occupy their show days; pickups also hold the day they come back.
            var start = job.WorkDay; var end = start + job.Nights - (job.IsPickup ? 0 : 1);
            var busy = Jobs.Where(j => j != job && HoldsReservation(j) && j.WorkDay <= end && ReservedThrough(j) >= start).ToList();
            // Only one delivered production can run on a given day.
            if (!job.IsPickup && busy.Any(j => !j.IsPickup)) return "Je staat op deze speeldag al op een andere productie.";
            // For each day and needed item, subtracts the stock of overlapping jobs and, today
            // only, workshop items, and reports the first shortfall.
            for(int day=start;day<=end;++day) for(int i=0;i<Items.Length;++i) if(job.Kit[i]>0 && Stock[i]-Broken[i]-busy.Where(j=>j.WorkDay<=day && ReservedThrough(j)>=day).Sum(j=>j.Stage==Stage.Inspection||j.Production==ProductionStep.Unloading?j.Remaining(i):j.Kit[i])-(day==Day?InWorkshop(i):0)<job.Kit[i]) return "Onvoldoende " + Items[i] + " beschikbaar op dag " + day + ".";
            return "";
        }
        /// <summary>
        /// Turns today's scheduled delivery into the active loading job when nothing else is open
        /// and all its kit is free.
        /// </summary>
        void OpenScheduledProduction()
        {
            if (!Career || ActiveProduction != null || Jobs.Any(j => j.Stage == Stage.Booked || j.Stage == Stage.Packed)) return;
            var job = Jobs.FirstOrDefault(j => j.Stage == Stage.Scheduled && j.WorkDay == Day);
            if (job == null) return;
            for (int i = 0; i < Items.Length; ++i) if (Free(i) < job.Kit[i]) return;
            job.Stage = Stage.Booked; BeginStep(job, ProductionStep.Loading);
            Log("De paklijst voor " + job.Title + " ligt klaar. Vertrek om " + ClockText(job.PlannedMinute) + ".");
        }

        /// <summary>
        /// Relies on the ProductionStep order: the active job is the first one between Loading and
        /// Unloading.
        /// </summary>
        public Booking ActiveProduction => Jobs.FirstOrDefault(j => j.Production >= ProductionStep.Loading && j.Production <= ProductionStep.Unloading && j.Stage != Stage.Missed);
        public bool StaffUnlocked => Completed > 0;
        /// <summary>
        /// Adds the salary of each role whose bit is set.
        /// </summary>
        public int Payroll { get { int total=0; for(int i=0;i<RoleNames.Length;++i)if((Employees&(1<<i))!=0)total+=Salary[i]; return total; } }

        public bool ChooseVehicle(int vehicle)
        {
            if (!Career || Finished || vehicle < 0 || vehicle >= Vehicles.Length || ActiveProduction != null) return false;
            var flag = 1 << vehicle;
            // Choosing an unowned vehicle buys it first; choosing the current one again is
            // refused.
            if ((FleetMask & flag) == 0)
            {
                if (!CanSpend(VehiclePrice[vehicle])) return false;
                Spend(VehiclePrice[vehicle]); FleetMask |= flag; Log(Vehicles[vehicle] + " gekocht.");
            }
            else if (SelectedVehicle == vehicle) return false;
            SelectedVehicle = vehicle; return true;
        }
        public bool AssignWorker(int role, bool permanent)
        {
            if (!Career || Finished || !StaffUnlocked || role < 0 || role >= RoleNames.Length) return false;
            var flag = 1 << role; var job = ActiveProduction;
            // Permanent staff cannot also be hired as freelancers, and a freelancer needs an
            // active production without that role.
            if ((Employees & flag) != 0 || (!permanent && (job == null || (job.Freelancers & flag) != 0))) return false;
            var cost = permanent ? Salary[role] * 3 : FreelanceFee[role];
            if (!CanSpend(cost, permanent ? Salary[role] : 0)) return false;
            Spend(cost);
            if (permanent) Employees |= flag; else job.Freelancers |= flag;
            Log(RoleNames[role] + (permanent ? " in dienst. Dagloon " + Money(Salary[role]) : " ingehuurd voor " + job.Title) + ".");
            return true;
        }
        /// <summary>
        /// The job's role must be covered by an employee or a freelancer.
        /// </summary>
        public bool Staffed(Booking job) => job != null && ((Employees | job.Freelancers) & (1 << (int)job.Role)) != 0;
        /// <summary>
        /// Allows one show per day; after the last day's show the rest can continue.
        /// </summary>
        public bool BetweenShows(Booking job) => job.LastShowDay == Day && Day < LastDay;

        public bool PaperQuote(Booking job) { return Career && RecordQuote(job); }
        public bool BookOnCoaster(Booking job, int minute) { return ConfirmAppointment(job, minute, true); }
        public bool ConfirmAppointment(Booking job, int minute, bool paper)
        {
            // Books the approved offer through Transition without automation, then sets the exact
            // slot and runs automation once.
            if (!Career || (!paper && !Licensed) || ClockPaused || job == null || job.Stage != Stage.Offer || !job.Approved || (job.ReferenceFee > 0 && minute > job.LastSlot) || minute < FirstSlotForOffer(job) || minute % 15 != 0 || minute >= (job.DeadlineMinute > 0 ? job.DeadlineMinute : DayMinutes) || (job.IsPickup && minute + 45 >= DayMinutes) || !Transition(job, false)) return false;
            SetAppointment(job, minute);
            Log((paper ? "Op het bierviltje: " : "In de planning: ") + job.Title + " op dag " + job.WorkDay + " om " + ClockText(minute) + ".");
            AutomateDocuments(); return true;
        }
        /// <summary>
        /// A future day starts at 60 (09:00). Today rounds up after the lead time, for example 100
        /// + 30 → 135.
        /// </summary>
        public int FirstSlotForOffer(Booking job) => job.WorkDay > Day ? 60 : ((int)Math.Ceiling((WorkMinutes + (job.IsPickup ? job.LeadMinutes : 0)) / 15f) * 15);
        /// <summary>
        /// Every step starts with cleared counters and the middle lane.
        /// </summary>
        void BeginStep(Booking job, ProductionStep next) { job.Production = next; job.Operations = 0; job.CrewMinutes = job.RouteKm = 0; job.RoadGate = 0; job.RoadLane = 1; }
        /// <summary>
        /// Moves along the route. A barrier in the same lane stops the car at the barrier and
        /// returns false; up to two barriers can be passed.
        /// </summary>
        public bool Drive(Booking job, float distance, int lane)
        {
            if (Finished || ClockPaused || job == null || !job.Driving || job != ActiveProduction || !(distance > 0) || float.IsInfinity(distance) || lane < 0 || lane > 2) return false;
            job.RoadLane = lane;
            var next = Math.Min(job.Distance, job.RouteKm + distance);
            while (job.RoadGate < 2 && next >= job.BarrierKm)
            {
                if (lane == job.BarrierLane) { job.RouteKm = job.BarrierKm; return false; }
                ++job.RoadGate;
            }
            job.RouteKm = next;
            // Arriving starts the setup after the outbound drive, or unloading after the return
            // drive.
            if (next >= job.Distance) BeginStep(job, job.Production == ProductionStep.Outbound ? ProductionStep.Setup : ProductionStep.Unloading);
            return true;
        }
        public bool ProductionAction(Booking job)
        {
            if (Finished || ClockPaused || job == null || job != ActiveProduction) return false;
            switch (job.Production)
            {
                case ProductionStep.Setup:
                    // Setup takes three actions and strike takes two.
                    if (++job.Operations >= 3) BeginStep(job, ProductionStep.Show); return true;
                case ProductionStep.Show:
                    if (BetweenShows(job)) return false;
                    // One action per cue. When all cues are done, a performance is counted, and
                    // after as many as Nights the strike begins.
                    if (++job.Operations == Cues.Length)
                    {
                        job.LastShowDay = Day;
                        ++job.Performances; job.Operations = 0;
                        if (job.Performances >= job.Nights) BeginStep(job, ProductionStep.Strike);
                    }
                    return true;
                case ProductionStep.Strike:
                    if (++job.Operations >= 2) BeginStep(job, ProductionStep.Inbound); return true;
                case ProductionStep.Unloading:
                    var item = job.ReturnItem; if (item < 0) return false;
                    // Each case gets its own damage roll, keyed by its position.
                    job.InspectedCount = job.Operations;
                    if (HasDamage(job)) { Broken[item]++; ++job.DamageCount; }
                    ++job.Operations; job.InspectedCount = job.Operations;
                    // After the last case the job is returned, paid or left for invoicing, and
                    // rewarded with reputation.
                    if (job.Operations == job.CaseCount)
                    {
                        BeginStep(job, ProductionStep.Complete); job.Stage = Stage.Returned; job.Due = Day;
                        if (!job.OnAccount) Pay(job); Reputation = Math.Min(100, Reputation + (job.Headliner ? 12 : 5));
                        Log(job.Title + " afgerond. " + (job.OnAccount ? "Te factureren " : "Ontvangen ") + Money(job.InvoiceAmount) + ". Defecten: " + job.DamageCount + ".");
                        AutomateDocuments();
                    }
                    return true;
            }
            return false;
        }
        void CrewTick(float minutes)
        {
            var job = ActiveProduction; if (!Staffed(job)) return;
            // While driving the crew covers 0.48 km per minute in the lane after the barrier's.
            if (job.Driving) { Drive(job, minutes * 0.48f, (job.BarrierLane + 1) % 3); return; }
            if (job.Production == ProductionStep.Show && BetweenShows(job)) return;
            // The crew acts once for every 6 minutes built up.
            job.CrewMinutes += minutes; if (job.CrewMinutes < 6) return;
            job.CrewMinutes = 0;
            if (job.Production == ProductionStep.Loading)
            {
                if (job.Stage == Stage.Packed || CarriedForBooking == job.Id) return;
                // The crew loads one missing piece at a time, then packs when all are in.
                for (int i = 0; i < Items.Length; ++i) if (job.Loaded[i] < job.Kit[i]) { Pick(job, i, 1); return; }
                Work(job); return;
            }
            if (!job.ReturnInHand) ProductionAction(job);
        }
        public bool LunchTime => WorkMinutes >= LunchStart && WorkMinutes < LunchEnd;
        public bool Eating => Day == LastLunchDay && WorkMinutes < LunchUntil;
        public static int CareDuration(CareKind kind) => kind == CareKind.Cleaning ? 10 : 20;
        public static string CareName(CareKind kind) => kind == CareKind.Cleaning ? "Schoonmaken" : "Onderhoud";
        public void PrepareWorkshop()
        {
            // Fixes workshop arrays that are missing or the wrong length, and clears the daily
            // care counts when the day changes.
            if (CareDone == null || CareDone.Length != Items.Length * 2) CareDone = new int[Items.Length * 2];
            if (StaffCare == null || StaffCare.Length != RoleNames.Length) StaffCare = new int[RoleNames.Length];
            if (StaffProgress == null || StaffProgress.Length != RoleNames.Length) StaffProgress = new float[RoleNames.Length];
            if (CareDay != Day) { Array.Clear(CareDone, 0, CareDone.Length); CareDay = Day; }
        }
        /// <summary>
        /// Counts pieces of an item being handled in the workshop: the player's hand plus each
        /// employee task for it.
        /// </summary>
        public int InWorkshop(int item)
        {
            int amount = HandItem == item + 1 ? 1 : 0;
            // Codes 1–6 map back to item with (code−1) % 3.
            if (StaffCare != null) foreach (var code in StaffCare) if (code > 0 && (code - 1) % Items.Length == item) ++amount;
            return amount;
        }
        public bool TakeLooseItem(int item)
        {
            // Taking an item needs a free piece and empty hands.
            if (!Career || Finished || ClockPaused || Eating || HandItem != 0 || item < 0 || item >= Items.Length || Free(item) <= 0 || CarriedItemPlusOne != 0) return false;
            HandItem = item + 1; return true;
        }
        public bool ReturnLooseItem(int item)
        {
            if (HandItem != item + 1 || HandTask != CareKind.None || ClockPaused) return false;
            HandItem = 0; return true;
        }
        public bool StartCare(CareKind task)
        {
            if (ClockPaused || Finished || Eating || HandItem == 0 || HandTask != CareKind.None || (task != CareKind.Cleaning && task != CareKind.Maintenance)) return false;
            HandTask = task; HandMinutes = 0; return true;
        }
        public bool StartLunch()
        {
            if (ClockPaused || Finished || !LunchTime || LastLunchDay == Day || HandItem != 0) return false;
            LastLunchDay = Day; LunchUntil = LunchEnd; return true;
        }
        public static bool AtGarage(Booking job) => job == null || job.Production == ProductionStep.Loading || job.Production == ProductionStep.Unloading;
        /// <summary>
        /// For example, item 1 gives code 2 for cleaning and 5 for maintenance.
        /// </summary>
        private static int TaskCode(int item, CareKind kind) => item + (kind == CareKind.Cleaning ? 1 : Items.Length + 1);
        public static CareKind StaffCareKind(int code) => code > Items.Length ? CareKind.Maintenance : CareKind.Cleaning;
        /// <summary>
        /// Returns the first code whose item is free and whose done-plus-assigned count is below
        /// usable stock, or 0.
        /// </summary>
        int NextCare()
        {
            for (int code = 1; code <= Items.Length * 2; ++code)
            {
                int item = (code - 1) % Items.Length;
                if (Free(item) <= 0) continue;
                int assigned = 0;
                foreach (var existing in StaffCare) if (existing == code) ++assigned;
                if (HandItem == item + 1 && HandTask == StaffCareKind(code)) ++assigned;
                if (CareDone[code - 1] + assigned < Stock[item] - Broken[item]) return code;
            }
            return 0;
        }
        void TickWorkshop(float minutes, bool lunch)
        {
            if (HandTask != CareKind.None)
            {
                HandMinutes += minutes;
                // When a hand task finishes, its daily count goes up and the hands are empty
                // again.
                if (HandMinutes >= CareDuration(HandTask))
                {
                    CareDone[TaskCode(HandItem - 1, HandTask) - 1]++;
                    Log(Items[HandItem - 1] + (HandTask == CareKind.Cleaning ? " schoongemaakt." : " onderhouden."));
                    HandTask = CareKind.None; HandMinutes = 0; HandItem = 0;
                }
            }
            // Staff do workshop care only outside lunch and while no production is away.
            if (Employees == 0 || lunch) return;
            var job = ActiveProduction;
            if (!AtGarage(job)) return;
            for (int role = 0; role < RoleNames.Length; ++role)
            {
                // The employee whose role the production needs is not given care tasks.
                if ((Employees & (1 << role)) == 0 || (job != null && (int)job.Role == role)) continue;
                if (StaffCare[role] == 0) StaffCare[role] = NextCare();
                int code = StaffCare[role];
                if (code == 0) continue;
                StaffProgress[role] += minutes;
                // A staff task takes 10 minutes longer than the same task done by hand.
                if (StaffProgress[role] >= CareDuration(StaffCareKind(code)) + 10)
                {
                    CareDone[code - 1]++; StaffProgress[role] = 0; StaffCare[role] = 0;
                }
            }
        }
        /// <summary>
        /// Switches to Career once and gives the own car. If there is already progress, the van
        /// (bit 4, index 2) is added and selected.
        /// </summary>
        public void EnterGarageCareer()
        {
            if (!Career)
            {
                Career = true;
                FleetMask = 1;
                if (Vans > 1 || HasWarehouse || Jobs.Any(j => !j.IsPickup && j.Stage != Stage.Offer && j.Stage != Stage.Missed))
                {
                    FleetMask |= 4; SelectedVehicle = 2;
                }
            }
            // Before the opening call, today's plain pickup offers are removed.
            if (Day == 1 && !OpeningCallMade) Jobs.RemoveAll(j => j.IsPickup && j.Stage == Stage.Offer && j.QuoteDay == 0 && !j.OpeningPickup);
            DateNewProductions(); OfferConcertFollowup();
        }
        /// <summary>
        /// Spreads today's new deliveries over the next three days so their nights still fit. For
        /// example, Day 4, 2 nights → days 5, 6, 7.
        /// </summary>
        void DateNewProductions()
        {
            if (!Career || Day >= LastDay) return;
            int offset = 0;
            foreach (var job in Jobs.Where(j => !j.IsPickup && j.Created == Day && j.Stage == Stage.Offer && j.ServiceDay == 0))
            {
                job.ServiceDay = Math.Min(LastDay - job.Nights + 1, Day + 1 + (offset % 3)); ++offset;
            }
        }

        public Booking StartOpeningCall(Booking draft)
        {
            // Only on day 1 and only once, while a delivery offer is being drafted.
            if (!Career || Finished || Day != 1 || OpeningCallMade || draft == null || draft.IsPickup || draft.Stage != Stage.Offer || !Jobs.Contains(draft)) return null;
            var job = new Booking { Id = NextId++, Created = Day, IsPickup = true, OpeningPickup = true, Client = "Noor de Wit", Title = "Spoedje voor de buurtborrel", Place = "Afhaalbalie", Brief = "Onze buitenlamp is uitgevallen. Kan ik vandaag één LED-spot halen met de auto? Morgenochtend breng ik hem terug.", Kit = new[] { 0, 1, 0 }, Nights = 1, LeadMinutes = 15, Vehicle = CollectionVehicle.Auto, Fee = 55 };
            // The draft is kept as InterruptedQuote so Agenda can lead back to it.
            Jobs.Add(job); InterruptedQuote = draft.Id; OpeningCallMade = OpeningCallRinging = true;
            Log("Noor belt voor een LED-spot voor de buurtborrel."); return job;
        }
        public bool AgreeOpeningPickup(Booking job)
        {
            if (job == null || !job.OpeningPickup || !CanOffer(job) || ClockPaused || Block(job) != "") return false;
            // Accepts at the list price and books the earliest slot, if it is not later than
            // LastSlot.
            var slot = FirstSlotForOffer(job); if (slot > job.LastSlot) return false;
            job.ReferenceFee = job.Fee; job.QuoteDay = Day; job.Reply = QuoteReply.Accepted;
            return ConfirmAppointment(job, slot, true);
        }

        public bool OwnsSpecialty(int index) => index >= 0 && index < SpecialtyNames.Length && (SpecialtyStock & (1 << index)) != 0;
        public bool BuySpecialty(int index)
        {
            // A specialty can be bought once, after its milestone of completed jobs.
            if (!Career || Finished || index < 0 || index >= SpecialtyNames.Length || OwnsSpecialty(index) || Completed < SpecialtyMilestones[index] || Day >= LastDay || !CanSpend(SpecialtyPrices[index])) return false;
            Spend(SpecialtyPrices[index]); SpecialtyStock |= 1 << index;
            AddSpecialtyRequest(index);
            return true;
        }
        void AddSpecialtyRequest(int index)
        {
            // Only one request per specialty can be open at a time.
            if (Day >= LastDay || Jobs.Any(j => j.Specialty == index + 1 && (j.Stage == Stage.Offer || j.Stage == Stage.Scheduled || j.Stage == Stage.Booked || j.Stage == Stage.Packed || j.Stage == Stage.Away))) return;
            // Dates the request on the first day after today that no delivered production holds.
            int date = Day + 1; while (date < LastDay && Jobs.Any(j => !j.IsPickup && HoldsReservation(j) && date >= j.WorkDay && date <= ReservedThrough(j))) ++date;
            var microphone = index == 0;
            Jobs.Add(new Booking { Id = NextId++, Created = Day, ServiceDay = date, Specialty = index + 1, Nights = 1, Title = microphone ? "Verhalen aan de Werf" : "Filmavond onder de sterren", Place = microphone ? "Werftheater" : "Parkbioscoop", Client = microphone ? "Podium De Werf" : "Filmclub Buitenbeeld", Brief = microphone ? "De buurt heeft je getipt. Kun je onze verteller draadloos versterken en de lichtwissels doen in het werftheater?" : "De filmclub zoekt iemand voor beeld en geluid. Neem je projector mee, stel hem scherp en start de film na de aankondiging.", Kit = microphone ? new[] { 1, 1, 0 } : new[] { 2, 0, 0 }, Distance = microphone ? 9 : 18, Fee = microphone ? 355 : 505 });
            Log(Jobs[Jobs.Count - 1].Client + " vraagt een offerte voor " + Jobs[Jobs.Count - 1].Title + " op dag " + date + ".");
        }
    }
}
