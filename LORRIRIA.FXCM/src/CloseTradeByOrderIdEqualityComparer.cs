using System.Collections.Generic;
using fxcore2;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// Closed trades are the same when they were closed by the same order.
    /// </summary>
    public class CloseTradeByOrderIdEqualityComparer : IEqualityComparer<O2GClosedTradeRow>
    {
        public static readonly CloseTradeByOrderIdEqualityComparer Default = new CloseTradeByOrderIdEqualityComparer();

        public bool Equals(O2GClosedTradeRow x, O2GClosedTradeRow y)
        {
            return x.CloseOrderID == y.CloseOrderID;
        }

        public int GetHashCode(O2GClosedTradeRow row)
        {
            return row.CloseOrderID == null ? 0 : row.CloseOrderID.GetHashCode();
        }
    }
}
