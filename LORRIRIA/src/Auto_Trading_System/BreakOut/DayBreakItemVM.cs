/*
 * Holds the settings for a daily breakout rule and turns them into pending limit orders. Check
 * waits until the next-to-last bar's time of day equals BreakOutCandleTime, then votes a direction
 * from the five bars before it. It builds an order with entry rate, pip stop, pip target, lot size
 * and optional expiry. The private state field links the calls: Check and SetPlacedState set
 * OrderPlaced, CheckAddToPosition moves it to PositionAdded, and CheckCloseOpenOders and
 * ResetState return it to Initial. SetSettings and GetSettings map to and from DayBreakItem,
 * converting TimeSpan values to whole minutes and back.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using LORRIRIA.Interfaces;
using LORRIRIA.Indicators;
using static LORRIRIA.Core;

namespace LORRIRIA.Auto_Trading_System.BreakOut
{
    [Serializable]
    public class DayBreakItemVM : INotifyPropertyChanged
    {
        #region Properties && Fields

        /// <summary>
        /// AddToPositionAllowed and CheckCloseOpenOders read this lifecycle value; it is not part
        /// of DayBreakItem, so SetSettings and GetSettings do not carry it.
        /// </summary>
        private DaybreakState state;

        private double _lotSize { get; set; }
        /// <summary>
        /// Like every property here, the setter raises PropertyChanged only when the value actually
        /// changes, so assigning the same value twice notifies once.
        /// </summary>
        public double LotSize
        {
            get { return _lotSize; }
            set
            {
                if (_lotSize != value)
                {
                    _lotSize = value;
                    RaisePropertyChanged("LotSize");
                }
            }
        }

        private double _percentOfAccount { get; set; }
        public double PercentOfAccount
        {
            get { return _percentOfAccount; }
            set
            {
                if (_percentOfAccount != value)
                {
                    _percentOfAccount = value;
                    RaisePropertyChanged("PercentOfAccount");
                }
            }
        }


        /// <summary>
        /// The backing fields from here down are public, and writing one directly changes the value
        /// without raising PropertyChanged.
        /// </summary>
        public OrderSizeType _sizeType;
        public OrderSizeType SizeType
        {
            get { return _sizeType; }
            set { if (_sizeType != value) { _sizeType = value; RaisePropertyChanged("SizeType"); } }
        }

        public TimeSpan _breakOutCandleTime;
        public TimeSpan BreakOutCandleTime
        {
            get { return _breakOutCandleTime; }
            set { if (_breakOutCandleTime != value) { _breakOutCandleTime = value; RaisePropertyChanged("BreakOutCandleTime"); } }
        }

        public TimeSpan? _pendingOrderExpirationTime;
        public TimeSpan? PendingOrderExpirationTime
        {
            get { return _pendingOrderExpirationTime; }
            set { if (_pendingOrderExpirationTime != value) { _pendingOrderExpirationTime = value; RaisePropertyChanged("PendingOrderExpirationTime"); } }
        }

        public bool _doRearm = false;
        public bool DoRearm
        {
            get { return _doRearm; }
            set { if (_doRearm != value) { _doRearm = value; RaisePropertyChanged("DoRearm"); } }
        }

        public double? _addToPosition;
        public double? AddToPosition
        {
            get { return _addToPosition; }
            set { if (_addToPosition != value) { _addToPosition = value; RaisePropertyChanged("AddToPosition"); } }
        }

        public TimeSpan? _closeOpenOrders;
        public TimeSpan? CloseOpenOrders
        {
            get { return _closeOpenOrders; }
            set { if (_closeOpenOrders != value) { _closeOpenOrders = value; RaisePropertyChanged("CloseOpenOrders"); } }
        }

        public double _rateDistance;
        public double RateDistance
        {
            get { return _rateDistance; }
            set { if (_rateDistance != value) { _rateDistance = value; RaisePropertyChanged("RateDistance"); } }
        }

        public StopType _stopType;
        public StopType StopType
        {
            get { return _stopType; }
            set { if (_stopType != value) { _stopType = value; RaisePropertyChanged("StopType"); } }
        }

        public double _stopFixedValue;
        public double StopFixedValue
        {
            get { return _stopFixedValue; }
            set { if (_stopFixedValue != value) { _stopFixedValue = value; RaisePropertyChanged("StopFixedValue"); } }
        }

        public double? _noTradeDistance;
        public double? NoTradeDistance
        {
            get { return _noTradeDistance; }
            set { if (_noTradeDistance != value) { _noTradeDistance = value; RaisePropertyChanged("NoTradeDistance"); } }
        }

        public double? _limitValue;
        public double? LimitValue
        {
            get { return _limitValue; }
            set { if (_limitValue != value) { _limitValue = value; RaisePropertyChanged("LimitValue"); } }
        }

        public double? _limitAsStopIfDistance;
        public double? LimitAsStopIfDistance
        {
            get { return _limitAsStopIfDistance; }
            set { if (_limitAsStopIfDistance != value) { _limitAsStopIfDistance = value; RaisePropertyChanged("LimitAsStopIfDistance"); } }
        }

        #endregion

        public void ResetState()
        {
            state = DaybreakState.Initial;
        }

        public void SetPlacedState()
        {
            state = DaybreakState.OrderPlaced;
        }

        /// <summary>
        /// True only while state is OrderPlaced; once CheckAddToPosition succeeds, state becomes
        /// PositionAdded and this turns false, so gating on it allows at most one add per
        /// placement.
        /// </summary>
        public bool AddToPositionAllowed
        {
            get
            {
                return AddToPosition.HasValue && state == DaybreakState.OrderPlaced;
            }
        }

        /// <summary>
        /// With CloseOpenOrders at 21:00 and state OrderPlaced, a call at 21:05 by
        /// GlobalCore.TimeNowAdjustedToTimezone returns true and resets state to Initial, after
        /// which calls return false until state leaves Initial again; before 21:00, or with no
        /// CloseOpenOrders, it returns false.
        /// </summary>
        public bool CheckCloseOpenOders()
        {
            if (CloseOpenOrders.HasValue && state != DaybreakState.Initial)
            {
                var close = GlobalCore.TimeNowAdjustedToTimezone.TimeOfDay > CloseOpenOrders.Value;
                if (close)
                {
                    state = DaybreakState.Initial;
                }
                return close;
            }
            return false;
        }

        /// <summary>
        /// The sign of AddToPosition picks the direction and its size sets the pip threshold: 15
        /// with PipProfit 20 returns a market copy, while -15 with PipProfit -12 returns null
        /// because 15 exceeds 12. It does not consult state itself, and it requires the broker to
        /// return order parameters for the symbol.
        /// </summary>
        public Order CheckAddToPosition(Order order)
        {
            if (order != null)
            {
                if (AddToPosition.HasValue)
                {
                    var close = order != null ? (decimal)order.PipProfit : 0;
                    var orderParams = GlobalCore.Broker.CurrentBroker.GetOrderParams(order.Symbol);

                    if (orderParams != null)
                    {
                        var addToPosition = AddToPosition.Value;

                        var conditionBuy = addToPosition > 0 && close > 0;
                        var conditionSell = addToPosition < 0 && close < 0;

                        if ((conditionBuy || conditionSell)
                            && Math.Abs(addToPosition) <= Math.Abs((double)close))
                        {
                            // Only the order type is changed on the copy; state moves to
                            // PositionAdded so AddToPositionAllowed turns false.
                            var newOrder = order.Clone();
                            newOrder.Type = EOrderType.Market;
                            state = DaybreakState.PositionAdded;

                            return newOrder;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null with daybreakCandle null until the next-to-last bar's time matches
        /// BreakOutCandleTime; on a match daybreakCandle is set even when no order follows (no
        /// direction, or stop beyond NoTradeDistance), and state changes only when an order is
        /// returned.
        /// </summary>
        public AtsOrder Check(List<BarData> bars, double pipSize, double equity, out DateTime? daybreakCandle)
        {
            daybreakCandle = null;
            var count = bars.Count;

            // checkDirection reads bars down to index count - 7, so seven bars is the minimum.
            if (count < 7)
            {
                return null;
            }

            // The last bar is skipped, and the one before it is taken as the breakout candle.
            var forming = bars[count - 2];

            var check = forming.Date.TimeOfDay == BreakOutCandleTime;

            if (check)
            {
                daybreakCandle = forming.Date;

                var signal = checkDirection(bars);

                if (signal == EOrderSide.None)
                {
                    return null;
                }

                // The defaults are for Sell: entry above the High, with the stop measured to the
                // Low. For Buy the sides swap and the offset is negated, so the entry lands below
                // the Low.
                var stopRate = forming.High;
                var rateDistance = this.RateDistance;
                var referenceRateStop = forming.Low;

                if (signal == EOrderSide.Buy)
                {
                    stopRate = forming.Low;
                    rateDistance *= -1;
                    referenceRateStop = forming.High;
                }

                // The offset is RateDistance × pipSize × 10: with High 1.1050, Low 1.1000,
                // RateDistance 2 and pipSize 0.0001, a Sell entry is 1.1070 and a Buy entry is
                // 1.0980.
                var orderRate = stopRate + rateDistance * pipSize * 10;

                // The stop spans the whole candle plus the offset, in pipSize × 10 units: |1.1070
                // - 1.1000| / 0.0001 / 10 = 7.0 for the Sell above, and likewise 7.0 for the Buy.
                var stop = Math.Abs(orderRate - referenceRateStop);
                stop = stop / pipSize / 10;
                stop = Math.Round(stop, 1);

                if (this.StopType == StopType.Fixed)
                {
                    stop = StopFixedValue;
                }

                // This compares the final stop, so with a Fixed stop type it checks StopFixedValue
                // rather than the candle size.
                if (this.NoTradeDistance.HasValue)
                {
                    if (stop > this.NoTradeDistance.Value)
                    {
                        // no trade
                        return null;
                    }
                }

                double limit = 0;

                if (LimitValue.HasValue)
                {
                    limit = LimitValue.Value;
                }

                // With no LimitValue the target starts at 0, so any positive LimitAsStopIfDistance
                // makes the target equal the stop; with LimitValue 10 and LimitAsStopIfDistance 5
                // the target stays 10.
                if (LimitAsStopIfDistance.HasValue)
                {
                    if (LimitAsStopIfDistance.Value > limit)
                    {
                        limit = stop;
                    }
                }

                var lots = LotSize;

                // For percent sizing, equity 500000 at 3 percent gives 500000 / 100 × 3 / 100000 =
                // 0.15 lots; with zero or negative equity, LotSize is used instead.
                if (SizeType == OrderSizeType.PercentOfAccount && equity > 0)
                {
                    lots = equity / 100d * PercentOfAccount / 100000d;
                }

                // Math.Round's default rounds midpoints to even, and small results can round to 0,
                // e.g. equity 10000 at 2 percent gives 0.002, which becomes 0.
                lots = Math.Round(lots, 2);

                state = DaybreakState.OrderPlaced;

                var atsOrder = new AtsOrder
                {
                    Type = EOrderType.Limit,
                    Rate = orderRate,
                    Side = signal,
                    Size = lots,
                    SL = stop,
                    TP = limit,
                    TpPriceUnit = EPriceUnit.Pips,
                    SlPriceUnit = EPriceUnit.Pips
                };

                // Expiry is today's date from the local clock plus the offset, with seconds
                // dropped; an offset of 25 hours lands at 01:00 the next day.
                if (this.PendingOrderExpirationTime.HasValue)
                {
                    var expTime = DateTime.Now.Date;
                    expTime = expTime.AddMinutes(PendingOrderExpirationTime.Value.TotalMinutes);
                    expTime = new DateTime(expTime.Year, expTime.Month, expTime.Day, expTime.Hour, expTime.Minute, 0);

                    atsOrder.Expiration = expTime;
                }

                return atsOrder;
            }

            return null;
        }

        public bool GetOrderSide()
        {


            return true;
        }

        /// <summary>
        /// Votes over the five bars before the breakout candle (indices count - 3 down to count -
        /// 7): bullish +1, bearish -1, open equal to close 0. Three up and two down give +1 and
        /// Buy; two up, two down and one flat give 0 and None.
        /// </summary>
        private EOrderSide checkDirection(List<BarData> bars)
        {
            var count = bars.Count;
            var yIndex = count - 2;
            // не учитывать текущий
            var x = 1;
            var directionValue = 0;

            while (x < 6)
            {
                var bar = bars[yIndex - x];
                var open = bar.Open;
                var close = bar.Close;

                if (open > close)
                {
                    directionValue--;
                }
                else if (open < close)
                {
                    directionValue++;
                }

                x++;
            }

            if (directionValue == 0 || Math.Abs(directionValue) <= 0)
            {
                return EOrderSide.None;
            }

            return directionValue > 0 ? EOrderSide.Buy : EOrderSide.Sell;
        }


        // settings
        public static DayBreakItemVM SetSettings(DayBreakItem dayBreak)
        {
            // A null DayBreakItem yields null; otherwise minute counts become TimeSpans, and null
            // optional times stay null.
            if (dayBreak == null)
            { 
                return null;
            }

            return new DayBreakItemVM
            {
                AddToPosition = dayBreak.AddToPosition,
                BreakOutCandleTime = TimeSpan.FromMinutes(dayBreak.BreakOutCandleTime),
                CloseOpenOrders = dayBreak.CloseOpenOrders.HasValue ? TimeSpan.FromMinutes(dayBreak.CloseOpenOrders.Value) : (TimeSpan?)null,
                DoRearm = dayBreak.DoRearm,
                LimitAsStopIfDistance = dayBreak.LimitAsStopIfDistance,
                LimitValue = dayBreak.LimitValue,
                LotSize = dayBreak.LotSize,
                NoTradeDistance = dayBreak.NoTradeDistance,
                PendingOrderExpirationTime = dayBreak.PendingOrderExpirationTime.HasValue ? TimeSpan.FromMinutes(dayBreak.PendingOrderExpirationTime.Value) : (TimeSpan?)null,
                PercentOfAccount = dayBreak.PercentOfAccount,
                RateDistance = dayBreak.RateDistance,
                SizeType = dayBreak.SizeType,
                StopFixedValue = dayBreak.StopFixedValue,
                StopType = dayBreak.StopType
            };
        }


        /// <summary>
        /// This reverses SetSettings, but the (int) casts drop fractional minutes, so a TimeSpan of
        /// 90.75 minutes is stored as 90.
        /// </summary>
        public static DayBreakItem GetSettings(DayBreakItemVM dayBreakVM)
        {
            if (dayBreakVM == null)
            {
                return null;
            }

            return new DayBreakItem
            {
                AddToPosition = dayBreakVM.AddToPosition,
                BreakOutCandleTime = (int)dayBreakVM.BreakOutCandleTime.TotalMinutes,
                CloseOpenOrders = dayBreakVM.CloseOpenOrders.HasValue ? (int)dayBreakVM.CloseOpenOrders.Value.TotalMinutes : (int?)null,
                DoRearm = dayBreakVM.DoRearm,
                LimitAsStopIfDistance = dayBreakVM.LimitAsStopIfDistance,
                LimitValue = dayBreakVM.LimitValue,
                LotSize = dayBreakVM.LotSize,
                NoTradeDistance = dayBreakVM.NoTradeDistance,
                PendingOrderExpirationTime = dayBreakVM.PendingOrderExpirationTime.HasValue ? (int)dayBreakVM.PendingOrderExpirationTime.Value.TotalMinutes : (int?)null,
                PercentOfAccount = dayBreakVM.PercentOfAccount,
                RateDistance = dayBreakVM.RateDistance,
                SizeType = dayBreakVM.SizeType,
                StopFixedValue = dayBreakVM.StopFixedValue,
                StopType = dayBreakVM.StopType
            };
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave it null.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
