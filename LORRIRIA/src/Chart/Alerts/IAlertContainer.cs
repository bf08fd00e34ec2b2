/*
 * Contract for a named holder of alerts: callers check or request permission to create, then add,
 * modify, remove or clear alerts, observe the read-only list and hear firings.
 */
using System;
using System.Collections.ObjectModel;

namespace LORRIRIA.Chart.Alerts
{
    public interface IAlertContainer
    {
        string Name { get; }
        Alert CreateAndAddAlert();
        void AddAlert(Alert alert);

        bool CanCreateAlert { get; }
        Result RequestCanCreateAlert();

        void Remove(Alert alert);
        Alert ModifyAlert(Alert alert);

        ReadOnlyObservableCollection<Alert> Alerts { get; }
        void ClearAlerts();

        event EventHandler<AlertEventArgs> AlertFired;
    }
}
