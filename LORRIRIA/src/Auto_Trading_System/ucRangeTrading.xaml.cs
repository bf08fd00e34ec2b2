/*
 * Lets the user keep up to four time, four day and four price ranges in three bindable collection
 * properties, and shows them merged into one flat list grouped by kind. Adding asks for a kind in
 * a modal dialog, then creates the matching range and appends it. Removing takes a list row and
 * deletes its range from the collection that holds that kind. After either change, and whenever a
 * collection property is replaced, UpdateTradingRangeCollection rebuilds the merged list from
 * scratch. Both commands are disabled while IsLocked is true, and both do nothing while Is24H is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Data;
using LORRIRIA.Interfaces;
using System.ComponentModel;
using LORRIRIA.MVVM;
using static LORRIRIA.Core;
using System.Windows.Markup;

namespace LORRIRIA.Auto_Trading_System
{
    public partial class ucRangeTrading : UserControl
    {
        public DelegateCommand AddTimeRangeCommand { get; set; }
        public DelegateCommand RemoveTimeRangeCommand { get; set; }

        /// <summary>
        /// Flat list of RangeItem wrappers that UpdateTradingRangeCollection rebuilds;
        /// CollectionView is a grouped and sorted view over it.
        /// </summary>
        public ObservableCollection<RangeItem> TradingFrequencyCollectionSource { get; set; } 
        public ListCollectionView CollectionView { get; set; }
 
        public static readonly DependencyProperty IsLockedProperty = DependencyProperty.Register("IsLocked", typeof(bool), typeof(ucRangeTrading));
        public static readonly DependencyProperty Is24HProperty = DependencyProperty.Register("Is24H", typeof(bool), typeof(ucRangeTrading));
        /// <summary>
        /// The callback runs only when a collection property gets a new collection object, not when
        /// items are added or removed, so AddTimeRange and RemoveTimeRange also rebuild the list
        /// themselves.
        /// </summary>
        public static readonly DependencyProperty TimeFrequencyProperty = DependencyProperty.Register("TimeFrequency", typeof(ObservableCollection<ActivityRange>), typeof(ucRangeTrading), new FrameworkPropertyMetadata(TradingActionPropertyChanged));
        public static readonly DependencyProperty DaysFrequencyProperty = DependencyProperty.Register("DaysFrequency", typeof(ObservableCollection<DaysRange>), typeof(ucRangeTrading), new FrameworkPropertyMetadata(TradingActionPropertyChanged));
        public static readonly DependencyProperty PriceFrequencyProperty = DependencyProperty.Register("PriceFrequency", typeof(ObservableCollection<PriceRange>), typeof(ucRangeTrading), new FrameworkPropertyMetadata(TradingActionPropertyChanged));

        public bool IsLocked
        {
            get { return (bool)GetValue(IsLockedProperty); }
            set { SetValue(IsLockedProperty, value); }
        }

        public bool Is24H
        {
            get { return (bool)GetValue(Is24HProperty); }
            set { SetValue(Is24HProperty, value); }
        }

        public ObservableCollection<ActivityRange> TimeFrequency
        {
            get { return (ObservableCollection<ActivityRange>)GetValue(TimeFrequencyProperty); }
            set { SetValue(TimeFrequencyProperty, value); }
        }

        public ObservableCollection<DaysRange> DaysFrequency
        {
            get { return (ObservableCollection<DaysRange>)GetValue(DaysFrequencyProperty); }
            set { SetValue(DaysFrequencyProperty, value); }
        }

        public ObservableCollection<PriceRange> PriceFrequency
        {
            get { return (ObservableCollection<PriceRange>)GetValue(PriceFrequencyProperty); }
            set { SetValue(PriceFrequencyProperty, value); }
        }

        /// <summary>
        /// Shared callback for the three collection properties. It rebuilds the merged list
        /// whenever one of them is replaced, including when it is set to null, which drops that
        /// kind from the list.
        /// </summary>
        private static void TradingActionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ucRangeTrading;
            if (control != null)
                control.UpdateTradingRangeCollection();
        }

        public ucRangeTrading()
        {
            TradingFrequencyCollectionSource = new ObservableCollection<RangeItem>();
            CollectionView = new ListCollectionView(TradingFrequencyCollectionSource);
            // Grouping and sorting both use Description, so the groups appear alphabetically as
            // "Day Ranges", "Price Ranges", then "Time Ranges", whatever order the ranges were
            // added in.
            CollectionView.GroupDescriptions.Add(new PropertyGroupDescription("Description"));
            CollectionView.SortDescriptions.Add(new SortDescription("Description", ListSortDirection.Ascending));

            // Created before InitializeComponent so they already exist when the XAML loads.
            // AddTimeRange ignores the command parameter; RemoveTimeRange takes it as the row to
            // delete.
            AddTimeRangeCommand = new DelegateCommand(o => AddTimeRange(), o => !IsLocked);
            RemoveTimeRangeCommand = new DelegateCommand(RemoveTimeRange, o => !IsLocked);

            InitializeComponent();
        }

        private void AddTimeRange()
        {
            // The command only checks IsLocked, so in 24-hour mode it can still run and this
            // return is what blocks adding.
            if (Is24H)
                return;

            // Owned by the main window so it stays above it; a cancelled or closed dialog yields
            // false or null and nothing is added.
            var selectRange = new wndSelectRangeType();
            selectRange.Owner = GlobalCore.MainWindow;
            var result = selectRange.ShowDialog();
            if (!result.HasValue || !result.Value)
                return;

            RangeType rangeType = selectRange.RangeType;

            switch (rangeType)
            {
                case RangeType.Time:
                    // Assigning a new collection fires the property callback, which rebuilds the
                    // list once before the new range is added.
                    if (TimeFrequency == null)
                        TimeFrequency =  new ObservableCollection<ActivityRange>();

                    // Count >= 4 caps each kind at four: with four ranges present, a fifth is
                    // refused with a message and nothing changes.
                    if (TimeFrequency.Count >= 4)
                    {
                        MessageBox.Show(GlobalCore.MainWindow, "You can`t add more than Time 4 intervals", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    ActivityRange range = new ActivityRange();
                    
                    // If reading the global time zone id throws, the exception is swallowed and
                    // the range keeps the time zone it was created with.
                    try
                    {
                        range.TimeZone = GlobalCore.TimeZone.Id;
                    }
                    catch
                    {
                    }

                    TimeFrequency.Add(range);
                    break;
                case RangeType.Day:
                    if (DaysFrequency == null)
                        DaysFrequency = new ObservableCollection<DaysRange>();

                    if (DaysFrequency.Count >= 4)
                    {
                        MessageBox.Show(GlobalCore.MainWindow, "You can`t add more than Days 4 intervals", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    var daysRange = new DaysRange();
                    DaysFrequency.Add(daysRange);
                    break;
                case RangeType.Price:
                    if (PriceFrequency == null)
                        PriceFrequency = new AsyncObservableCollection<PriceRange>();

                    if (PriceFrequency.Count >= 4)
                    {
                        MessageBox.Show(GlobalCore.MainWindow, "You can`t add more than Price 4 intervals", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    var priceRange = new PriceRange();
                    PriceFrequency.Add(priceRange);                    
                    break;
            }

            // Needed because adding to an existing collection does not fire the property callback.
            // Only the three completed cases reach this line; the dialog and limit paths return
            // early.
            UpdateTradingRangeCollection();
        }

        /// <summary>
        /// Expects the list row's RangeItem as the parameter; any other value, including null, is
        /// ignored. The wrapped range is matched by runtime type and removed from that kind's
        /// collection if the collection exists.
        /// </summary>
        private void RemoveTimeRange(object o)
        {
            if (Is24H)
                return;

            var rangeItem = o as RangeItem;
            if (rangeItem != null)
            {
                if (rangeItem.Range is ActivityRange)
                {
                    var range = rangeItem.Range as ActivityRange;
                    if (TimeFrequency != null)
                        TimeFrequency.Remove(range);
                }

                if (rangeItem.Range is DaysRange)
                {
                    var range = rangeItem.Range as DaysRange;
                    if (DaysFrequency != null)
                        DaysFrequency.Remove(range);
                }

                if (rangeItem.Range is PriceRange)
                {
                    var range = rangeItem.Range as PriceRange;
                    if (PriceFrequency != null)
                        PriceFrequency.Remove(range);
                }

                // Runs even when no collection held the range, so after a remove the list always
                // mirrors the three collections.
                UpdateTradingRangeCollection();
            }
        }

        /// <summary>
        /// Discards all wrappers and creates new ones for every range, in time, day, then price
        /// order, each tagged with its kind as Description and Title. A null collection adds
        /// nothing, so with all three null the list is empty.
        /// </summary>
        internal void UpdateTradingRangeCollection()
        {
            TradingFrequencyCollectionSource.Clear();
         
            if (TimeFrequency != null)
            {
                foreach (var timeRange in TimeFrequency)
                {
                    TradingFrequencyCollectionSource.Add(new RangeItem
                    {
                        Range = timeRange,                       
                        Description = "Time Ranges",
                        Title = "Time Ranges"
                    });
                }
            }

            if(DaysFrequency != null)
            {
                foreach (var daysRange in DaysFrequency)
                {
                    TradingFrequencyCollectionSource.Add(new RangeItem
                    {
                        Range = daysRange,                        
                        Description = "Day Ranges",
                        Title = "Day Ranges"
                    });
                }
            }

            if(PriceFrequency != null)
            {
                foreach(var priceRange in PriceFrequency)
                {
                    TradingFrequencyCollectionSource.Add(new RangeItem
                    {
                        Range = priceRange,                        
                        Description = "Price Ranges",
                        Title = "Price Ranges"
                    });
                }
            }
        }

        /// <summary>
        /// Shows an info box over the main window from any thread. Off the UI thread it re-invokes
        /// itself synchronously on the dispatcher, where CheckAccess then succeeds.
        /// </summary>
        private void ShowMsq(string msg)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => ShowMsq(msg)));
                return;
            }
            MessageBox.Show(GlobalCore.MainWindow, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
    }
}
