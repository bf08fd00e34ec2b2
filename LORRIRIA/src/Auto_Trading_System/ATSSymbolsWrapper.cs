using System;
using LORRIRIA.CustomControls;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// A chart template's entry for the buy, sell and close markers of a trading system.
    /// </summary>
    [Serializable]
    public class ATSSymbolsWrapper : TradingSystemSymbols
    {
    }
}
