using System;
using System.Collections.Generic;
using System.Windows.Media;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Settings of one output series of an indicator: how it is drawn and which of its settings
    /// the series editor shows. Name, colour, thickness, style and visibility are the ones a
    /// reference line has too.
    /// </summary>
    [Serializable]
    public class SeriesProperty : IndicatorLineProperty
    {
        /// <summary>
        /// Choices offered by the editor: every draw type, line pattern and display type.
        /// </summary>
        public static readonly string[] DrawSeriesTypes = Enum.GetNames(typeof(IndicatorDrawType));
        public static readonly string[] LineStyles = Enum.GetNames(typeof(LinePattern));
        public static readonly string[] DisplayTypes = Enum.GetNames(typeof(IndicatorDisplayType));

        /// <summary>
        /// A series is shown. The editor shows colour, draw type, display type and line settings
        /// and lets the series be hidden; the supply/demand, shade and fill settings stay hidden
        /// until a type asks for them. Each defined series gets its own coloured chart series.
        /// </summary>
        public SeriesProperty(string name) : base(name)
        {
            Show = true;
            ShowColor = ShowDrawType = ShowDisplayType = ShowLineProperty = true;
            AllowDisableProperty = true;
            IsCustomColor = true;
        }

        public SeriesProperty() : this(string.Empty)
        {
        }

        public string DisplayName { get; set; }

        public IndicatorDrawType DrawType { get; set; }

        public IndicatorDisplayType DisplayType { get; set; }

        public Color SDColor { get; set; }

        public Color DemandColor { get; set; }

        public Color SupplyColor { get; set; }

        public byte ShadeOpacity { get; set; }

        public byte FillAreaOpacity { get; set; }

        public byte SDActiveZoneOpacity { get; set; }

        public byte SDExpiredZoneOpacity { get; set; }

        public int XAxisPeriod { get; set; }

        public List<string> CustomDrawType { get; set; }

        public List<string> CustomStyle { get; set; }

        public List<string> CustomDisplayType { get; set; }

        public int CustomDrawTypeIndex { get; set; }

        public bool ShowDrawType { get; set; }

        public bool ShowDisplayType { get; set; }

        public bool ShowLineProperty { get; set; }

        public bool ShowColor { get; set; }

        public bool ShowSDColor { get; set; }

        public bool ShowShadeOpacity { get; set; }

        public bool ShowFillAreaOpacity { get; set; }

        public bool AllowDisableProperty { get; set; }

        public bool IsCustomColor { get; set; }

        /// <summary>
        /// Compares the shared line settings and every drawing setting; the editor flags and
        /// choice lists don't count.
        /// </summary>
        public bool EqualTo(SeriesProperty series)
        {
            return base.EqualTo(series)
                   && Equals(DisplayName, series.DisplayName)
                   && DrawType == series.DrawType
                   && DisplayType == series.DisplayType
                   && SDColor == series.SDColor
                   && DemandColor == series.DemandColor
                   && SupplyColor == series.SupplyColor
                   && ShadeOpacity == series.ShadeOpacity
                   && FillAreaOpacity == series.FillAreaOpacity
                   && SDActiveZoneOpacity == series.SDActiveZoneOpacity
                   && SDExpiredZoneOpacity == series.SDExpiredZoneOpacity
                   && XAxisPeriod == series.XAxisPeriod
                   && CustomDrawTypeIndex == series.CustomDrawTypeIndex;
        }
    }
}
