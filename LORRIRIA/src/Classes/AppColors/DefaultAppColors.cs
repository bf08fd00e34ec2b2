/*
 * Chooses whether a distance beyond a stop is in percent or pips, and names candle direction.
 */
using System.ComponentModel;

namespace LORRIRIA.Classes.AppColors {
    public enum PercentageBeyondAStop {
        [Description("Percent")]
        Percent,
        [Description("Pips")]
        Pips
    }

    public enum CandleStickColorType {
        Bearish,
        Bullish
    }
}
