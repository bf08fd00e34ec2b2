namespace LORRIRIA.Interfaces
{
  /// <summary>Outcome of an order action sent to a broker.</summary>
  public class ActionResult
  {
    public ActionResult(Order obj, string msg, bool state, string accountId)
    {
      Obj = obj;
      Msg = msg;
      State = state;
      AccountID = accountId;
      // A failed action on an order that has no ticket yet is a refused placement.
      if (!state && obj != null && obj.Ticket <= 0)
        obj.IsRejected = true;
    }

    /// <summary>Gets the order as the broker returned it, or the order that was sent when the action failed.</summary>
    public Order Obj { get; private set; }

    /// <summary>Gets the error text; empty on success.</summary>
    public string Msg { get; private set; }

    /// <summary>Gets whether the action succeeded.</summary>
    public bool State { get; private set; }

    public string AccountID { get; private set; }
  }
}
