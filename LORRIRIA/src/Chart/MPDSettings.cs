using System.ComponentModel;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Renko (MPD) brick settings: a fixed brick of BoxSize pips, or a brick as high as the last
    /// ATR over ATRLength bars.
    /// </summary>
    public class MPDSettings
    {
        public MPDSettings()
        {
            SelectedRenkoStyle = RenkoStyle.Fixed;
            BoxSize = 10;
            ATRLength = 14;
        }

        [DisplayName("Renko Style")]
        public RenkoStyle SelectedRenkoStyle { get; set; }

        [DisplayName("Box Size (pips)")]
        public int BoxSize { get; set; }

        [DisplayName("ATR Length")]
        public int ATRLength { get; set; }

        public MPDSettings Clone()
        {
            return (MPDSettings)MemberwiseClone();
        }
    }
}
