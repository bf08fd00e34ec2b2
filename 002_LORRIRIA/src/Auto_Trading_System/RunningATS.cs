using LORRIRIA.Chart;

namespace LORRIRIA
{
    /// <summary>
    /// A trading system running on a chart, as the main window lists it.
    /// </summary>
    public class RunningATS
    {
        public ucChart Chart { get; set; }

        public string Header { get; set; }
    }
}
