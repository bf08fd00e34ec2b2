using System;
using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Tells that new messages came from the server, in the lower right corner of the screen.
    /// Only one is open at a time.
    /// </summary>
    public partial class wndMsgPopUp : Window
    {
        public wndMsgPopUp()
        {
            InitializeComponent();
            IsPopUpOpened = true;
        }

        public static bool IsPopUpOpened { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsPopUpOpened = false;
        }

        private void WndMsgPopUp_OnLoaded(object sender, RoutedEventArgs e)
        {
            var workArea = SystemParameters.WorkArea;
            Left = workArea.Right - ActualWidth - 3;
            Top = workArea.Bottom - ActualHeight - 3;
        }

        private void BtnOpen_OnClick(object sender, RoutedEventArgs e)
        {
            var owner = Owner as MainWindow;
            Close();
            if (owner != null)
                owner.ShowNews();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
