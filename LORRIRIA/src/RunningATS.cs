using LORRIRIA.Chart;

namespace LORRIRIA
{
    /// <summary>
    /// An auto trading system running on a chart, as listed on the ribbon.
    /// </summary>
    public class RunningATS
    {
        public ucChart Chart { get; set; }

        public string Header { get; set; }
    }
}
