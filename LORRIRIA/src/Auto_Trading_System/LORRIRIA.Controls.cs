/*
 * Defines the event-argument types for trading actions, alerts, alert property changes and
 * add-to-position requests, plus small data holders and three trading action types derived from
 * TradingActionBase. Each action type reports problems through Validate, where an empty string
 * means the action is usable and any other text is the reason it is not. Each also copies itself
 * through Clone and describes itself through ToString for display. OpenOrderAction is marked for
 * data-contract serialization of its order and three flags, and a WPF value converter turns a
 * stored password into button text.
 */
using System;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using System.Collections.Generic;

using System.ComponentModel;

using Microsoft.Win32;


using LORRIRIA.Windows;
using LORRIRIA.Interfaces;

using LORRIRIA.Indicators;

using LORRIRIA.Helpers;



using NLog;
using LORRIRIA.Broker;


namespace LORRIRIA.Auto_Trading_System
{
    #region Events
    public class TradingActionEventArgs : EventArgs
    {    
        public bool IsOpen { get; set; }
        public string TradingSystemName { get; set; }

        public IList<Order> Orders { get; set; }

        /// <summary>
        /// Creates the Orders list up front so it is never null; the other constructors chain here
        /// with this() before they add to it.
        /// </summary>
        public TradingActionEventArgs()
        {
            Orders = new List<Order>();
        }

        public TradingActionEventArgs(string systemName, bool isOpen, IList<Order> orders)
            : this()
        {
            TradingSystemName = systemName;
            IsOpen = isOpen;

            // Copies the entries into this object's own list, so later changes to the caller's
            // list do not show up here, though the Order objects themselves are shared. A null
            // orders argument throws here.
            foreach (var o in orders)
            {
                Orders.Add(o);
            }
        }

        /// <summary>
        /// Single-order shortcut; a null order is stored as a null entry rather than rejected.
        /// </summary>
        public TradingActionEventArgs(string systemName, bool isOpen, Order order)
            : this()
        {
            TradingSystemName = systemName;
            IsOpen = isOpen;
            Orders.Add(order);
        }
    }

    public class TradingAlertEventArgs : EventArgs
    {
        public AutoTradingAlert AutoTradingAlert { get; set; }

        public ATSSystem System { get; set; }

        public EExecutionType ExecutionType { get; set; }

        public string Message { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The description comes before the message in the parameter list, so swapping them at a
        /// call site compiles silently.
        /// </summary>
        public TradingAlertEventArgs(
            AutoTradingAlert alert,
            ATSSystem system,
            EExecutionType type,
            string desc,
            string message)
        {
            this.AutoTradingAlert = alert;
            this.System = system;
            this.Message = message;
            this.ExecutionType = type;
            this.Description = desc;
        }
    }

    /// <summary>
    /// Names which property of which alert changed.
    /// </summary>
    public class TAPropertyChangedEventArgs : EventArgs
    {
        public AutoTradingAlert AutoTradingAlert
        {
            get;
            set;
        }

        public string PropertyName
        {
            get;
            set;
        }

        public TAPropertyChangedEventArgs(AutoTradingAlert alert, string propertyName)
        {
            this.AutoTradingAlert = alert;
            PropertyName = propertyName;
        }
    }

    public class AddToPositionEventArgs : EventArgs
    {
        public double Price { get; set; }
        public bool Add { get; set; }
        public string AtsName { get; set; }

        public AddToPositionEventArgs() { }
    }

    #endregion

    /// <summary>
    /// Pairs an integer indicator hash with the series properties saved for it; the constructor
    /// starts with an empty list, never null.
    /// </summary>
    [Serializable]
    public class SeriesSaveItem
    {
        public int IndicatorHash { get; set; }
        public List<SeriesProperty> Series { get; set; }

        public SeriesSaveItem()
        {
            Series = new List<SeriesProperty>();
        }
    }

    public class CustomDayBreak
    {
        public CustomDayBreakSizeUnits SizeUnit { get; set; }
        public DateTime BreakOutCandleTime { get; set; }
        public DateTime PendingOrderExpiration { get; set; }
        public Boolean Rearm { get; set; }
        public Boolean AddToPosition { get; set; }
        public CustomDayBreak()
        {

        }
    }

    [Serializable]
    public class BasketOrderAction : TradingActionBase
    {
        public BasketOrder BasketOrder { get; set; }

