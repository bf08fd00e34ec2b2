/*
 * Decides whether a trailing stop-loss or take-profit should move, and to where. Each method
 * measures how far the level has drifted past the stored gap from the current price. That distance
 * is counted in units of PipSize times ten and rounded to one decimal, and the margin minus it is
 * written back to the description. Once the distance reaches the margin, the method proposes a
 * level that restores the gap.
 */
using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Broker
{
  public static class TrailingHelper
  {
    /// <summary>
    /// Example, sell: SL 1.1050, price 1.1000, gap 0.0030 and PipSize 0.0001 give 0.0020 / 0.001 =
    /// 2.0, so with margin 0.1 the new SL is 1.1030. A NaN gap throws on the decimal cast, and a
    /// zero PipSize divides by zero.
    /// </summary>
    public static bool SLTriggered(TrailingDescription description, double sl, out double newSL)
    {
      decimal slRange;
      if (description.OrderSide == EOrderSide.Sell)
      {
        var sLDelta = (decimal)(sl - description.CurrentPrice - description.SLTrailingDif);
        slRange = sLDelta / (description.PipSize * 10);
        slRange = Math.Round(slRange, 1);
        description.StopProximity = description.SLMgn - slRange;
        if (slRange < description.SLMgn)
        {
          newSL = -1;
          return false;
        }
        newSL = description.CurrentPrice + description.SLTrailingDif;
        return true;
      }

      slRange = (decimal)(description.CurrentPrice - sl - description.SLTrailingDif);
      slRange = slRange / (description.PipSize * 10);
      slRange = Math.Round(slRange, 1);
      description.StopProximity = description.SLMgn - slRange;
      if (slRange < description.SLMgn)
      {
        newSL = -1;
        return false;
      }
      newSL = description.CurrentPrice - description.SLTrailingDif;
      return true;
    }


    /// <summary>
    /// Example, buy: TP 1.1060, price 1.1020, gap 0.0030 and PipSize 0.0001 give 1.0, so the new TP
    /// is 1.1050. newTP is -1 whenever false is returned, but LimitProximity is written either way.
    /// </summary>
    public static bool TPTriggered(TrailingDescription description, double tp, out double newTP)
    {
      decimal tpRange;
      if (description.OrderSide == EOrderSide.Buy)
      {
        decimal tpDelta = (decimal)(tp - description.CurrentPrice - description.TPTrailingDif);
        tpRange = tpDelta / (description.PipSize * 10);
        tpRange = Math.Round(tpRange, 1);
        description.LimitProximity = description.TPMgn - tpRange;
        if (tpRange < description.TPMgn)
        {
          newTP = -1;
          return false;
        }
        newTP = description.CurrentPrice + description.TPTrailingDif;
        return true;
      }

      tpRange = (decimal)(description.CurrentPrice - tp - description.TPTrailingDif);
      tpRange = tpRange / (description.PipSize * 10);
      tpRange = Math.Round(tpRange, 1);
      description.LimitProximity = description.TPMgn - tpRange;
      if (tpRange < description.TPMgn)
      {
        newTP = -1;
        return false;
      }
      newTP = description.CurrentPrice - description.TPTrailingDif;
      return true;
    }
  }
}
