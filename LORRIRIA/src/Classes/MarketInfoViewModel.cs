/*
 * Holds live quote and display state for one symbol and raises a property-change notification on
 * each change so bound views update. Most setters ignore a value equal to the current one, so
 * repeated quotes raise nothing; PipSize is the exception. Setting Bid or Ask also updates its
 * direction flag and recomputes Spread. Last updates IsLastIncreased, ChangePercent updates
 * IsChangeUp, and LotSize copies into MinLot. Setting Qty writes through to the shared
 * SymbolLotsQuantityKeeper, whose first use loads the saved quantities.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using LORRIRIA.MVVM;

namespace LORRIRIA.Classes
{
    [DebuggerDisplay("Symbol: {Symbol}")]
    public class MarketInfoViewModel : ViewModelBase
    {
        private bool _bidUp;
        private double _bid;
        private bool _askUp;
        private double _ask;
        /// <summary>
        /// Set only by the constructor; Qty uses it as the key in the shared quantity store.
        /// </summary>
        public string Symbol { get; private set; }
        private double _high;
        private double _low;
        private double _close;
        private double _short;
        private double _long;
        private double _change;
        private double _changePercent;
        private bool? _changeUp;
        private DateTime _date;
        private double _pipSize;
        private double _price;
        private double _leftWidth;
        private double _rightWidth;
        private double _controlMargin;
        private double _qty;
        private double _last;
        private double _open;
        private long _volume;
        private bool _isLastIncreased;
        private double _spread;
        private double _lotSize;
        private double _minLot;
        private double _maxLot;

        /// <summary>
        /// Derived from Bid and Ask in their setters but can also be set directly. Equals, unlike
        /// ==, counts NaN as equal to NaN, so a repeated NaN raises no notification.
        /// </summary>
        public double Spread
        {
            get { return _spread; }
            set
            {
                if (value.Equals(_spread))
                {
                    return;
                }
                _spread = value;
                OnPropertyChanged("Spread");
            }
        }

        public bool IsBidUp
        {
            get { return _bidUp; }
            set
            {
                if (_bidUp == value)
                {
                    return;
                }
                _bidUp = value;
                OnPropertyChanged("IsBidUp");
            }
        }

        /// <summary>
        /// Private setter: only the Last setter changes this flag.
        /// </summary>
        public bool IsLastIncreased
        {
            get { return _isLastIncreased; }
            private set
            {
                if (value.Equals(_isLastIncreased))
                {
                    return;
                }
                _isLastIncreased = value;
                OnPropertyChanged("IsLastIncreased");
            }
        }

        public double Last
        {
            get { return _last; }
            set
            {
                if (_last == value)
                {
                    return;
                }
                // An unchanged value has already returned, so one branch runs for any ordinary
                // number. NaN matches neither branch and leaves the flag as it was. The flag is
                // notified before Last itself, so its listeners still read the old Last.
                if (value > _last)
                {
                    IsLastIncreased = true;
                }
                else if (_last > value)
                {
                    IsLastIncreased = false;
                }

                _last = value;
                OnPropertyChanged("Last");
            }
        }

        public double Bid
        {
            get { return _bid; }
            set
            {
                if (_bid == value)
                {
                    return;
                }
                double old = _bid;
                _bid = value;
                OnPropertyChanged("Bid");

                // Compared against the value saved before the assignment, so a rise gives true and
                // a fall gives false; equal values never reach this line.
                IsBidUp = _bid > old;
                // Spread stays unchanged until both sides are positive, so a first quote on one
                // side alone, with the other still at its zero default, produces no spread.
                if (Ask > 0 && Bid > 0)
                {

                    // Absolute price gap in pips, divided by 10; a zero PipSize is replaced by 1
                    // to avoid division by zero. Example: Ask 1.1003, Bid 1.1001 and PipSize
                    // 0.0001 give 0.0002 / 0.0001 = 2, then 2 / 10 = 0.2.
                    Spread = Math.Abs(Ask - Bid) / (PipSize != 0 ? PipSize:1) / 10;
                }
            }
        }

        public bool IsAskUp
        {
            get { return _askUp; }
            set
            {
                if (_askUp == value)
                {
                    return;
                }
                _askUp = value;
                OnPropertyChanged("IsAskUp");
            }
        }

        public double Ask
        {
            get { return _ask; }
            set
            {
                if (_ask == value)
                {
                    return;
                }
                double old = _ask;
                _ask = value;
                OnPropertyChanged("Ask");

                IsAskUp = _ask > old;

                if (Ask > 0 && Bid > 0)
                {
                    // Same formula as in Bid, so Spread always reflects whichever side changed
                    // last.
                    Spread = Math.Abs(Ask - Bid)/(PipSize != 0 ? PipSize : 1) / 10;
                }
            }
        }

        public double Open
        {
            get { return _open; }
            set
            {
                if (_open == value)
                {
                    return;
                }
                _open = value;
                OnPropertyChanged("Open");
            }
        }
        public double High
        {
            get { return _high; }
            set
            {
                if (_high == value)
                {
                    return;
                }
                _high = value;
                OnPropertyChanged("High");
            }
        }
        public double Low
        {
            get { return _low; }
            set
            {
                if (_low == value)
                {
                    return;
                }
                _low = value;
                OnPropertyChanged("Low");
            }
        }
        public double Close
        {
            get { return _close; }
            set
            {
                if (_close == value)
                {
                    return;
                }
                _close = value;
                OnPropertyChanged("Close");
            }
        }
        public double ShortRoll
        {
            get { return _short; }
            set
            {
                if (_short == value)
                {
                    return;
                }
                _short = value;
                OnPropertyChanged("ShortRoll");
            }
        }
        public double LongRoll
        {
            get { return _long; }
            set
            {
                if (_long == value)
                {
                    return;
                }
                _long = value;
                OnPropertyChanged("LongRoll");
            }
        }
        public double Change
        {
            get { return _change; }
            set
            {
                if (_change == value)
                {
                    return;
                }
                _change = value;
                OnPropertyChanged("Change");
            }
        }

        public double ChangePercent
        {
            get { return _changePercent; }
            set
            {
                if (_changePercent == value)
                {
                    return;
                }
                double old = _changePercent;
                _changePercent = value;
                OnPropertyChanged("ChangePercent");

                // IsChangeUp starts as null, and this line sets it to true or false on the first
                // change; nothing here sets it back to null.
                IsChangeUp = _changePercent > old;
            }
        }
        public bool? IsChangeUp
        {
            get { return _changeUp; }
            set
            {
                if (_changeUp == value)
                {
                    return;
                }
                _changeUp = value;
                OnPropertyChanged("IsChangeUp");
            }
        }
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (_date == value)
                {
                    return;
                }
                _date = value;
                OnPropertyChanged("Date");
            }
        }
        public long Volume
        {
            get { return _volume; }
            set
            {
                if (_volume == value)
                {
                    return;
                }
                _volume = value;
                OnPropertyChanged("Volume");
            }
        }
        /// <summary>
        /// Raises a notification even when the value is unchanged. A new PipSize does not recompute
        /// Spread until the next Bid or Ask change.
        /// </summary>
        public double PipSize
        {
            get { return _pipSize; }
            set
            {
                _pipSize = value;
                OnPropertyChanged("PipSize");
            }
        }

        public double MinLot
        {
            get { return _minLot; }
            set
            {
                if (value.Equals(_minLot))
                {
                    return;
                }
                _minLot = value;
                OnPropertyChanged("MinLot");
            }
        }

        public double MaxLot
        {
            get { return _maxLot; }
            set
            {
                if (value.Equals(_maxLot))
                {
                    return;
                }
                _maxLot = value;
                OnPropertyChanged("MaxLot");
            }
        }
        public double LotSize
        {
            get { return _lotSize; }
            set
            {
                if (value.Equals(_lotSize))
                {
                    return;
                }
                _lotSize = value;
                // MinLot follows every new LotSize, and its notification fires before LotSize's
                // own. MinLot can still be set on its own afterwards.
                MinLot = _lotSize;
                OnPropertyChanged("LotSize");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so bindings are not told when it
        /// changes.
        /// </summary>
        public double Multiplyer { get; set; }

        public double Price
        {
            get { return _price; }
            set
            {
                if (_price == value)
                {
                    return;
                }
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        public double LeftWidth
        {
            get { return _leftWidth; }
            set
            {
                if (_leftWidth == value)
                {
                    return;
                }
                _leftWidth = value;
                OnPropertyChanged("LeftWidth");
            }
        }

        public double RightWidth
        {
            get { return _rightWidth; }
            set
            {
                if (_rightWidth == value)
                {
                    return;
                }
                _rightWidth = value;
                OnPropertyChanged("RightWidth");
            }
        }

        public double ControlMargin
        {
            get { return _controlMargin; }
            set
            {
                if (_controlMargin == value)
                {
                    return;
                }
                _controlMargin = value;
                OnPropertyChanged("ControlMargin");
            }
        }

        /// <summary>
        /// Also a plain auto-property that raises no notification.
        /// </summary>
        public int DayOfYear { get; set; }

        public double Qty
        {
            get { return _qty; }
            set
            {
                if (_qty == value)
                {
                    return;
                }
                // The keeper's entry is updated before the field. If this is the first use of
                // GInstance, the saved list is loaded here. The keeper changes only in memory, so
                // Save must be called for the quantity to reach disk.
                SymbolLotsQuantityKeeper.GInstance.UpdateItem(value, Symbol);

                _qty = value;
                OnPropertyChanged("Qty");
            }
        }

        /// <summary>
        /// A default DateTime already equals new DateTime(0), so the Date line changes nothing and
        /// raises no notification. PipSize always notifies. MaxLot starts at 10, while MinLot stays
        /// 0 until LotSize is set.
        /// </summary>
        public MarketInfoViewModel(string symbol, double pip)
        {
            Symbol = symbol;
            Date = new DateTime(0);

            PipSize = pip;
            MaxLot = 10;
        }

    }
}
