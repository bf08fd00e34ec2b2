using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Asks for the image to put on the chart: a local file or a URL, typed, browsed for or picked
    /// from the recently used images.
    /// </summary>
    public partial class wndSelectImageSource : Window
    {
        public wndSelectImageSource()
        {
            InitializeComponent();
            lstRecent.ItemsSource = Core.GlobalCore.GeneralSettingsManager.LastUsedImgs.ToList();
        }

        /// <summary>
        /// The file path or URL entered, trimmed.
        /// </summary>
        public string SelectedImageSource
        {
            get { return txtSource.Text.Trim(); }
        }

        private void BtnBrowse_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp" };
            if (dialog.ShowDialog(this) == true)
                txtSource.Text = dialog.FileName;
        }

        private void LstRecent_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstRecent.SelectedItem != null)
                txtSource.Text = (string)lstRecent.SelectedItem;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
