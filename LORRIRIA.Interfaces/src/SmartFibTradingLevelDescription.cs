using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>A trade set on one level of a smart fib, and the state of its order.</summary>
  public class SmartFibTradingLevelDescription
  {
    public string FibID { get; set; }

    public SmartFibTrade FibTrade { get; set; }

    public SmartFibLevel Level { get; set; }

    public bool isBLevel { get; set; }

    /// <summary>Gets or sets the ticket of the placed order; -1 when none is placed.</summary>
    public int OrderID { get; set; } = -1;

    public bool Placed { get; set; }

    public string Comment { get; set; }

    public double ABDistance { get; set; }

    public double SLOffset { get; set; }

    public double TPOffset { get; set; }

    public bool Use5PercentRule { get; set; }

    /// <summary>Gets or sets the accounts the order is placed on.</summary>
    public List<string> BrokerIDs { get; set; }
  }
}
