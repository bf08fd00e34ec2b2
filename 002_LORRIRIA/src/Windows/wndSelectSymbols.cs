using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndSelectSymbols.xaml
    /// </summary>
    public partial class wndSelectSymbols : Window
    {
        /// <summary>
        /// Symbol picker window; construction only loads its XAML layout.
        /// </summary>
        public wndSelectSymbols()
        {
            InitializeComponent();
        }
    }
}
