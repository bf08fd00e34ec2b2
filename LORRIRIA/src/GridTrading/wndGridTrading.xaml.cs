/*
 * Window that edits a grid-trading set for one symbol through a GridTradingSetViewModel, handing
 * it callbacks that need the window. One callback ends the dialog with a true result. The other
 * opens the distance calculator as a modal child and returns its distance. A button shows the
 * symbol's grid-trading log in a separate dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LORRIRIA.Chart.Alerts;
using static LORRIRIA.Core;

namespace LORRIRIA.GridTrading
{
    /// <summary>
    /// Interaction logic for wndGridTrading.xaml
    /// </summary>
    public partial class wndGridTrading
    {
        #region Fields

        private String _symbol;
        
        #endregion

        #region Constructors

        public wndGridTrading()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent runs before the view
        /// model is bound. The trading set, ticket and alerts are passed on unchanged, including
        /// null or 0.
        /// </summary>
        public wndGridTrading(String symbol, GridTradingSet tradingSet = null, int marketOrderTicket = 0, List<Alert> alerts = null)
            : this()
        {
            _symbol = symbol;
            DataContext = new GridTradingSetViewModel(symbol, tradingSet, () =>
                                                                              {
                                                                                  // Setting DialogResult requires the window to have
                                                                                  // been opened with ShowDialog; on a modal window it
                                                                                  // also closes it.
                                                                                  DialogResult = true; Close();
                                                                              },
                                                                              selectedLevel =>
                                                                              {
                                                                                  var wndDistanceCalculator = new wndDistanceCalculator(symbol, selectedLevel);
                                                                                  wndDistanceCalculator.Owner = this;
                                                                                  var check = wndDistanceCalculator.ShowDialog();
                                                                                  // Cancel, closing the calculator without OK, or a
                                                                                  // null result all give 0; only OK returns the
                                                                                  // computed Distance.
                                                                                  return !check.HasValue || !check.Value ? 
                                                                                            0 : 
                                                                                            wndDistanceCalculator.Distance;
                                                                              }, 
                                                                              marketOrderTicket, 
                                                                              alerts);
        }
        #endregion

        #region Event Handlers

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var wndMatrixLog = new wndMatrixLog(GlobalCore.GridTradingManager.GetLogDescription(_symbol));
            wndMatrixLog.ShowDialog();
        }

        #endregion
    }
}
