using System.Windows;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Tells the user that the data feed gave no history while the market is closed.
    /// </summary>
    public partial class wndMessageForUser : Window
    {
        public wndMessageForUser()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
