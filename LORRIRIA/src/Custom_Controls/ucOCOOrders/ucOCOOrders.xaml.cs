using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls.ucOCOOrders
{
    /// <summary>
    /// The OCO groups of the OCO manager, each with its orders; a group or one of its orders can
    /// be taken out.
    /// </summary>
    public partial class ucOCOOrders : UserControl, IMwiChildContent
    {
        private readonly Core _core;

        public ucOCOOrders()
        {
            InitializeComponent();
            _core = Core.GlobalCore;
            _core.OCOManager.GroupsChanged += OCOManagerOnGroupsChanged;
            ResetGroups();
        }

        public MwiChild ParentWindow { get; set; }

        /// <summary>
        /// The manager raises GroupsChanged on the thread that changed the groups, so the list is
        /// rebuilt on the dispatcher.
        /// </summary>
        private void OCOManagerOnGroupsChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                ResetGroups();
            else
                Dispatcher.BeginInvoke(new Action(ResetGroups));
        }

        private void ResetGroups()
        {
            dgGroups.ItemsSource = _core.OCOManager.Groups.ToList();
        }

        private void RemoveGroup_OnClick(object sender, RoutedEventArgs e)
        {
            var group = dgGroups.SelectedItem as OCOGroup;
            if (group == null)
                return;
            _core.OCOManager.RemoveGroup(group.ID);
        }

        private void RemoveOrder_OnClick(object sender, RoutedEventArgs e)
        {
            var group = dgGroups.SelectedItem as OCOGroup;
            var order = dgOrders.SelectedItem as Order;
            if (group == null || order == null)
                return;
            _core.OCOManager.RemoveOrderFromGroup(group.ID, order.Ticket);
        }

        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        public bool OnClosing()
        {
            _core.OCOManager.GroupsChanged -= OCOManagerOnGroupsChanged;
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }
    }
}
