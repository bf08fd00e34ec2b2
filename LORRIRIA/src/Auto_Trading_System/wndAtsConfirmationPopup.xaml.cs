namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// The pop-up listing trading actions that wait for the user's confirmation; placed by the
    /// main window's PopupManager. Closing only hides it until IsClosing is set.
    /// </summary>
    public partial class wndAtsConfirmationPopup : PopupWindow
    {
        public wndAtsConfirmationPopup()
        {
            InitializeComponent();
        }
    }
}
