using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRIRIA.Chart.CustomMenu.Views
{
    /// <summary>
    /// Lets the user pick the icon of a toolbar group. SelectedIcon keeps the icon passed in unless
    /// another one is chosen and confirmed with OK.
    /// </summary>
    public partial class GroupIconsView : Window
    {
        public GroupIconsView()
        {
            InitializeComponent();
        }

        public List<Uri> Icons
        {
            get { return lstIcons.ItemsSource as List<Uri>; }
            set { lstIcons.ItemsSource = value; }
        }

        public Uri SelectedIcon { get; set; }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstIcons.SelectedItem != null)
                SelectedIcon = (Uri)lstIcons.SelectedItem;
            DialogResult = true;
        }
    }
}
