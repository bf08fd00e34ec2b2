using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Shown while the program reconnects; the main window closes it with a true result once the
    /// connection is back. Exit gives up and closes the program.
    /// </summary>
    public partial class wndReconnecting : Window
    {
        public wndReconnecting()
        {
            InitializeComponent();
        }

        private void BtnExit_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
