/*
 * Window whose bindings read from the global news manager, which is set as DataContext before the
 * XAML loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for WndDisableMessaging.xaml
    /// </summary>
    public partial class wndDisableMessaging : Window
    {
        public wndDisableMessaging()
        {
            this.DataContext = Core.GlobalCore.NewsManager;
            InitializeComponent();
        }
    }
}
