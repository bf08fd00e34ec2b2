/*
 * Hosts an alert-management control inside an MWI child window. The constructor rejects a null
 * container array, builds a ucManageAlerts from the chart context, containers and historical
 * alerts, and adds it to mainContainer. Closing calls Cleanup on that control and always lets the
 * window close. Saving and loading state do nothing, so no state is kept.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ModulusFE;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Chart.Alerts
{
    public class ManageAlertContext
    {
        public Series Series { get; set; }
    }

    /// <summary>
    /// Interaction logic for ucMwiManageAllAlerts.xaml
    /// </summary>
    public partial class ucMwiManageAllAlerts : UserControl, IMwiChildContent
    {
        MwiChild _parentWindow;
        readonly ucManageAlerts _alertContainer;

        public ucMwiManageAllAlerts(ChartContext context, IAlertContainer[] container, ReadOnlyObservableCollection<HistoricalAlert> historyAlerts)
        {
            // A null container array throws before InitializeComponent runs, so no control is
            // built.
            if (container == null)
                throw new ArgumentException();
            InitializeComponent();
            _alertContainer = new ucManageAlerts(context, container, historyAlerts);
            mainContainer.Children.Add(_alertContainer);
        }

        public MwiChild ParentWindow
        {
            set { _parentWindow = value; }
            get { return _parentWindow; }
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
            if (_alertContainer != null)
                _alertContainer.Cleanup();
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }
    }
}
