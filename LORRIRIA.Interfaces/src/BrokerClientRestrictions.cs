/*
 * Holds the allowed Op values and an attaching flag, both set once in the constructor; the set is
 * stored as passed, so the caller's later changes to it show here.
 */
using System.Collections.Generic;
using TradingAPI.MT4Server;

namespace LORRIRIA.Interfaces
{
  /// <summary>Order operations a broker connection accepts.</summary>
  public class BrokerClientRestrictions
  {
    public BrokerClientRestrictions(HashSet<Op> allowedOps, bool suppressRestrictionsWhenAttaching)
    {
      AllowedOps = allowedOps;
      SuppressRestrictionsWhenAttaching = suppressRestrictionsWhenAttaching;
    }

    public HashSet<Op> AllowedOps { get; private set; }

    public bool SuppressRestrictionsWhenAttaching { get; private set; }
  }
}
