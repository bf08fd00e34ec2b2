using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using TradingAPI.MT4Server;

namespace LORRIRIA.Interfaces
{
  /// <summary>Helper values and methods for working with the broker client. </summary>
  public class IBrokerClientHelper 
  {
    /// <summary>A no date object</summary>
    public static DateTime NoDate = new DateTime(1970, 1, 1);
    /// <summary>Buy limit and stop and market orders/</summary>
    public static ReadOnlyCollection<Op> BuyOps;
    /// <summary>Sell limit and stop and market orders/</summary>
    public static ReadOnlyCollection<Op> SellOps;
    /// <summary>Market buy and sell orders</summary>
    public static ReadOnlyCollection<Op> MarketOps;
    /// <summary>All limit orders</summary>
    public static ReadOnlyCollection<Op> LimitOps;
    /// <summary>All stop orders</summary>
    public static ReadOnlyCollection<Op> StopOps;
    /// <summary>All limit and stop order</summary>
    public static ReadOnlyCollection<Op> LimitAndStops;

    /// <summary>
    /// Each group is wrapped in a ReadOnlyCollection so callers cannot change the shared lists.
    /// </summary>
    static IBrokerClientHelper()
    {
      IList<Op> bOps = new List<Op>(){Op.OP_BUY, Op.OP_BUYLIMIT, Op.OP_BUYSTOP};
      BuyOps = new ReadOnlyCollection<Op>(bOps);
      
      IList<Op> sOps = new List<Op>(){ Op.OP_SELL, Op.OP_SELLLIMIT, Op.OP_SELLSTOP};
      SellOps = new ReadOnlyCollection<Op>(sOps);

      IList<Op> mOps = new List<Op> {Op.OP_BUY, Op.OP_SELL};
      MarketOps = new ReadOnlyCollection<Op>(mOps);

      IList<Op> lOps = new List<Op> {Op.OP_BUYLIMIT, Op.OP_SELLLIMIT};
      LimitOps = new ReadOnlyCollection<Op>(lOps);

      IList<Op> stOps = new List<Op> {Op.OP_BUYSTOP, Op.OP_SELLSTOP};
      StopOps = new ReadOnlyCollection<Op>(stOps);

      // Union keeps first-seen order, giving buy limit, sell limit, buy stop, sell stop.
      IList<Op> allOps = new List<Op>(LimitOps.Union(StopOps));
      LimitAndStops = new ReadOnlyCollection<Op>(allOps);
    }

    /// <summary>removes all XML tags and returns a signature</summary>
    /// <param name="s">The request text.</param>
    /// <returns>The short signature of the request.</returns>
    public static string GetShortRequest(string s)
    {
      // Only the first run of digits after "Function=" is captured; with no match the group value
      // is empty, giving "<>".
      Regex r = new Regex(@"Function=(?<ooo>\d+)");
      Match m = r.Match(s);
      return "<" + m.Groups["ooo"].Value + ">";
    }
  }
}
