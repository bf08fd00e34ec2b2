/*
 * Holds the settings of a horizontal line drawn on an indicator: level, color, thickness, dash
 * pattern, name, visibility and the plot it belongs to. New instances start hidden at level 80,
 * red, dashed, thickness 1. The copy constructor duplicates every property, and EqualTo compares
 * the same set field by field.
 */
using System;
using System.Windows.Media;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    [Serializable]
    public class IndicatorLineProperty
    {
        public const string IndicatorLineName = "IndicatroHorisontalLine";

        public IndicatorLineProperty(string name)
        {
            Value = 80;
            Color = Colors.Red;
            Thickness = 1;
            Style = LinePattern.Dash;
            Name = name;
            Show = false;
        }

        /// <summary>
        /// Delegates with an empty name, so its defaults match the named constructor.
        /// </summary>
        public IndicatorLineProperty() : this(string.Empty)
        {
        }

        public IndicatorLineProperty(IndicatorLineProperty property)
        {
            Value = property.Value;
            Color = property.Color;
            Thickness = property.Thickness;
            Style = property.Style;
            Name = property.Name;
            Show = property.Show;
            PlotName = property.PlotName;
        }

        public string Name { get; set; }

        public double Value { get; set; }

        public Color Color { get; set; }

        public int Thickness { get; set; }

        public LinePattern Style { get; set; }

        public bool Show { get; set; }

        public string PlotName { get; set; }

        /// <summary>
        /// Compares every property, PlotName included, with static object.Equals, so two null names
        /// count as equal; it returns false at the first mismatch.
        /// </summary>
        public bool EqualTo(IndicatorLineProperty lineProperty)
        {
            if (!Equals(Name, lineProperty.Name))
                return false;
            if (!Equals(Value, lineProperty.Value))
                return false;
            if (!Equals(Color, lineProperty.Color))
                return false;
            if (!Equals(Thickness, lineProperty.Thickness))
                return false;
            if (!Equals(Style, lineProperty.Style))
                return false;
            if (!Equals(Show, lineProperty.Show))
                return false;
            if (!Equals(PlotName, lineProperty.PlotName))
                return false;
            return true;
        }
    }
}
