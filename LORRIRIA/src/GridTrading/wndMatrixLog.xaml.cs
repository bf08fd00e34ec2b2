/*
 * Shows a given list of log entries in a grid; because it is a plain List, later changes to it are
 * not reflected.
 */
using System.Collections.Generic;
using System.Windows;

namespace LORRIRIA.GridTrading
{
    /// <summary>
    /// Interaction logic for wndMatrixLog.xaml
    /// </summary>
    public partial class wndMatrixLog
    {
        #region Constructors

        public wndMatrixLog(List<MatrixLogItem> log)
        {
            InitializeComponent();

            logGrid.ItemsSource = log;
        }

        #endregion
    }
}
