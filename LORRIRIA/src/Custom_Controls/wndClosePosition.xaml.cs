using System.ComponentModel;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// The close-positions list in a dialog. With SendOnExit the list closes the chosen positions
    /// itself; otherwise the dialog ends with the choice in SelectedOrders.
    /// </summary>
    public partial class wndClosePosition : Window
    {
        public wndClosePosition()
        {
            InitializeComponent();
            ucClosePosition.OnDialogExit += UcClosePositionOnDialogExit;
        }

        public Core Core
        {
            get { return ucClosePosition.Core; }
            set { ucClosePosition.Core = value; }
        }

        public bool SendOnExit
        {
            get { return ucClosePosition.SendOnExit; }
            set { ucClosePosition.SendOnExit = value; }
        }

        private void UcClosePositionOnDialogExit(object sender, EventArgs<bool> e)
        {
            DialogResult = e.Value;
        }

        private void WndClosePosition_OnClosing(object sender, CancelEventArgs e)
        {
            ucClosePosition.OnClosing();
        }
    }
}
