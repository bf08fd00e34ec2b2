/*
 * Holds a fixed set of numeric and text values, grouped under a nested ProfitabilityViewModel and
 * exposed as properties that tell listeners when a value actually changes. Each setter compares
 * the incoming value with its backing field and returns early if they match. Otherwise it stores
 * the value and then calls OnPropertyChanged with the property name as a string literal. The
 * constructor seeds the nested model and a "-" placeholder for several text fields before any
 * caller sets values. Nothing is calculated here; whatever fills the values sets the properties
 * one by one, and each real change raises exactly one PropertyChanged event.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace LORRIRIA.Classes.Backtest {
    /// <summary>
    /// Implementing INotifyPropertyChanged lets a data-bound view refresh each field on its own as
    /// the setters fire.
    /// </summary>
    public class TradesViewModel : INotifyPropertyChanged {
        private int _trades;
        /// <summary>
        /// Created in the constructor, so it is non-null unless a caller later assigns null through
        /// the setter.
        /// </summary>
        private ProfitabilityViewModel _profitability;
        private double _pips;
        private double _avarageWin;
        private double _avarageLoss;
        private double _avarageWinPips;
        private double _avarageLossPips;
        private double _lots;
        private double _commissions;
        private double _longsWonPercent;
        private double _shortsWonPercent;
        /// <summary>
        /// Text rather than numbers, and they start as "-" so a bound view shows a dash before real
        /// values arrive.
        /// </summary>
        private string _longsWon;
        private string _shortsWon;
        private double _bestTrade;
        private double _worstTrade;
        private double _bestTradePips;
        private double _worstTradePips;
        private string _bestTradeDate;
        private string _worstTradeDate;
        /// <summary>
        /// Unlike the other date strings, these two are not seeded in the constructor and stay null
        /// until set.
        /// </summary>
        private string _bestLotTradeDate;
        private string _worstLotTradeDate;
        private string _avgTradeLength;
        private double _profitFactor;
        private double _standardDeviation;
        private double _sharpeRatio;
        private double _ZScore;
        private double _ZScoreProbability;
        private double _expectancy;
        private double _expectancyPips;
        private double _AHPR;
        private double _GHPR;

        public string BestLotTradeDate {
            get { return _bestLotTradeDate; }
            set {
                // String == compares contents, so assigning equal text raises no event, and null
                // over null also returns early.
                if (value == _bestLotTradeDate) return;
                _bestLotTradeDate = value;
                // The literal must match the property name exactly; if the property is renamed and
                // the string is not, bindings to it stop updating.
                OnPropertyChanged("BestLotTradeDate");
            }
        }

        public string WorstLotTradeDate {
            get { return _worstLotTradeDate; }
            set {
                if (value == _worstLotTradeDate) return;
                _worstLotTradeDate = value;
                OnPropertyChanged("WorstLotTradeDate");
            }
        }

        /// <summary>
        /// The field starts at 0, so setting Trades to 0 on a new instance returns early and raises
        /// no event; the same holds for every double property set to 0.0.
        /// </summary>
        public int Trades {
            get { return _trades; }
            set {
                if (value == _trades) return;
                _trades = value;
                OnPropertyChanged("Trades");
            }
        }

        public ProfitabilityViewModel Profitability {
            get { return _profitability; }
            set {
                // The static object.Equals handles a null on either side and otherwise uses the
                // type's own Equals, which is reference equality when the class does not override
                // it. Only a replacement is announced; changes inside the nested model are not
                // passed on by this class.
                if (Equals(value, _profitability)) return;
                _profitability = value;
                OnPropertyChanged("Profitability");
            }
        }

        public double AvarageWin {
            get { return _avarageWin; }
            set {
                // double.Equals treats NaN as equal to NaN. For example, if a ratio comes out as
                // 0.0 / 0.0 = NaN and the same NaN is assigned again, the second assignment raises
                // no event.
                if (value.Equals(_avarageWin)) return;
                _avarageWin = value;
                OnPropertyChanged("AvarageWin");
            }
        }

        public double Pips {
            get { return _pips; }
            set {
                if (value.Equals(_pips)) return;
                _pips = value;
                OnPropertyChanged("Pips");
            }
        }

        public double AvarageLoss {
            get { return _avarageLoss; }
            set {
                if (value.Equals(_avarageLoss)) return;
                _avarageLoss = value;
                OnPropertyChanged("AvarageLoss");
            }
        }

        public double AvarageWinPips {
            get { return _avarageWinPips; }
            set {
                if (value.Equals(_avarageWinPips)) return;
                _avarageWinPips = value;
                OnPropertyChanged("AvarageWinPips");
            }
        }

        public double AvarageLossPips {
            get { return _avarageLossPips; }
            set {
                if (value.Equals(_avarageLossPips)) return;
                _avarageLossPips = value;
                OnPropertyChanged("AvarageLossPips");
            }
        }

        public double Lots {
            get { return _lots; }
            set {
                if (value.Equals(_lots)) return;
                _lots = value;
                OnPropertyChanged("Lots");
            }
        }

        public double Commissions {
            get { return _commissions; }
            set {
                if (value.Equals(_commissions)) return;
                _commissions = value;
                OnPropertyChanged("Commissions");
            }
        }

        public double LongsWonPercent {
            get { return _longsWonPercent; }
            set {
                // This setter uses == where most double setters use Equals. Because NaN == NaN is
                // false, assigning NaN raises PropertyChanged every time, even when the field
                // already holds NaN.
                if (value == _longsWonPercent) return;
                _longsWonPercent = value;
                OnPropertyChanged("LongsWonPercent");
            }
        }

        public double ShortsWonPercent {
            get { return _shortsWonPercent; }
            set {
                // Same == comparison as LongsWonPercent, so a repeated NaN is announced again on
                // each assignment.
                if (value == _shortsWonPercent) return;
                _shortsWonPercent = value;
                OnPropertyChanged("ShortsWonPercent");
            }
        }

        public string LongsWon {
            get { return _longsWon; }
            set {
                if (value == _longsWon) return;
                _longsWon = value;
                OnPropertyChanged("LongsWon");
            }
        }

        public string ShortsWon {
            get { return _shortsWon; }
            set {
                if (value == _shortsWon) return;
                _shortsWon = value;
                OnPropertyChanged("ShortsWon");
            }
        }

        public double BestTrade {
            get { return _bestTrade; }
            set {
                if (value.Equals(_bestTrade)) return;
                _bestTrade = value;
                OnPropertyChanged("BestTrade");
            }
        }

        public double WorstTrade {
            get { return _worstTrade; }
            set {
                if (value.Equals(_worstTrade)) return;
                _worstTrade = value;
                OnPropertyChanged("WorstTrade");
            }
        }

        public double BestTradePips {
            get { return _bestTradePips; }
            set {
                if (value.Equals(_bestTradePips)) return;
                _bestTradePips = value;
                OnPropertyChanged("BestTradePips");
            }
        }

        public string BestTradeDate {
            get { return _bestTradeDate; }
            set {
                if (value == _bestTradeDate) return;
                _bestTradeDate = value;
                OnPropertyChanged("BestTradeDate");
            }
        }

        public double WorstTradePips {
            get { return _worstTradePips; }
            set {
                if (value.Equals(_worstTradePips)) return;
                _worstTradePips = value;
                OnPropertyChanged("WorstTradePips");
            }
        }

        public string WorstTradeDate {
            get { return _worstTradeDate; }
            set {
                if (value == _worstTradeDate) return;
                _worstTradeDate = value;
                OnPropertyChanged("WorstTradeDate");
            }
        }

        public string AvgTradeLength {
            get { return _avgTradeLength; }
            set {
                if (value == _avgTradeLength) return;
                _avgTradeLength = value;
                OnPropertyChanged("AvgTradeLength");
            }
        }

        public double ProfitFactor {
            get { return _profitFactor; }
            set {
                if (value.Equals(_profitFactor)) return;
                _profitFactor = value;
                OnPropertyChanged("ProfitFactor");
            }
        }

        public double StandardDeviation {
            get { return _standardDeviation; }
            set {
                if (value.Equals(_standardDeviation)) return;
                _standardDeviation = value;
                OnPropertyChanged("StandardDeviation");
            }
        }

        public double SharpeRatio {
            get { return _sharpeRatio; }
            set {
                if (value.Equals(_sharpeRatio)) return;
                _sharpeRatio = value;
                OnPropertyChanged("SharpeRatio");
            }
        }

        public double ZScore {
            get { return _ZScore; }
            set {
                if (value.Equals(_ZScore)) return;
                _ZScore = value;
                OnPropertyChanged("ZScore");
            }
        }

        public double ZScoreProbability {
            get { return _ZScoreProbability; }
            set {
                if (value.Equals(_ZScoreProbability)) return;
                _ZScoreProbability = value;
                OnPropertyChanged("ZScoreProbability");
            }
        }

        public double Expectancy {
            get { return _expectancy; }
            set {
                if (value.Equals(_expectancy)) return;
                _expectancy = value;
                OnPropertyChanged("Expectancy");
            }
        }

        public double ExpectancyPips {
            get { return _expectancyPips; }
            set {
                if (value.Equals(_expectancyPips)) return;
                _expectancyPips = value;
                OnPropertyChanged("ExpectancyPips");
            }
        }

        public double AHPR {
            get { return _AHPR; }
            set {
                if (value.Equals(_AHPR)) return;
                _AHPR = value;
                OnPropertyChanged("AHPR");
            }
        }

        public double GHPR {
            get { return _GHPR; }
            set {
                if (value.Equals(_GHPR)) return;
                _GHPR = value;
                OnPropertyChanged("GHPR");
            }
        }

        public TradesViewModel() {
            // Fields are assigned directly rather than through the properties, so no
            // PropertyChanged events fire during construction; no handler could be attached yet
            // anyway.
            _profitability = new ProfitabilityViewModel();
            // These "-" defaults mean that setting one of these strings to "-" later is treated as
            // no change and raises no event.
            _longsWon = "-";
            _shortsWon = "-";
            _bestTradeDate = "-";
            _worstTradeDate = "-";
            _avgTradeLength = "-";
        }

        /// <summary>
        /// Raised once per actual change, with sender set to this instance and the property name in
        /// the event args.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute comes from JetBrains.Annotations and marks this as the notifying method,
        /// so that tooling can check the string argument against the class's property names.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            // Copying the delegate into a local before the null check means that a handler removed
            // between the check and the call cannot leave a null delegate to be invoked.
            var handler = PropertyChanged;
            // The backing field is already updated when this runs, so an exception thrown by a
            // handler leaves the new value stored and the setter's caller receives that exception.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
