using System.ComponentModel;
using System.Windows;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// The pop-up listing trading actions that wait for the user's confirmation; placed by the
    /// main window's PopupManager. Closing only hides it until IsClosing is set.
    /// </summary>
    public partial class wndAtsConfirmationPopup : Window, IPopupWindow
    {
        public wndAtsConfirmationPopup()
        {
            InitializeComponent();
        }

        public bool IsShown
        {
            get { return Visibility == Visibility.Visible; }
            set
            {
                if (IsShown == value)
                    return;
                if (value)
                    Manager.ShowPopup(this);
                else
                    Manager.HidePopup(this);
            }
        }

        public PopupManager Manager { get; set; }

        public bool IsClosing { get; set; }

        public new void Show()
        {
            IsShown = true;
        }

        public new void Hide()
        {
            IsShown = false;
        }

        private void WndAtsConfirmationPopup_OnClosing(object sender, CancelEventArgs e)
        {
            if (IsClosing)
                return;
            e.Cancel = true;
            Hide();
        }
    }
}
