/*
 * Declares the enumerations shared across the rental game; some are cast to integers, so their
 * member order matters.
 */
namespace EventRental
{
    public enum AgendaAction{Request,Quote,Plan,Pack,Return,Fuel,Invoice,Payment,Reply,Scheduled,Recall,Receipt}
    public enum Align{Left,Center,Right}
    public enum CareKind{None,Cleaning,Maintenance}
    /// <summary>
    /// The pickup bay shows the body whose index equals this value, so member order must match its
    /// bodies array.
    /// </summary>
    public enum CollectionVehicle{Auto,Aanhanger,Bestelbus}
    public enum CrewRole{Stagehand,Chauffeur,Technicus}
    public enum Face{Normal,Bold,Mono}
    public enum ProductionStep{None,Loading,Outbound,Setup,Show,Strike,Inbound,Unloading,Complete}
    public enum QuoteReply{None,Waiting,Accepted,Revise}
    public enum ShiftPanel{Street,Repairs,Season,CloseDay,Result,Restart,Inspection,Phone,Mixing,Coaster,Office,Kitchen}
    /// <summary>
    /// A returning booking in Inspection appears at the counter at once, skipping the arrival
    /// drive.
    /// </summary>
    public enum Stage{Offer,Booked,Packed,Away,Returned,Missed,Inspection,Scheduled}
    public enum WorkSpot{None,RepairBench,Speaker,Lamp,StageDeck,Dock,Gate,PlanningTable,Pickup,HomeOffice,Kitchen}
}
