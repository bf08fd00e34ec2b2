/*
 * Hosts a ucManageAlerts control, built from the chart context, alert containers and historical
 * alerts, inside this window's mainContainer, and calls its Cleanup when the window is closing.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using JetBrains.Annotations;
// ReSharper disable RedundantExtendsListEntry

namespace LORRIRIA.Chart.Alerts {
    /// <summary>
    /// Interaction logic for wndManageAlerts.xaml
    /// </summary>
    public partial class wndManageAlerts : Window, INotifyPropertyChanged {
        private readonly ucManageAlerts _alertContainer;

        public wndManageAlerts(ChartContext context, IAlertContainer[] containers, ReadOnlyObservableCollection<HistoricalAlert> historyAlerts) {
            // A null or empty array is rejected before any UI is built, so the window always gets
            // at least one container.
            if (containers == null || containers.Length == 0) {
                throw new ArgumentException();
            }
            // This must run first so that mainContainer exists before the control is added to it.
            InitializeComponent();
            _alertContainer = new ucManageAlerts(context, containers, historyAlerts);
            mainContainer.Children.Add(_alertContainer);
        }

        #region INotifyPropertyChanged members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            // Copying to a local means a handler removed after the null check cannot cause a null
            // call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// The control's Cleanup runs while the window is closing.
        /// </summary>
        private void WndManageAlerts_OnClosing(object sender, CancelEventArgs e) {
            if (_alertContainer != null) {
                _alertContainer.Cleanup();
            }
        }
    }
}
