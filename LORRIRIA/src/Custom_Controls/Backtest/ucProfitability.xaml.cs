/*
 * Shows how many of a set of trades were won as a bar whose width is proportional to the win
 * ratio, plus a tooltip giving the won and lost counts and percentages. Two value converters size
 * chart areas from bound data.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LORRIRIA.Custom_Controls.Backtest
{
    /// <summary>
    /// A control the represents the profitability of the trades such that it shows how many trades have won and how many trades have lost.
    /// </summary>
    public partial class ucProfitability
    {
        public static readonly DependencyProperty WonsProperty =
            DependencyProperty.Register("Wons", typeof(int), typeof(ucProfitability), 
                new PropertyMetadata(0));

        public static readonly DependencyProperty TradesProperty =
          DependencyProperty.Register("Trades", typeof(int), typeof(ucProfitability), 
              new PropertyMetadata(0));

        public ucProfitability()
        {
            InitializeComponent();

            // One handler serves both properties, so a change to either one recomputes the bar and
            // the tooltip. The handler does not run at construction, so the defaults of 0 leave no
            // tooltip until a value changes.
            DependencyPropertyDescriptor.FromProperty(WonsProperty, typeof(ucProfitability))
                .AddValueChanged(this, WonsChangedHandler);
            DependencyPropertyDescriptor.FromProperty(TradesProperty, typeof(ucProfitability))
                .AddValueChanged(this, WonsChangedHandler);
        }

        /// <summary>
        /// Removes the two value-changed subscriptions added in the constructor; until this runs
        /// they stay registered.
        /// </summary>
        public void CleanUp()
        {
            var g = DependencyPropertyDescriptor.FromProperty(WonsProperty, typeof(ucProfitability));
            var t = DependencyPropertyDescriptor.FromProperty(TradesProperty, typeof(ucProfitability));

            if (g != null) { g.RemoveValueChanged(this, WonsChangedHandler); }
            if (t != null) { t.RemoveValueChanged(this, WonsChangedHandler); }

        }

        private void WonsChangedHandler(object sender, EventArgs eventArgs)
        {
            // With no wins or no trades the bar is set to zero directly, so a Trades value of 0
            // does not reach the division below.
            if (Wons == 0 || Trades == 0)
            {
                WonProgress.Width = 0;
            }
            else
            {
                // For example, Wons 3 and Trades 12 with a progress width of 200 give a bar 50
                // wide.
                WonProgress.Width = Wons / (double)Trades * progress.Width;
            }

            // Percentages are rounded to two decimals; 3 of 12 gives 25% won and 75% lost.
            ToolTip = string.Format(@"Won {0} out of {1} trades, which represents {2}%{3}Lost {4} out of {1} trades, which represents {5}%", Wons, Trades, Math.Round(Wons / (double)Trades * 100, 2), Environment.NewLine,
                Trades - Wons, Math.Round((Trades - Wons) / (double)Trades * 100, 2));
        }

        public int Wons
        {
            get { return (int)GetValue(WonsProperty); }
            set { SetValue(WonsProperty, value); }
        }

        public int Trades
        {
            get { return (int)GetValue(TradesProperty); }
            set { SetValue(TradesProperty, value); }
        }
    }

    class ChartItemsCountToWidthConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var items = value as System.Collections.ObjectModel.ObservableCollection<LORRIRIA.Classes.Backtest.AmountPerDate>;
            if (items == null) { return 0; }
            // Width grows by 50 for each distinct date, so five items spread over three dates give
            // 150; any value that is not this collection type gives 0.
            return items.GroupBy(p => p.Date).Count()*50;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class ConteinerToChildWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                // The child is kept 30 units narrower than its container, and a non-double input
                // falls back to 1000.
                return (double)value - 30;
            }

            return 1000;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both converters are one-way; converting back throws.
            throw new NotSupportedException();
        }
    }
}
