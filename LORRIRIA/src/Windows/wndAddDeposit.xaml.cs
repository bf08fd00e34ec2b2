using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Asks for the amount to deposit on a demo account; Value is read after OK.
    /// </summary>
    public partial class wndAddDeposit : Window
    {
        public wndAddDeposit()
        {
            InitializeComponent();
        }

        public double Value { get; private set; }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            if (!nudValue.Value.HasValue || nudValue.Value.Value <= 0)
            {
                MessageBox.Show(this, "Enter an amount above 0.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Value = nudValue.Value.Value;
            DialogResult = true;
        }
    }
}
