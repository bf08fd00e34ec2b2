/*
 * Lists feature groups; with no explicit values each member is numbered by position, Indicators
 * being 0 and MitSuite 14.
 */
namespace LORRIRIA.Helpers
{
    public enum EFeatureGroup
    {
        Indicators,
        SmartTools,
        Candlestick,
        LineTools,
        PatternTools,
        FiboTools,
        LabelTools,
        Other,
        ATS,
        Arrows,
        Charting,
        ChartMarker,
        ClassicTools,
        FibonacciEnhancedSuite,
        MitSuite
    }
}
