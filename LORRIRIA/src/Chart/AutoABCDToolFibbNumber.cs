/*
 * Describes one level of the automatic ABCD tool by its visibility, ratio and color, and converts
 * it to the charting library's FiboNumber.
 */
using ModulusFE.LineStudies;
using System;
using System.Windows.Media;

#nullable disable
namespace LORRIRIA.Chart
{
  [Serializable]
  public class AutoABCDToolFibbNumber
  {
    public bool Show;
    public double Number;
    public Color Color;

    public AutoABCDToolFibbNumber()
    {
    }

    public AutoABCDToolFibbNumber(bool aShow, double aNumber, Color aColor)
    {
      this.Show = aShow;
      this.Number = aNumber;
      this.Color = aColor;
    }

    /// <summary>
    /// Each call builds a new FiboNumber from the three fields.
    /// </summary>
    public FiboNumber ConverToFibo() => new FiboNumber(this.Show, this.Number, this.Color);
  }
}
