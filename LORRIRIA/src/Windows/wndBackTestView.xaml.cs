/*
 * Code-behind for the back-test window. It takes its BackTestViewModel from the window's resources
 * and turns time-frame combo box choices into the view model's Interval and Periodicity.
 * Selections made by the constructor, by pressing Return in the box or through the custom
 * time-frame dialog all reach the view model through the SelectionChanged handler. The
 * _skipTimeFrameOnSelectionChanged flag silences that handler while selections are set from code.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

using LORRIRIA.Broker;
using LORRIRIA.BackTest;
using LORRIRIA.Chart;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;

namespace LORRIRIA.Windows
{
    public partial class wndBackTestView : Window
    {
        public BackTestViewModel ViewModel;
        private bool _skipTimeFrameOnSelectionChanged;

        public wndBackTestView(string system = null, Window ownerwhenDialog=null, ucChart chart = null)
        {
            // The handler is silenced while the XAML loads, because ViewModel is still null and
            // selection events raised by InitializeComponent would reach the handler.
            _skipTimeFrameOnSelectionChanged = true;
            InitializeComponent();

            ViewModel = this.FindResource("ViewModel") as BackTestViewModel;
            _skipTimeFrameOnSelectionChanged = false;
            // The flag is cleared before this line, so selecting the first entry runs the handler
            // and gives the view model an initial interval and periodicity.
            cbTimeFrame.SelectedIndex = 0;

            if (!String.IsNullOrEmpty(system))
            {
                ViewModel.SetATS(system);
            }
            
            if (chart != null)
            {
                TimeFrame TF = chart.SelectedTimeFrame;

                // Matches the chart's time frame to an entry by its text, ignoring case. When
                // nothing matches, the first entry stays selected.
                var ts = (this.FindResource("TimeFrames") as ITimeFrame[]).FirstOrDefault(frame => frame.ToString().Equals(TF.ToString(), StringComparison.InvariantCultureIgnoreCase));
                if (ts!=null)
                {
                    cbTimeFrame.Text = ts.ToString();
                    cbTimeFrame.SelectedItem = ts;
                }
                
                ViewModel.Symbol = chart.Symbol;
            }

            ViewModel.OwnerwhenDialog = ownerwhenDialog;
            ViewModel.View = this;
        }

        private void CbTimeFrame_OnKeyDown(object sender, KeyEventArgs e)
        {
            var timeframes = (this.FindResource("TimeFrames") as ITimeFrame[]);
            if (e.Key == Key.Return)
            {
                // Selects the entry whose text equals the typed text, ignoring case. Text that
                // matches no entry leaves the selection unchanged.
                var ts = timeframes.FirstOrDefault(frame => frame.ToString().Equals(cbTimeFrame.Text, StringComparison.InvariantCultureIgnoreCase));
                if (ts != null)
                {
                    cbTimeFrame.Text = ts.ToString();
                    cbTimeFrame.SelectedItem = ts;
                }
            }
        }

        private void CbTimeFrame_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_skipTimeFrameOnSelectionChanged) return;
            // Ignores events that clear the selection or that add more than one item.
            if (e.AddedItems.Count != 1) return;

            if (cbTimeFrame.SelectedItem is CustomTimeFrame)
            {
                TimeFrame tf = new TimeFrame();
                TimeFrame removedTf = null;

                // Seeds the dialog with the previously selected time frame, so it opens on that
                // setting.
                if (e.RemovedItems.Count == 1 && e.RemovedItems[0] is TimeFrame)
                {
                    removedTf = e.RemovedItems[0] as TimeFrame;
                    tf.Interval = removedTf.Interval;
                    tf.Periodicity = removedTf.Periodicity;
                }

                wndCustomTimeFrame wct = new wndCustomTimeFrame(tf);
                if (wct.ShowDialog() != true)
                {
                    // On cancel, restores the previous item (null when it was not a TimeFrame).
                    // The handler is silenced meanwhile so the dialog does not reopen.
                    _skipTimeFrameOnSelectionChanged = true;
                    cbTimeFrame.SelectedItem = removedTf;
                    _skipTimeFrameOnSelectionChanged = false;
                }
                else
                {
                    ViewModel.Interval = tf.Interval;
                    ViewModel.Periodicity = tf.Periodicity;
                }
                return;
            }

            if (!(cbTimeFrame.SelectedItem is TimeFrame)) return;

            TimeFrame timeFrame = cbTimeFrame.SelectedItem as TimeFrame;

            if (cbTimeFrame.SelectedItem == null) return;

            ViewModel.Interval = timeFrame.Interval;
            ViewModel.Periodicity = timeFrame.Periodicity;
        }
    }

    
}
