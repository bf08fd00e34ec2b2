/*
 * Holds two chart records, each with its price, plus a direction flag, all set together by the
 * constructor.
 */
#nullable disable
namespace LORRIRIA.Chart
{
  internal class FibRetracementPoints
  {
    public int RecordA;
    public double PriceA;
    public int RecordB;
    public double PriceB;
    public bool IsUp;

    public FibRetracementPoints(int recA, double pA, int recB, double pB, bool aIsUp)
    {
      this.RecordA = recA;
      this.PriceA = pA;
      this.RecordB = recB;
      this.PriceB = pB;
      this.IsUp = aIsUp;
    }
  }
}
