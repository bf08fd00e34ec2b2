/*
 * Dialog for choosing between two fixed data-feed options, each wrapped in a DFItem around a newly
 * constructed feed. The window is its own DataContext, so the XAML binds straight to Feeds and
 * SelectedFeed. The constructor preselects the option whose feed type matches the feed passed in.
 * The OK and Cancel handlers end the modal dialog with a true or false result.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.ActTrader;
using LORRIRIA.DataFeed;
using LORRIRIA.Interfaces;
using static LORRIRIA.Core;

namespace LORRIRIA.DFSwitcher
{
    /// <summary>
    /// Interaction logic for wndSwitchFeed.xaml
    /// </summary>
    public partial class wndSwitchFeed : INotifyPropertyChanged
    {
        #region Constructors

        public wndSwitchFeed(IDataFeed selectedDF)
        {
            InitializeComponent();

            DataContext = this;

            var dataFeedItem1 = new DFItem
            {
                Description = "Primary",
                DFeed = new ActTraderDataFeed(GlobalCore.UseNewForexEndPoints),
            };

            var dataFeedItem2 = new DFItem
            {
                Description = "Secondary",
                DFeed = new DataFeed.DataFeed(GlobalCore.Connector.UserName, "2.1.3.1"),
            };

            Feeds = new ObservableCollection<DFItem>();
            Feeds.Add(dataFeedItem1);
            Feeds.Add(dataFeedItem2);

            RaisePropertyChanged("Feeds");

            // The match is by runtime type, not by instance, so the selection is the new wrapper
            // rather than selectedDF itself. A feed of any other type, or null, leaves
            // SelectedFeed null.
            if (selectedDF is ActTraderDataFeed)
                SelectedFeed = dataFeedItem1;else
            if (selectedDF is DataFeed.DataFeed)
                SelectedFeed = dataFeedItem2;
        }

        #endregion

        #region Fields

        private DFItem _selectedFeed;
        private ObservableCollection<DFItem> _feeds;

        #endregion

        #region INotifyPropertyChanged Realization

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties
        
        public DFItem SelectedFeed
        {
            get
            {
                return _selectedFeed;
            }
            set
            {
                // Assigns when nothing is selected yet or when the new value differs under
                // DFItem.Equals, which compares descriptions only. Choosing another item whose
                // description differs only in letter case is ignored and raises nothing.
                if ((_selectedFeed == null) || 
                    !((_selectedFeed != null) && _selectedFeed.Equals(value)))
                {
                    _selectedFeed = value;
                    RaisePropertyChanged("SelectedFeed");
                }
            }
        }


        public ObservableCollection<DFItem> Feeds
        {
            get
            {
                return _feeds;
            }
            set
            {
                if (_feeds != value)
                {
                    _feeds = value;
                    RaisePropertyChanged("Feeds");
                }
            }
        }


        #endregion

        #region Methods

        #region RaisePropertyChanged

        protected virtual void RaisePropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
                handler(this,
                        new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #endregion

        #region Event Handlers

        private void btnOK_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value.
            DialogResult = true;
        }

        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
