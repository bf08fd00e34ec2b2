using System.ComponentModel;
using System.Windows;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Edits the properties of one chart object (a drawing, or the trading settings of a Smart
    /// Fibonacci). Edits are written to the object as they are made; the caller undoes them when
    /// the window is cancelled.
    /// </summary>
    public partial class wndObjectProperties : Window
    {
        public wndObjectProperties(object editedObject, string title)
        {
            InitializeComponent();
            Title = title;
            pgProperties.SelectedObject = editedObject;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            pgProperties.Dispose();
        }
    }
}
