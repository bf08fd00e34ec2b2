using System;
using System.ComponentModel;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
    #region Volatility enums

    /// <summary>
    /// Event volatility
    /// </summary>
    [Serializable]
    public enum ECEconomicEventVolatility
    {
        /// <summary>
        /// No volatility is associated with this event
        /// </summary>
        [Description("No Volatility")]
        NoVolatility = 0,
        /// <summary>
        /// Low volatility is associated with this event
        /// </summary>
        [Description("Low Volatility")]
        LowVolatility = 1,
        /// <summary>
      /// Moderate volatility is associated with this event
        /// </summary>
        [Description("Moderate Volatility")]
        ModerateVolatility = 2,
        /// <summary>
        /// High volatility is associated with this event
        /// </summary>
        [Description("High Volatility")]
        HighVolatility = 3
    }
    #endregion

    #region EventVolatilityFilter enums

    /// <summary>
    /// Events filter by volatility
    /// </summary>
    public enum ECEventVolatilityFilter
    {
        /// <summary>
        /// Use all events irrespective of the volatile
        /// </summary>
        [Description("All")]
        All = (int)ECEconomicEventVolatility.NoVolatility,
        /// <summary>
        /// Filter all events with association of Low and above volatility
        /// </summary>
        [Description("Low and above")]
        LowAndAbove = (int)ECEconomicEventVolatility.LowVolatility,
        /// <summary>
        /// Filter all events with association of Moderate and above volatility
        /// </summary>
        [Description("Moderate and above")]
        ModerateAndAbove = (int)ECEconomicEventVolatility.ModerateVolatility,
        /// <summary>
        /// Filter all events with association of High volatility
        /// </summary>
        [Description("Only High")]
        OnlyHigh = (int)ECEconomicEventVolatility.HighVolatility
    }
    #endregion

}
