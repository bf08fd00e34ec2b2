/*
 * Holds swing points A and B, derives the retracement and extension prices from them, and tests
 * whether the swing qualifies for plotting. Callers set the prices and indices, then call
 * CalculateFibPoints before CanPlot or NeedReverse, since both read the derived fields.
 */
#nullable disable
namespace LORRIRIA.Chart
{
  internal class ABCDPoints
  {
    public double APrice;
    public int AIndex;
    public double BPrice;
    public int BIndex;
    public double pA;
    public double pB;
    public double p786;
    public double p86;
    public double p1_618;
    public double p1_27;
    public double p1_18;
    public bool IsUp = true;

    public void CalculateFibPoints()
    {
      this.pA = this.APrice;
      this.pB = this.BPrice;
      this.p786 = this.CalcPoint(0.786);
      this.p86 = this.CalcPoint(0.86);
      this.p1_618 = this.CalcPoint(1.618);
      this.p1_27 = this.CalcPoint(1.27);
      this.p1_18 = this.CalcPoint(1.18);
    }

    private double CalcPoint(double ratio)
    {
      double swing = this.BPrice - this.APrice;
      // Ratios up to 1 measure back from B and larger ratios project from A; with A=100 and B=110
      // the swing is 10, so 0.786 gives 102.14 and 1.618 gives 116.18.
      return ratio <= 1.0 ? this.BPrice - ratio * swing : this.APrice + ratio * swing;
    }

    public bool CanPlot()
    {
      // An index of -1 marks an unset point, and B may not come before A.
      if (this.AIndex == -1 || this.BIndex == -1 || this.BIndex < this.AIndex)
        return false;
      if (this.IsUp)
      {
        if (this.BPrice > this.p1_618 || this.BPrice > this.p1_27 && this.APrice < this.p786 || this.BPrice > this.p1_18 && this.APrice < this.p86)
          return true;
      }
      else if (this.BPrice < this.p1_618 || this.BPrice < this.p1_27 && this.APrice > this.p786 || this.BPrice < this.p1_18 && this.APrice > this.p86)
        return true;
      return false;
    }

    /// <summary>
    /// pA is the A price saved by the last CalculateFibPoints call, so this reports whether A has
    /// since moved past it.
    /// </summary>
    public bool NeedReverse() => this.IsUp ? this.AIndex != -1 && this.APrice < this.pA : this.AIndex != -1 && this.APrice > this.pA;
  }
}
