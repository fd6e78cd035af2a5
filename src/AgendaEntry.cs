/*
 * Plain data record pairing a booking with an action, display text, priority and day-and-minute
 * timing.
 */
namespace EventRental
{
    public sealed class AgendaEntry
    {
        public Booking Job;
        public AgendaAction Action;
        public string Title;
        public string Detail;
        public int Priority;
        public int Day;
        public int Minute;
    }
}
