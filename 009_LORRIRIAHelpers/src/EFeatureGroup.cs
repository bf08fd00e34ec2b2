namespace LORRIRIA.Helpers
{
    public enum EFeatureGroup
    {
        Indicators,
        SmartTools,
        CandlestickTools,
        LineTools,
        PatternTools,
        FiboTools,
        LabelTools,
        OtherDrawings
    }
}
