/*
 * Carries one event date's values: actual, revised, consensus, previous, potency and rise type.
 * Parser.Parse fills it from JSON.
 */
using System;

namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient.Model
{
    public class CalendarSubscriberDto
    {
        public Guid EventDateId { get; set; }
        public decimal? Actual { get; set; }
        public decimal? Revised { get; set; }
        public decimal? Consensus { get; set; }
        public decimal? Previous { get; set; }
        public int? EventPotency { get; set; }
        public short EventRiseType { get; set; }

        /// <summary>
        /// Prints each unset nullable value as the word null. It is declared without override, so
        /// only calls made through a CalendarSubscriberDto reference reach it.
        /// </summary>
        public string ToString()
        {
            return string.Format("----->>> EventDateId:{0}; Actual:{1}; Revised:{2}; Consensus:{3}; Previous{4}; EventPotency:{5}; EventRiseType:{6}",
                EventDateId,
                !Actual.HasValue ? "null": Actual.Value.ToString(),
                !Revised.HasValue ? "null" : Revised.Value.ToString(),
                !Consensus.HasValue ? "null" : Consensus.Value.ToString(),
                !Previous.HasValue ? "null" : Previous.Value.ToString(),
                !EventPotency.HasValue ? "null" : EventPotency.Value.ToString(),
                EventRiseType);
        }
    }
}
