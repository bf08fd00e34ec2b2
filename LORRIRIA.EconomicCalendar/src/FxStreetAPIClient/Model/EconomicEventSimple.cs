/*
 * Defines the JSON shape of one historical data point read by Parser.ParseHistory. Potency and
 * Revised are typed object, so they accept any JSON token.
 */
namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient.Model
{
    public class EconomicEventSimple
    {
        public string EventId { get; set; }
        public string EventDateId { get; set; }

        /// <summary>
        /// Kept as text. ParseHistory parses it as UTC.
        /// </summary>
        public string DateUtc { get; set; }
        public double? Actual { get; set; }
        public double? Consensus { get; set; }
        public double? Previous { get; set; }
        public string PotencySymbol { get; set; }
        public object Potency { get; set; }
        public string Symbol { get; set; }
        public bool IsPreliminar { get; set; }
        public string EventTypeId { get; set; }
        public string ForPeriod { get; set; }
        public string PeriodType { get; set; }
        public object Revised { get; set; }
    }
}
