/*
 * Abstract base for channel alerts driven by an indicator series; it holds the price at which the
 * alert fired.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class ChannelBaseIndicatorAlert : SeriesAlert
    {
        public double TriggeredPrice { get; set; }

        /// <summary>
        /// Returns false when the base start fails, true otherwise.
        /// </summary>
        protected override bool InternalStart()
        {
            var result = base.InternalStart();
            if (!result)
                return false;

            return true;
        }
    }
}
