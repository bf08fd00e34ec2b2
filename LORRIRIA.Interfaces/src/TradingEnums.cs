namespace LORRIRIA.Interfaces
{
  /// <summary>Direction of an order; None when no side is chosen or known.</summary>
  public enum EOrderSide
  {
    Buy,
    Sell,
    None
  }

  /// <summary>Kind of an order: a market position or a pending limit or stop order.</summary>
  public enum EOrderType
  {
    None,
    Market,
    Limit,
    Stop
  }

  /// <summary>Where an order stands, as its own data gives it: a pending order on the book, an open position, or closed.</summary>
  public enum EOrderState
  {
    Placed,
    Opened,
    Closed
  }

  /// <summary>Bar period unit. Members go from the shortest to the longest, and callers compare them with &lt; and &gt;.</summary>
  public enum EPeriodicity
  {
    Tick,
    Second,
    Minute,
    Hour,
    Day,
    Week,
    Month,
    Year
  }

  /// <summary>Who placed an order. Brokers store the value as the order's magic number.</summary>
  public enum EPlaceBy
  {
    Tester,
    User1,
    API,
    AutoTradingSystem,
    SystemRules,
    PendingOrderRule,
    Modulus
  }

  /// <summary>How a stop or limit level trails the price: at a margin chosen by the user (Stop) or at a fixed 0.1 margin (Proximity).</summary>
  public enum ETrailingType
  {
    None,
    Stop,
    Proximity
  }

  /// <summary>What happened to an order, as reported by IBroker.OrderUpdate.</summary>
  public enum EUpdateAction
  {
    /// <summary>No order change, e.g. a balance or credit operation.</summary>
    None,
    /// <summary>A market position was opened.</summary>
    Opened,
    /// <summary>A pending order was placed.</summary>
    Accepted,
    /// <summary>A market position was closed.</summary>
    Closed,
    /// <summary>A pending order was deleted, cancelled or expired.</summary>
    Deleted,
    /// <summary>A market position was modified.</summary>
    Changed,
    /// <summary>A pending order was modified.</summary>
    PendingOrderModified,
    /// <summary>A pending order was filled and became a market position.</summary>
    Activated
  }

  /// <summary>Steps of a smart-fib trade, recorded in its history.</summary>
  public enum FibTradeEvent
  {
    Placing,
    Placed,
    Opened,
    Closing,
    Closed,
    Canceled
  }
}
