/*
 * Merges the alerts of any number of watched alert containers into one read-only observable view,
 * and sends removal and modification of an alert back to the container that holds it. Watching a
 * container wraps its alerts in a filtered collection, records it by container in a dictionary and
 * adds it to a composite collection. Unwatching removes both. Creating, adding, clearing and
 * handler subscription throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.Alerts
{
    public class AlertChartContainerWatcher:IAlertContainer
    {
        readonly CompositeObservableCollection<Alert> _alerts = new CompositeObservableCollection<Alert>();
        readonly Dictionary<IAlertContainer,FilteredObservableCollection<Alert>> _containerToFilteredCollection =
            new Dictionary<IAlertContainer, FilteredObservableCollection<Alert>>();

        public AlertChartContainerWatcher()
        {
            // The read-only wrapper sits over the composite, so alerts added or removed in any
            // watched container show up here.
            Alerts = new ReadOnlyObservableCollection<Alert>(_alerts);
        }

        public void WatchAlertContainer(IAlertContainer container)
        {
            // The predicate accepts every alert, so the filter mirrors the container's whole list.
            var filter = new FilteredObservableCollection<Alert>(container.Alerts, alert => true);
            _containerToFilteredCollection[container] = filter;
            _alerts.AddCollection(filter); 
        }

        public void UnwatchAlertContainer(IAlertContainer container)
        {
            // Unwatching a container that was never watched does nothing.
            if (!_containerToFilteredCollection.ContainsKey(container)) return;
            var filter = _containerToFilteredCollection[container];
            _containerToFilteredCollection.Remove(container);
            _alerts.RemoveCollection(filter);
        }

        public string Name{get{return "Open chart's alerts";}}
        public Alert CreateAndAddAlert()
        {
            throw new NotSupportedException();
        }

        public void AddAlert(Alert alert)
        {
            throw new NotSupportedException();
        }

        public bool CanCreateAlert {get{return false;}}

        public Result RequestCanCreateAlert()
        {
            return Result.False("Does not send alerts");
        }

        public void Remove(Alert alert)
        {
            GetContainerForAlert(alert).Remove(alert);
        }

        public Alert ModifyAlert(Alert alert)
        {
            return GetContainerForAlert(alert).ModifyAlert(alert);
        }

        public ReadOnlyObservableCollection<Alert> Alerts { get; private set; }
        public void ClearAlerts()
        {
            throw new NotSupportedException();
        }

        public event EventHandler<AlertEventArgs> AlertFired
        {
            add{throw new NotSupportedException();}
            remove{throw new NotSupportedException();}
        }

        /// <summary>
        /// Searches each watched container's collection for this exact instance, returning the
        /// first container that holds it. The object casts force a reference comparison over any
        /// overloaded ==. Throws if no watched container holds it.
        /// </summary>
        IAlertContainer GetContainerForAlert(Alert alert)
        {
            foreach (var v in _containerToFilteredCollection)
            {
                if (v.Value.Any(alert1 => (object)alert1 == (object)alert))
                {
                    return v.Key;
                }
            }
            throw new Exception("Alert doesn't belong to this container");
        }
    }
}
