using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// The chart an alert belongs to and the manager of that chart's indicators.
    /// </summary>
    public class ChartContext
    {
        public ucChart Chart { get; set; }

        public IndicatorManager IndicatorManager { get; set; }
    }
}
