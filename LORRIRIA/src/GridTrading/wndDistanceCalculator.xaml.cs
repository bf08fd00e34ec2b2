/*
 * Dialog that turns a price range and a level count into a distance in pips. The broker's order
 * parameters for the symbol set the display format and the point size, from which the pip size is
 * derived. Editing RangeMax, RangeMin or SelectedLevel recomputes Distance. The window is its own
 * DataContext, so the XAML binds to these properties directly. OK closes the dialog with a true
 * result so the caller can read Distance.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using static LORRIRIA.Core;

namespace LORRIRIA.GridTrading
{
    /// <summary>
    /// Interaction logic for wndDistanceCalculator.xaml
    /// </summary>
    public partial class wndDistanceCalculator : Window, INotifyPropertyChanged
    {
        #region Fields

        private String _brokerSymbol = String.Empty;
        private string _decimalsFormat;
        private double _point;

        private decimal _rangeMax;
        private decimal _rangeMin;
        private int _selectedLevel;

        private ObservableCollection<int> _levels;
        private decimal _distance;

        /// <summary>
        /// Pip size in price units; replaced by ten points once the order parameters are read.
        /// </summary>
        private double _pipSize = 0.0001;
        
        #endregion

        #region Constructors

        public wndDistanceCalculator(String symbol, int level)
        {
            InitializeComponent();

            this.DataContext = this;

            Levels = new ObservableCollection<int>();
            // The increment step does the work: ++i runs before each Add, so the list gets 1
            // through 10.
            for (int i = 0; i < 10; Levels.Add(++i)) ;

            // Runs Recalculate while both ranges are still zero, so Distance stays 0 until a range
            // is entered.
            SelectedLevel = level;

            _brokerSymbol = GlobalCore.SymbolToBrokerFormat(symbol);

            GetOrderParams();
        }

        private void GetOrderParams()
        {
            var orderParams = GlobalCore.Broker.CurrentBroker.GetOrderParams(_brokerSymbol);
            // Without parameters for the symbol, five decimals and a point of 0.00001 are assumed.
            if (orderParams != null)
            {
                DecimalsFormat = "N" + orderParams.Digits;
                Point = orderParams.Point;
            }
            else
            {
                DecimalsFormat = "N5";
                Point = 0.00001;
            }
            
            // A pip is taken as ten points: a point of 0.00001 gives 0.0001, and a point of 0.001
            // gives 0.01.
            _pipSize = (Point * 10);
        }

        #endregion

        #region Properties

        #region INotifyPropertyChanged Realization
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region DecimalsFormat

        public string DecimalsFormat
        {
            get
            {
                return _decimalsFormat;
            }
            set
            {
                if (_decimalsFormat != value)
                {
                    _decimalsFormat = value;
                    OnPropertyChanged("DecimalsFormat");
                }
            }
        }
        #endregion

        #region Point

        public double Point
        {
            get
            {
                return _point;
            }
            set
            {
                if (_point != value)
                {
                    _point = value;
                    OnPropertyChanged("Point");
                }
            }
        }
        #endregion

        #region RangeMax

        public decimal RangeMax
        {
            get
            {
                return _rangeMax;
            }
            set
            {
                if (_rangeMax != value)
                {
                    _rangeMax = value;
                    // Recalculated before RangeMax's own notification, so the Distance change is
                    // raised first.
                    Recalculate();

                    OnPropertyChanged("RangeMax");
                }
            }
        }
        #endregion

        #region RangeMin

        public decimal RangeMin
        {
            get
            {
                return _rangeMin;
            }
            set
            {
                if (_rangeMin != value)
                {
                    _rangeMin = value;
                    Recalculate();

                    OnPropertyChanged("RangeMin");
                }
            }
        }
        #endregion

        #region SelectedLevel

        public int SelectedLevel
        {
            get
            {
                return _selectedLevel;
            }
            set
            {
                if (_selectedLevel != value)
                {
                    _selectedLevel = value;
                    Recalculate();

                    OnPropertyChanged("SelectedLevel");
                }
            }
        }
        #endregion

        #region Levels

        public ObservableCollection<int> Levels
        {
            get
            {
                return _levels;
            }
            set
            {
                if (_levels != value)
                {
                    _levels = value;

                    OnPropertyChanged("Levels");
                }
            }
        }
        #endregion

        #region Distance

        public decimal Distance
        {
            get
            {
                return _distance;
            }
            set
            {
                if (_distance != value)
                {
                    _distance = value;

                    OnPropertyChanged("Distance");
                }
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Recalculate

        private void Recalculate()
        {
            // Range in pips, times 1.5, divided by the level count. Example: RangeMax 1.2100,
            // RangeMin 1.2000, pip 0.0001 and level 3 give 0.0100 / 0.0001 = 100, then 100 * 3 / 2
            // = 150, then 150 / 3 = 50.
            var newDistance = ((RangeMax - RangeMin) / (decimal) _pipSize) * 3 / 2 / SelectedLevel;

            // A negative result, when RangeMin exceeds RangeMax, leaves the previous Distance in
            // place; any other result is rounded to one decimal.
            if (newDistance >= 0)
                Distance = Math.Round(newDistance, 1);
        }
        #endregion

        #region OnPropertyChanged

        protected virtual void OnPropertyChanged(String propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        } 
        #endregion

        #endregion

        #region Event Handlers

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal dialog with a true result; wndGridTrading reads Distance only in
            // that case.
            DialogResult = true;
        }

        #endregion
    }
}
