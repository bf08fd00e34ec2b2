/*
 * Price unit choices, none or pips, with fixed numeric values.
 */
using System;

namespace LORRIRIA.EconomicCalendar.TradingDataModel
{
    [Serializable]
    public enum EPriceUnit
    {
        None = 0,
        Pips = 1,
    }
}
