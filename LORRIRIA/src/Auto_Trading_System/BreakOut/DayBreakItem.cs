using System;

namespace LORRIRIA.Auto_Trading_System.BreakOut
{
    /// <summary>
    /// The stored settings of a day-breakout strategy (DayBreakItemVM.GetSettings and
    /// SetSettings), times of day as whole minutes after midnight. CustomDayBreak holds the same
    /// settings for a day break as dates and flags.
    /// </summary>
    [Serializable]
    public class DayBreakItem
    {
        public double LotSize { get; set; }
        public double PercentOfAccount { get; set; }
        public OrderSizeType SizeType { get; set; }
        public int BreakOutCandleTime { get; set; }
        public int? PendingOrderExpirationTime { get; set; }
        public bool DoRearm { get; set; }
        public double? AddToPosition { get; set; }
        public int? CloseOpenOrders { get; set; }
        public double RateDistance { get; set; }
        public StopType StopType { get; set; }
        public double StopFixedValue { get; set; }
        public double? NoTradeDistance { get; set; }
        public double? LimitValue { get; set; }
        public double? LimitAsStopIfDistance { get; set; }
    }
}
