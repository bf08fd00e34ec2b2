using System;
using System.ComponentModel;
using JetBrains.Annotations;
using System.Runtime.Serialization;

namespace LORRIRIA.Interfaces
{
    /// <summary>
    /// Serialization runs through the DataMember properties. DataContractSerializer skips the
    /// constructor, so the defaults below are not applied on deserialization.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Order : INotifyPropertyChanged, IDeepClone<Order>
    {
        #region Fields

        DateTime _closeDate;
        DateTime _openDate;
        double _closePrice;
        double _rate;
        double _openPrice;
        double _profit;
        int _proximity;
        double _sl;
        double _tp;
        double _currentPrice;
        double _size;
        string _namePlacedBy;
        string _nameClosedBy;
        double _pipProfit;

        #endregion

        #region Constructors

        public Order()
        {
            BrokerID = "-1";

            Ticket = -1;

            Size = 0.1;

            Side = EOrderSide.Buy;

            Type = EOrderType.None;

            OpenTime = DateTime.MinValue;

            CloseTime = DateTime.MinValue;

            Symbol = string.Empty;

            Comment = string.Empty;

            Magic = -1;

            Expiration = DateTime.MinValue;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Plain auto-properties such as this one raise no PropertyChanged, so bound views do not
        /// refresh when they change.
        /// </summary>
        [DataMember]
        public int Ticket { get; set; }

        [DataMember]
        public string BrokerID { get; set; }

        [DataMember]
        public EOrderSide Side { get; set; }
        [DataMember]
        public EOrderType Type { get; set; }
        [DataMember]
        public double OpenPrice
        {
            get { return _openPrice; }
            set
            {
                if (value != _openPrice)
                {
                    _openPrice = value;
                    OnPropertyChanged("OpenPrice");
                }
            }
        }
        [DataMember]
        public DateTime CloseTime
        {
            get { return _closeDate; }
            set
            {
                if (value != _closeDate)
                {
                    _closeDate = value;
                    OnPropertyChanged("CloseTime");
                }
            }
        }
        [DataMember]
        public DateTime OpenTime
        {
            get { return _openDate; }
            set
            {
                if (value != _openDate)
                {
                    _openDate = value;
                    OnPropertyChanged("OpenTime");
                }
            }
        }
        [DataMember]
        public double ClosePrice
        {
            get { return _closePrice; }
            set
            {
                if (value != _closePrice)
                {
                    _closePrice = value;
                    OnPropertyChanged("ClosePrice");
                }
            }
        }
        [DataMember]
        public double Size
        {
            get { return _size; }
            set
            {
                // Equals treats NaN as equal to NaN, so repeating NaN raises no event. The !=
                // checks elsewhere raise on every NaN assignment.
                if (value.Equals(_size)) return;
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        [DataMember]
        public string Symbol { get; set; }
        [DataMember]
        public double SL
        {
            get { return _sl; }
            set
            {
                if (value != _sl)
                {
                    _sl = value;
                    OnPropertyChanged("SL");
                }
            }
        }
        [DataMember]
        public double TP
        {
            get { return _tp; }
            set
            {
                if (value != _tp)
                {
                    _tp = value;
                    OnPropertyChanged("TP");
                }
            }
        }
        [DataMember]
        public double Rate
        {
            get { return _rate; }
            set
            {
                // Differences no larger than double.Epsilon count as no change. A NaN value is
                // never stored, because any comparison with NaN is false.
                if (Math.Abs(value - _rate) > double.Epsilon)
                {
                    _rate = value;
                    OnPropertyChanged("Rate");
                }
            }
        }

        [DataMember]
        public double CurrentPrice
        {
            get { return _currentPrice; }
            set
            {
                if (value.Equals(_currentPrice)) return;
                _currentPrice = value;
                OnPropertyChanged("CurrentPrice");
            }
        }
        [DataMember]
        public double Commission { get; set; }
        [DataMember]
        public double Swap { get; set; }
        [DataMember]
        public double Profit
        {
            get { return _profit; }
            set
            {
                if (value != _profit)
                {
                    _profit = value;
                    OnPropertyChanged("Profit");
                }
            }
        }

        [DataMember]
        public double PipProfit
        {
            get { return _pipProfit; }
            set
            {
                if (value.Equals(_pipProfit)) return;
                _pipProfit = value;
                OnPropertyChanged("PipProfit");
            }
        }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public int Slippage { get; set; }
        [DataMember]
        public int Magic { get; set; }
        [DataMember]
        public DateTime Expiration { get; set; }
        [DataMember]
        public int Proximity
        {
            get { return _proximity; }
            set
            {
                if (value != _proximity)
                {
                    _proximity = value;
                    OnPropertyChanged("Proximity");
                }
            }
        }
        [DataMember]
        public double PipSize { get; set; }

        [DataMember]
        public EPlaceBy PlacedBy { get; set; }
        [DataMember]
        public string NamePlacedBy
        {
            get { return PlacedBy == EPlaceBy.Tester && !string.IsNullOrEmpty(_namePlacedBy) ? _namePlacedBy : PlacedBy.ToString(); }
            set
            {
                // The name is always stored but read only while PlacedBy is Tester. For any other
                // value the getter returns PlacedBy's name, so the assignment order does not
                // matter.
                _namePlacedBy = value;
            }
        }
        [DataMember]
        public string NameClosedBy
        {
            // An empty name reads as "SRV".
            get { return string.IsNullOrEmpty(_nameClosedBy) ? "SRV" : _nameClosedBy; }
            // Write-once: after a non-empty name is stored, later sets are ignored, including
            // those from CopyValuesFrom.
            set { if (string.IsNullOrEmpty(_nameClosedBy)) _nameClosedBy = value; }
        }

        /// <summary>
        /// The ticket as text, the order's id in the brokers' lookups.
        /// </summary>
        public string OrderID
        {
            get { return Ticket.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Closed once the order has a close time or is flagged closed or cancelled; else a market
        /// order is an open position and any other order is placed.
        /// </summary>
        public EOrderState State
        {
            get
            {
                if (CloseTime != DateTime.MinValue || IsClosed || IsCanceled)
                    return EOrderState.Closed;
                return Type == EOrderType.Market ? EOrderState.Opened : EOrderState.Placed;
            }
        }

        /// <summary>
        /// True when the stop loss is set and the current price has reached it: at or below it for
        /// a buy, at or above it for a sell.
        /// </summary>
        public bool SLTriggered
        {
            get
            {
                if (SL == 0 || CurrentPrice == 0)
                    return false;
                return Side == EOrderSide.Buy ? CurrentPrice <= SL : CurrentPrice >= SL;
            }
        }

        /// <summary>
        /// The last update a broker reported for this order; OrderUpdateEventArgs records it.
        /// </summary>
        [DataMember]
        public EUpdateAction LastUpdate { get; set; }

        /// <summary>
        /// A pending (limit or stop) order waiting at the broker: not filled (a filled order
        /// becomes a market order), not deleted, and not refused.
        /// </summary>
        public bool IsPlaced
        {
            get { return IsPending && !IsCanceled && !IsRejected; }
        }

        /// <summary>
        /// A pending order that the broker deleted, cancelled or expired before it filled: the
        /// broker reported it deleted, or it has a close time.
        /// </summary>
        public bool IsCanceled
        {
            get { return IsPending && (LastUpdate == EUpdateAction.Deleted || CloseTime != DateTime.MinValue); }
        }

        /// <summary>
        /// A market position that the broker reported closed, or that has a close time.
        /// </summary>
        public bool IsClosed
        {
            get { return Type == EOrderType.Market && (LastUpdate == EUpdateAction.Closed || CloseTime != DateTime.MinValue); }
        }

        /// <summary>
        /// Set when the broker refused to place the order (see ActionResult).
        /// </summary>
        [DataMember]
        public bool IsRejected { get; set; }

        private bool IsPending
        {
            get { return Type == EOrderType.Limit || Type == EOrderType.Stop; }
        }

        #endregion
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected internal void OnPropertyChanged(string propertyName)
        {
            // The local copy means a handler removed on another thread between the check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods

        public virtual Order Clone()
        {
            // Shallow copy. The PropertyChanged delegate is copied too, so handlers subscribed to
            // the original also receive the clone's change events.
            return MemberwiseClone() as Order;
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", Ticket, Symbol);
        }

        /// <summary>
        /// Throws NullReferenceException on null. CurrentPrice and PipProfit are not copied.
        /// Assignments go through the setters, so each changed notifying property raises its own
        /// event.
        /// </summary>
        public virtual void CopyValuesFrom(Order order)
        {
            Ticket = order.Ticket;
            BrokerID = order.BrokerID;
            Side = order.Side;
            Type = order.Type;
            OpenTime = order.OpenTime;
            OpenPrice = order.OpenPrice;
            CloseTime = order.CloseTime;
            ClosePrice = order.ClosePrice;
            Size = order.Size;
            Symbol = order.Symbol;
            SL = order.SL;
            TP = order.TP;
            Rate = order.Rate;
            Commission = order.Commission;
            Swap = order.Swap;
            Profit = order.Profit;
            Comment = order.Comment;
            Slippage = order.Slippage;
            Magic = order.Magic;
            Expiration = order.Expiration;
            Proximity = order.Proximity;
            PipSize = order.PipSize;
            PlacedBy = order.PlacedBy;
            // The source's getter value is copied, so a fallback such as the
            // enum text is what gets offered.
            NamePlacedBy = order.NamePlacedBy;
            NameClosedBy = order._nameClosedBy;
        }

        #endregion
    }

}
