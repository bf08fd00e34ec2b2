/*
 * A yes/no dialog whose Load and Cancel buttons close it with a true or false DialogResult, which
 * the caller gets back from ShowDialog.
 */
using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndLoadPrevious.xaml
    /// </summary>
    public partial class wndLoadPrevious : Window
    {
        private bool _res = false;
        public wndLoadPrevious(bool res = false)
        {
            InitializeComponent();

            _res = res;
        }

        private void BtnLoad_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it.
            DialogResult = true;
        }


        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
