using LORRIRIA.Chart;
using LORRIRIA.Interfaces;

namespace LORRIRIA.BackTest
{
    /// <summary>
    /// A time frame of the backtest window's list, which holds ITimeFrame items.
    /// </summary>
    public class BackTestTimeFrame : TimeFrame, ITimeFrame
    {
    }
}
