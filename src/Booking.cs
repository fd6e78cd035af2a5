/*
 * Holds the state of one rental job, an event production or a pickup, as public fields, and
 * derives everything else on demand through read-only properties: prices and invoice lines,
 * deposit and damage figures, time estimates and deadlines, and progress through loading and
 * inspection. Nothing is cached, so each property reflects the fields at the moment it is read.
 */
using System.Linq;

namespace EventRental
{
    [System.Serializable]
    public class Booking
    {
        public int FuelCode;
        public int ReturnSlot;
        public bool ConcertEncore;
        public ProductionStep Production;
        public int Transport;
        public int Freelancers;
        public int Operations;
        public int Performances;
        public int LastShowDay;
        public int RoadGate;
        public int RoadLane;
        public float RouteKm;
        public float CrewMinutes;
        public bool ReturnInHand;
        public int ServiceDay;
        public int Specialty;
        public bool OpeningPickup;
        public int Id;
        public int Created;
        public int Due;
        public int Distance;
        public int Fee;
        public int Nights;
        public string Title;
        public string Place;
        public string Client;
        public string Brief;
        public int[] Kit;
        /// <summary>
        /// Sized for the three case types that Kit, EquipmentLine and QuotedDeposit index.
        /// </summary>
        public int[] Loaded = new int[3];
        public Stage Stage;
        public bool Headliner;
        public int DeadlineMinute;
        public int RushPremium;
        public bool IsPickup;
        public bool IsBusiness;
        public bool Paid;
        public int QuoteDay;
        public int InvoiceDay;
        public int PlannedDay;
        public int PlannedMinute;
        public QuoteReply Reply;
        public int ReferenceFee;
        public int PricePercent;
        public int ReplyMinute;
        public int QuoteRevision;
        public int InvoiceSentDay;
        public int PaymentDueDay;
        public int PaidDay;
        public CollectionVehicle Vehicle;
        public int LeadMinutes;
        public int PickupMinute;
        public int InspectedCount;
        public int DamageCount;
        public int DepositReceived;
        public int RepairBill;
        public int DepositDeducted;
        public bool ConditionTested;
        public bool FirstConcert =>
            Id == 1 && Created == 1 && !IsPickup && Title == "Kadeconcert";
        public int InvoiceAmount => Fee - FuelCode;
        // Falls back to the Created day when no ServiceDay is set.
        public int WorkDay => ServiceDay > 0 ? ServiceDay : Created;
        public int SpecialtyHire => Specialty == 1 ? 65 : Specialty == 2 ? 145 : 0;
        public bool OnSite => (int)Production >= 3 && (int)Production <= 5;
        public int CaseCount => Kit.Sum();
        /// <summary>
        /// Walks the case types in Kit order, using Operations as a running count of cases already
        /// handled. With Kit {2,3,1} and Operations 4, index 0 uses two cases and index 1 holds the
        /// fifth, so it returns 1. The result is -1 once Operations reaches CaseCount.
        /// </summary>
        public int ReturnItem
        {
            get
            {
                int left = Operations;
                for (int i = 0; i < Kit.Length; i++)
                {
                    if (left < Kit[i]) return i;
                    left -= Kit[i];
                }
                return -1;
            }
        }
        public bool Driving =>
            Production == ProductionStep.Outbound || Production == ProductionStep.Inbound;
        /// <summary>
        /// The inbound leg shifts the lane by one, and the modulo keeps the result in 0..2.
        /// </summary>
        public int BarrierLane => (Id + RoadGate + (Production == ProductionStep.Inbound ? 1 : 0)) % 3;
        /// <summary>
        /// The integer product is formed before the float division, so Distance 10 at gate 0 gives
        /// 3.33 km.
        /// </summary>
        public float BarrierKm => Distance * (RoadGate + 1) / 3f;
        public CrewRole Role =>
            Driving ? CrewRole.Chauffeur :
            Production == ProductionStep.Show ? CrewRole.Technicus : CrewRole.Stagehand;
        public bool ByMail =>
            !OpeningPickup && (ConcertEncore || Specialty > 0 || Id % 2 == 1);
        /// <summary>
        /// Id 7 at revision 2 gives "OFF-0007.2"; revisions 0 and 1 carry no suffix.
        /// </summary>
        public string QuoteNumber =>
            "OFF-" + Id.ToString("0000") + (QuoteRevision > 1 ? "." + QuoteRevision : "");
        /// <summary>
        /// Once a quote day is set, a missing reply counts as approval just as an acceptance does.
        /// </summary>
        public bool Approved =>
            QuoteDay > 0 && (Reply == QuoteReply.Accepted || Reply == QuoteReply.None);
        public bool OnAccount => ReferenceFee > 0 && (!IsPickup || IsBusiness);
        public int BasePrice => ReferenceFee != 0 ? ReferenceFee : Fee;
        /// <summary>
        /// Adding 50 before dividing by 100 rounds halves upward: base 199 at 5 percent gives
        /// (20895 + 50) / 100 = 209.
        /// </summary>
        public int ProposedPrice => (BasePrice * (100 + PricePercent) + 50) / 100;
        /// <summary>
        /// Private pickups start at no markup and all others at 5 percent, and Id % 3 adds 0, 5 or
        /// 10 more. A business job with Id 5 is therefore budgeted at 115 percent of the base
        /// price.
        /// </summary>
        public int CustomerBudget =>
            (BasePrice * (100 + (IsPickup && !IsBusiness ? 0 : 5) +
                          Id % 3 * 5) + 50) / 100;
        /// <summary>
        /// Jobs that are not on account settle simply by being returned, with no payment recorded.
        /// </summary>
        public bool Settled => Paid || (!OnAccount && Stage == Stage.Returned);
        // The price list by line — each case-type contributes its
        // own component on top of the transport.
        public int EquipmentLine(int item) =>
            Kit[item] * (IsPickup ? Season.CollectionRates : Season.ProductionRates)[item];
        public int TransportLine => IsPickup ? 0 : Distance * 2;
        /// <summary>
        /// The remainder after equipment and transport, which goes negative when those lines exceed
        /// the base price.
        /// </summary>
        public int ServiceLine => BasePrice - EquipmentLine(0) - EquipmentLine(1) - EquipmentLine(2)
                                  - TransportLine;
        public int DriveMinutes => IsPickup ? 0 : 10 + Distance;
        public int SetupMinutes => IsPickup ? 0 : 15 + CaseCount * 3;
        // Events count per speeldag, pickups per nacht.
        public string DurationText =>
            Nights + " " + (IsPickup ? (Nights == 1 ? "nacht" : "nachten")
                                     : (Nights == 1 ? "speeldag" : "speeldagen"));
        /// <summary>
        /// Without an explicit deadline, events fall between minute 300 and 480 in 45-minute steps
        /// chosen by Id.
        /// </summary>
        public int RequestedMinute => DeadlineMinute > 0 ? DeadlineMinute
                                          : (IsPickup ? Season.DayMinutes : 300 + (Id % 5) * 45);
        /// <summary>
        /// With Distance 20, five cases and the request at minute 300, drive takes 30 and setup 30,
        /// so the latest start is 240.
        /// </summary>
        public int LastSlot => IsPickup ? System.Math.Min(554, RequestedMinute - 1)
                                        : RequestedMinute - DriveMinutes - SetupMinutes;
        public bool Billable => Stage == Stage.Returned ||
            ((IsPickup || Production == ProductionStep.Complete) &&
             (Stage == Stage.Away || Stage == Stage.Inspection));
        /// <summary>
        /// Fixed amounts of 50, 30 and 40 per case for the three types; events take no deposit.
        /// </summary>
        public int QuotedDeposit => IsPickup
            ? Kit[0] * 50 + Kit[1] * 30 + Kit[2] * 40 : 0;
        public int RecoverableDamage => System.Math.Min(DepositReceived, RepairBill);
        public bool AwaitingRefund => Stage == Stage.Inspection
            && DepositReceived > 0 && InspectionItem < 0;
        public int ReturnMinute => ReturnSlot > 0 ? ReturnSlot : (IsBusiness ? 180 : 60);
        /// <summary>
        /// InspectedCount is spent on case types in Kit order. With Kit {2,3,1} and three
        /// inspected, type 0 has 0 left and type 1 has 3 - 1 = 2.
        /// </summary>
        public int Remaining(int item)
        {
            int before = 0;
            for (int i = 0; i < item; i++) before += Kit[i];
            return System.Math.Max(0, Kit[item] - System.Math.Max(0, InspectedCount - before));
        }
        /// <summary>
        /// The first case type still holding uninspected cases, or -1 when all are done, which
        /// AwaitingRefund relies on.
        /// </summary>
        public int InspectionItem
        {
            get
            {
                for (int i = 0; i < Kit.Length; i++)
                    if (Remaining(i) > 0) return i;
                return -1;
            }
        }
        public int Travel => IsPickup ? 0 : 18 + Distance * 2 + Transport * 6;
    }
}
