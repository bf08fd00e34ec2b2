using System;
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// What is kept of a fired alert in the alert history (AlertHistory.hist).
    /// </summary>
    [DataContract]
    public class HistoricalAlert
    {
        /// <summary>
        /// Local time the alert fired.
        /// </summary>
        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime CreationDateUtc { get; set; }

        /// <summary>
        /// "Price", "Indicator" or "Object".
        /// </summary>
        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public Condition Condition { get; set; }

        [DataMember]
        public string Comment { get; set; }

        [DataMember]
        public string Series { get; set; }

        [DataMember]
        public string ChartName { get; set; }
    }
}
