using System;
using System.Windows.Media;

namespace LORRIRIA.Chart.TimeframeOverlay
{
    /// <summary>
    /// Colours and frame thickness of the higher-timeframe boxes drawn over the chart. A rising
    /// period (open below close) uses the Up colours, any other the Dn colours. Saved with the chart
    /// template.
    /// </summary>
    [Serializable]
    public class OverlayBarStyle : IEquatable<OverlayBarStyle>
    {
        public OverlayBarStyle()
        {
            UpStrokeColor = Colors.Green;
            UpFillColor = Color.FromArgb(0x30, 0x00, 0x80, 0x00);
            DnStrokeColor = Colors.Red;
            DnFillColor = Color.FromArgb(0x30, 0xFF, 0x00, 0x00);
            StrokeThickness = 1;
        }

        public Color UpStrokeColor { get; set; }
        public Color UpFillColor { get; set; }
        public Color DnStrokeColor { get; set; }
        public Color DnFillColor { get; set; }
        public double StrokeThickness { get; set; }

        public OverlayBarStyle Clone()
        {
            return (OverlayBarStyle)MemberwiseClone();
        }

        public bool Equals(OverlayBarStyle other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return UpStrokeColor.Equals(other.UpStrokeColor) && UpFillColor.Equals(other.UpFillColor) &&
                   DnStrokeColor.Equals(other.DnStrokeColor) && DnFillColor.Equals(other.DnFillColor) &&
                   StrokeThickness.Equals(other.StrokeThickness);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OverlayBarStyle);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = UpStrokeColor.GetHashCode();
                hashCode = (hashCode * 397) ^ UpFillColor.GetHashCode();
                hashCode = (hashCode * 397) ^ DnStrokeColor.GetHashCode();
                hashCode = (hashCode * 397) ^ DnFillColor.GetHashCode();
                hashCode = (hashCode * 397) ^ StrokeThickness.GetHashCode();
                return hashCode;
            }
        }
    }
}