        /// <summary>
        /// Only a missing basket makes this action invalid.
        /// </summary>
        internal override string Validate()
        {
            if (BasketOrder == null)
            {
                return "Basket order is not set";
            }
            return string.Empty;
        }

        /// <summary>
        /// Without a basket the clone is an empty action. Otherwise it gets a new BasketOrder, but
        /// Buy and Sell are assigned by reference, so the clone and the original share those
        /// collections.
        /// </summary>
        public override TradingActionBase Clone()
        {
            if (BasketOrder == null)
            {
                return new BasketOrderAction();
            }

            var basket = new BasketOrder
            {
                Amount = BasketOrder.Amount,

                Buy = BasketOrder.Buy,
                Name = BasketOrder.Name,
                Sell = BasketOrder.Sell
            };

            var clone = new BasketOrderAction
            {
                BasketOrder = basket
            };

            return clone;
        }

        /// <summary>
        /// Reports only the counts, e.g. 3 buy entries and 1 sell entry give "Buy: 3; Sell: 1".
        /// </summary>
        public override string ToString()
        {
            if (BasketOrder == null)
            {
                return "Basket order isn`t set";
            }

            StringBuilder str = new StringBuilder();
            str.Append("Buy: ");
            str.Append(BasketOrder.Buy.Count);

            str.Append("; Sell: ");
            str.Append(BasketOrder.Sell.Count);
            return str.ToString();
        }

    }

    [Serializable]
    public class ClosePositionAction : TradingActionBase
    {
        /// <summary>
        /// True closes all buys and false closes all sells, matching the text ToString returns.
        /// </summary>
        public bool AllBuys { get; set; }

        internal override string Validate()
        {
            return string.Empty;
        }

        public override TradingActionBase Clone()
        {
            return new ClosePositionAction { AllBuys = AllBuys };
        }

        public override string ToString()
        {
            return !AllBuys ? "Close All Sells" : "Close All Buys";
        }
    }

    [Serializable]
    [DataContract]
    public class OpenOrderAction : TradingActionBase
    {
        [DataMember]
        public Order Order { get; set; }

        [DataMember]
        public Boolean UseATRstop { get; set; }

        [DataMember]
        public Boolean UseATRLimit { get; set; }

        [DataMember]
        public Boolean UseDLimit { get; set; }

        internal override string Validate()
        {
            // Only a missing order makes this action invalid; the order's contents are not
            // checked.
            if (Order == null)
            {
                return "Order is not set";
            }

            return string.Empty;
        }

        /// <summary>
        /// The order is cloned rather than shared. CurrentOrderID is set to -1 instead of being
        /// copied, while the three flags carry over unchanged.
        /// </summary>
        public override TradingActionBase Clone()
        {
            if (Order == null)
            {
                return new OpenOrderAction();
            }

            return new OpenOrderAction
            {
                Order = Order.Clone(),
                CurrentOrderID = -1,
                UseATRstop = UseATRstop,
                UseATRLimit = UseATRLimit,
                UseDLimit = UseDLimit
            };
        }

        public override string ToString()
        {
            if (Order == null)
            {
                return "Order isn`t set";
            }

            var str = new StringBuilder();
            // A side other than Buy or Sell adds no word, so the text then starts with a space.
            switch (Order.Side)
            {
                case EOrderSide.Buy:
                    str.Append("BUY");
                    break;
                case EOrderSide.Sell:
                    str.Append("SELL");
                    break;
            }
            str.Append(" ");
            str.Append(Order.Size);
            str.Append(" lots of ");
            str.Append(Order.Symbol);

            // Market orders stop here with no rate, e.g. "SELL 1 lots of EURUSD". Other types add
            // the rate and a label, e.g. a Buy Limit of 2 lots at 1.1 gives "BUY 2 lots of EURUSD
            // @ 1.1; LIMIT".
            if (Order.Type == EOrderType.Market)
            {
                return str.ToString();
            }

            str.Append(" @ ");
            str.Append(Order.Rate);

            str.Append("; ");

            // Every type that is neither Market nor Limit is labelled STOP.
            str.Append(Order.Type == EOrderType.Limit ? "LIMIT" : "STOP");

            return str.ToString();
        }
    }

    public class Password2ButtonNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is null, not a string, empty or only whitespace all give "Set
            // Password". Anything else gives "Change Password".
            var name = value as string;

            if (string.IsNullOrWhiteSpace(name))
            {
                return "Set Password";
            }
            return "Change Password";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way binding only; any attempt to convert back throws.
            throw new NotSupportedException();
        }
    }
}
