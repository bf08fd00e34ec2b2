using ModulusFE.LineStudies;

namespace LORRIRIA.Indicators.Encapsulations
{
    /// <summary>
    /// The rectangle drawn around one session region on the chart.
    /// </summary>
    public class EncapsulationRectangle : Rectangle
    {
        public Region Region { get; set; }
    }
}
