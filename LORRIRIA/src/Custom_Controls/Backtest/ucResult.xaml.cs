using System.Windows.Controls;
using LORRIRIA.Classes.Backtest;

namespace LORRIRIA.Custom_Controls.Backtest
{
    /// <summary>
    /// Shows the result of a backtest: summary, trades, positions and orders left open, periods and
    /// the equity, balance and profit curves.
    /// </summary>
    public partial class ucResult : UserControl
    {
        public ucResult()
        {
            InitializeComponent();
        }

        public BacktestResultViewModel ResultViewModel
        {
            get { return DataContext as BacktestResultViewModel; }
            set { DataContext = value; }
        }
    }
}
