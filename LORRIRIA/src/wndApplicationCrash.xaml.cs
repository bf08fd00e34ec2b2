using System;
using System.Windows;

namespace LORRIRIA
{
    /// <summary>
    /// Tells the user that the program met an error it did not handle, and where its log is.
    /// </summary>
    public partial class wndApplicationCrash : Window
    {
        /// <summary>
        /// The NLog target of the program's log file (App.config).
        /// </summary>
        private const string LogTargetName = "file";

        public wndApplicationCrash()
        {
            InitializeComponent();
            try
            {
                txtLogFile.Text = NlogHelper.GetCurrentLogFile(LogTargetName);
            }
            catch (Exception)
            {
                // Without a configured log file only the message is shown.
            }
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
