/*
 * Stores the automatic ABCD tool's style: line, font, fill and a list of levels. The constructor
 * sets base values and an empty level list. GetDefaultSettings fills that list with ten standard
 * ratios, and ApplyFromDefaultSettings overwrites style and level colors from application-wide
 * settings.
 */
using ModulusFE;
using ModulusFE.LineStudies;
using LORRIRIA.Classes.AppColors;
using System;
using System.Collections.Generic;
using System.Windows.Media;

#nullable disable
namespace LORRIRIA.Chart
{
  [Serializable]
  public class AutoABCDToolSettings : BaseStyleSetting
  {
    public Color Color { get; set; }

    public double StrokeThickness { get; set; }

    public int FontSize { get; set; }

    public LinePattern StrokeType { get; set; }

    public double Opacity { get; set; }

    public List<AutoABCDToolFibbNumber> Numbers { get; set; }

    public Color UpColor { get; set; }

    public Color DownColor { get; set; }

    public double FillOpacity { get; set; }

    /// <summary>
    /// The collection initializer adds to the list the constructor already created. The order
    /// matters, because ApplyFromDefaultSettings matches levels by position.
    /// </summary>
    public static AutoABCDToolSettings GetDefaultSettings() => new AutoABCDToolSettings()
    {
      Numbers = {
        new AutoABCDToolFibbNumber(true, 1.0, Color.FromArgb((byte) byte.MaxValue, (byte) 12, (byte) 12, (byte) 12)),
        new AutoABCDToolFibbNumber(true, 0.86, Color.FromArgb((byte) byte.MaxValue, (byte) 0, (byte) 176, (byte) 80)),
        new AutoABCDToolFibbNumber(true, 0.786, Color.FromArgb((byte) byte.MaxValue, (byte) 0, (byte) 176, (byte) 240)),
        new AutoABCDToolFibbNumber(true, 0.618, Color.FromArgb((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) 0, (byte) 0)),
        new AutoABCDToolFibbNumber(true, 0.5, Color.FromArgb((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) 0, (byte) 0)),
        new AutoABCDToolFibbNumber(true, 0.382, Color.FromArgb((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) 0, (byte) 0)),
        new AutoABCDToolFibbNumber(true, 0.0, Color.FromArgb((byte) byte.MaxValue, (byte) 12, (byte) 12, (byte) 12)),
        new AutoABCDToolFibbNumber(true, 1.18, Color.FromArgb((byte) byte.MaxValue, (byte) 0, (byte) 176, (byte) 80)),
        new AutoABCDToolFibbNumber(true, 1.27, Color.FromArgb((byte) byte.MaxValue, (byte) 0, (byte) 176, (byte) 240)),
        new AutoABCDToolFibbNumber(true, 1.618, Color.FromArgb((byte) byte.MaxValue, (byte) byte.MaxValue, (byte) 0, (byte) 0))
      }
    };

    public AutoABCDToolSettings()
    {
      this.Color = Colors.Red;
      this.StrokeThickness = 1.0;
      this.FontSize = 12;
      this.StrokeType = LinePattern.Dash;
      this.Opacity = 1.0;
      this.UpColor = Colors.Yellow;
      this.DownColor = Colors.Yellow;
      this.FillOpacity = 0.3;
      // GetDefaultSettings depends on this list already existing, since its Numbers initializer
      // calls Add on it.
      this.Numbers = new List<AutoABCDToolFibbNumber>();
    }

    public void ApplyFromDefaultSettings(AppAutoABCDToolSettings defSettings)
    {
      this.Color = defSettings.Color;
      this.StrokeThickness = defSettings.Thickness;
      this.FontSize = defSettings.FontSize;
      this.StrokeType = defSettings.Pattern;
      this.Opacity = defSettings.Opacity;
      // The application settings name these fill colors, so they map onto UpColor and DownColor.
      this.DownColor = defSettings.FillDownColor;
      this.UpColor = defSettings.FillUpColor;
      this.FillOpacity = defSettings.FillOpacity;
      // Only colors are copied, matched by index, so Show and Number stay as they were. With ten
      // numbers and seven levels, entries 7 to 9 keep their own colors, and any extra levels are
      // ignored.
      for (int aIndex = 0; aIndex < this.Numbers.Count; ++aIndex)
      {
        if (defSettings.Levels.Levels.Count > aIndex)
          this.Numbers[aIndex].Color = defSettings.Levels.Levels[aIndex].Color;
      }
    }
  }
}
