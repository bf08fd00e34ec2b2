using System.Collections.Generic;
using System.Windows;

namespace LORRIRIA.SmartToolsTrading
{
    /// <summary>
    /// Lets the user pick the level of a smart fib to set an order on.
    /// </summary>
    public partial class wndSelectSmartFibLevel
    {
        public wndSelectSmartFibLevel(List<SmartFibTradableLevel> levels)
        {
            InitializeComponent();
            lstLevels.ItemsSource = levels;
            lstLevels.SelectedIndex = 0;
        }

        /// <summary>
        /// Read this after ShowDialog returns true.
        /// </summary>
        public SmartFibTradableLevel SelectedLevel
        {
            get { return lstLevels.SelectedItem as SmartFibTradableLevel; }
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedLevel != null)
                DialogResult = true;
        }
    }
}
