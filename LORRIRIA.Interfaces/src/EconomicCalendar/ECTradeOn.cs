using System;
using System.ComponentModel;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
    #region Trade enums

    /// <summary>
    /// Events on which you can trade
    /// </summary>
    public enum ECTradeOn
    {
        /// <summary>
        /// Actual
        /// </summary>
        [Description("Actual")]
        Actual,
        /// <summary>
        /// Consensus
        /// </summary>
        [Description("Consensus")]
        Consensus
    }
    /// <summary>
    /// How can you enter the trades on this event
    /// </summary>
    [Serializable]
    public enum ECManualTradeOn
    {
        /// <summary>
        /// Enter the trades manually specifying deviation in values
        /// </summary>
        [Description("Value")]
        Value,
        /// <summary>
        /// Enter the trades manually specifying deviation in percentage of consensus
        /// </summary>
        [Description("Percent of Consensus")]
        PercentOfConsensus,
        /// <summary>
        /// Enter the trades manually specifying deviation in percentage of previous
        /// </summary>
        [Description("Percent of Previous")]
        PercentOfPrevious
    }
    #endregion

}
