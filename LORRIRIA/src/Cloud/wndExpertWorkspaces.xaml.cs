using System.Collections;
using System.Linq;
using System.Windows;

namespace LORRIRIA.Cloud
{
    /// <summary>
    /// Lists the workspaces published by expert analysts, as last fetched from the server; the
    /// ones the user picks are opened.
    /// </summary>
    public partial class wndExpertWorkspaces : Window
    {
        public wndExpertWorkspaces()
        {
            InitializeComponent();
            lvWorkspaces.ItemsSource = Core.GlobalCore.ExpertWorkspaceManager.ExpertWorkspaces.OrderBy(p => p.Name).ToList();
        }

        public IList SelectedItemsForDownload { get; private set; }

        private void BtnOpen_OnClick(object sender, RoutedEventArgs e)
        {
            if (lvWorkspaces.SelectedItems.Count == 0)
                return;
            SelectedItemsForDownload = lvWorkspaces.SelectedItems.Cast<object>().ToList();
            DialogResult = true;
        }
    }
}
