using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Shared base for the quote alerts on a price channel between LowerBound and UpperBound. The
    /// bounds are stored with the alert; the price that fired it is not.
    /// </summary>
    [DataContract]
    public abstract class ChannelBaseAlert : QuoteAlert
    {
        [DataMember]
        public double LowerBound { get; set; }

        [DataMember]
        public double UpperBound { get; set; }

        public double TriggeredPrice { get; set; }
    }
}
