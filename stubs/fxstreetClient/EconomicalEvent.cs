// Stand-in for the FXStreet calendar client's model (fxstreetClient.Model.EconomicalEvent): one
// event date of the calendar as the service's JSON gives it, deserialized by name. It holds only
// the members the calendar parser reads.
namespace fxstreetClient.Model
{
    public class EconomicalEvent
    {
        public string IdEcoCalendar { get; set; }
        public string IdEcoCalendarDate { get; set; }
        public string IdEcoCalendarType { get; set; }
        public string Name { get; set; }
        public string Country { get; set; }
        public string Currency { get; set; }
        public string InternationalCode { get; set; }
        public EventDateTime DateTime { get; set; }
        public bool AllDay { get; set; }
        public bool Tentative { get; set; }
        public double? Actual { get; set; }
        public double? Consensus { get; set; }
        public double? Previous { get; set; }
        public double? Revised { get; set; }
        public string DisplayActual { get; set; }
        public string DisplayConsensus { get; set; }
        public string DisplayPrevious { get; set; }
        public string DisplayRevised { get; set; }
        public string PotActual { get; set; }
        public string Unit { get; set; }
        public int Volatility { get; set; }
        public string HTMLDescription { get; set; }
        public bool Better { get; set; }
        public bool Worst { get; set; }
    }

    /// <summary>
    /// The time of an event date; Date is the UTC time as text.
    /// </summary>
    public class EventDateTime
    {
        public string Date { get; set; }
    }
}
