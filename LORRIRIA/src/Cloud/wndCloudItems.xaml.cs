using System.Windows;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.Cloud
{
    /// <summary>
    /// Lists the cloud items of one type, as last fetched from the server, and lets the user pick
    /// one.
    /// </summary>
    public partial class wndCloudItems : Window
    {
        public wndCloudItems(ItemType itemType)
        {
            CloudItemsViewModel = new CloudItemsViewModel(Core.GlobalCore.CloudItemsManager, itemType);
            DataContext = CloudItemsViewModel;
            InitializeComponent();
        }

        public CloudItemsViewModel CloudItemsViewModel { get; private set; }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (CloudItemsViewModel.SelectedItem == null)
                return;
            DialogResult = true;
        }
    }
}
