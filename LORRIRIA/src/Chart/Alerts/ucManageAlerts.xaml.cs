using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// The body of the alert windows: the alerts of one container at a time, with create, edit,
    /// remove, start and stop, and the history of fired alerts. Cleanup must run when the view is
    /// dropped, or the containers keep it alive through their change events.
    /// </summary>
    public partial class ucManageAlerts : UserControl
    {
        private readonly ObservableCollection<AlertViewModel> _rows = new ObservableCollection<AlertViewModel>();
        private IAlertContainer _container;

        /// <summary>
        /// The context is the chart whose alerts are shown, or null for the alerts of every chart.
        /// </summary>
        public ucManageAlerts(ChartContext context, IAlertContainer[] containers, ReadOnlyObservableCollection<HistoricalAlert> historyAlerts)
        {
            InitializeComponent();

            dgAlerts.ItemsSource = _rows;
            dgHistory.ItemsSource = historyAlerts;
            cbContainers.ItemsSource = containers;
            cbContainers.SelectedIndex = 0;
        }

        public void Cleanup()
        {
            ShowContainer(null);
        }

        private void CbContainers_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowContainer(cbContainers.SelectedItem as IAlertContainer);
        }

        /// <summary>
        /// Drops the rows of the container shown so far and lists the given one, following its
        /// changes from now on.
        /// </summary>
        private void ShowContainer(IAlertContainer container)
        {
            if (_container != null)
                ((INotifyCollectionChanged)_container.Alerts).CollectionChanged -= AlertsOnCollectionChanged;

            foreach (AlertViewModel row in _rows)
                row.Cleanup();
            _rows.Clear();

            _container = container;
            if (_container == null)
                return;

            btnCreate.IsEnabled = _container.CanCreateAlert;
            foreach (Alert alert in _container.Alerts.ToList())
                _rows.Add(new AlertViewModel(alert, Guid.NewGuid()));

            ((INotifyCollectionChanged)_container.Alerts).CollectionChanged += AlertsOnCollectionChanged;
        }

        private void AlertsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Alerts may change on a data thread; the rows are only touched on the view's thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => AlertsOnCollectionChanged(sender, e)));
                return;
            }

            if (_container == null || !ReferenceEquals(sender, _container.Alerts))
                return;

            foreach (AlertViewModel row in _rows.Where(row => !_container.Alerts.Contains(row.Alert)).ToList())
            {
                row.Cleanup();
                _rows.Remove(row);
            }

            foreach (Alert alert in _container.Alerts.Where(alert => _rows.All(row => row.Alert != alert)).ToList())
                _rows.Add(new AlertViewModel(alert, Guid.NewGuid()));
        }

        private List<Alert> SelectedAlerts()
        {
            return dgAlerts.SelectedItems.OfType<AlertViewModel>().Select(row => row.Alert).ToList();
        }

        private void BtnCreate_OnClick(object sender, RoutedEventArgs e)
        {
            if (_container == null)
                return;

            Result result = _container.RequestCanCreateAlert();
            if (!result)
            {
                MessageBox.Show(result.Error, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only an alert saved with "Save and Run" comes back, and that one is started.
            Alert alert = _container.CreateAndAddAlert();
            if (alert != null)
                StartAlert(alert);
        }

        /// <summary>
        /// Edits the first selected alert; a running alert is stopped first, and the edited one
        /// that comes back is started.
        /// </summary>
        private void BtnEdit_OnClick(object sender, RoutedEventArgs e)
        {
            Alert selected = SelectedAlerts().FirstOrDefault();
            if (_container == null || selected == null)
                return;

            if (!selected.IsStopped)
                selected.Stop();

            Alert alert = _container.ModifyAlert(selected);
            if (alert != null && alert.IsStopped)
                StartAlert(alert);
        }

        private void BtnRemove_OnClick(object sender, RoutedEventArgs e)
        {
            List<Alert> alerts = SelectedAlerts();
            if (_container == null || alerts.Count == 0)
                return;

            if (MessageBox.Show("Remove the selected alerts?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            foreach (Alert alert in alerts)
                _container.Remove(alert);
        }

        private void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (Alert alert in SelectedAlerts().Where(alert => alert.IsStopped || alert.IsPaused))
                StartAlert(alert);
        }

        private void BtnStop_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (Alert alert in SelectedAlerts().Where(alert => !alert.IsStopped))
                alert.Stop();
        }

        /// <summary>
        /// A refused start is told to the user with the alert's reason.
        /// </summary>
        private static void StartAlert(Alert alert)
        {
            string info;
            if (!alert.StartWithInfo(out info))
                MessageBox.Show(string.Format("Alert '{0}' can not be started: {1}", alert.Name, info), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
