namespace LORRIRIA.Chart
{
    /// <summary>
    /// The price style page of the chart settings window. It edits the template's settings in
    /// place.
    /// </summary>
    public class PriceStyleSettingsViewModel : ViewModelBase
    {
        public PriceStyleSettingsViewModel(PriceStyleSettings settings)
        {
            Settings = settings;
        }

        public PriceStyleSettings Settings { get; private set; }
    }
}
