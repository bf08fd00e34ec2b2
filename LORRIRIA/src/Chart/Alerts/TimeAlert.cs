/*
 * Quote-driven alert that fires once an incoming quote's date, converted from the selected time
 * zone to UTC, reaches DateUtc.
 */
using System;
using System.Runtime.Serialization;
using LORRIRIA.Interfaces;
 
namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class TimeAlert : QuoteAlert
    {
        [DataMember]
        public DateTime DateUtc { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.Time;
            base.InitializeInternal();
        }

        public override string GetDescription()
        {
            return string.Format("Time Alert '{0}': Symbol - {1}; Date - {2} UTC; Comments: {3}", Name, Symbol, DateUtc, Comment);
        }

        protected override void ProcessNewQuote(QuoteData quote)
        {
            // Runs for every quote received while the alert is neither paused nor stopped, so
            // OnAlert is called again on each later quote that passes.
            if (Core.GlobalCore.ConvertFromSelectedTimeZoneToUtcDate(quote.Date) >= DateUtc)
                OnAlert();
        }
    }
}
