/*
 * Keeps the alerts attached to chart line studies, feeds them quotes and passes on their firings.
 * Alerts are created or edited through a modal dialog and stored in a private observable
 * collection. The collection's change handler hooks each alert's AlertFired event and gives it the
 * shared chart context, and a projected read-only view exposes the alerts. After adds, removes and
 * replaces, the alert's line study is refreshed so its alert flag and sorted name list match the
 * alerts sharing its line ID. Deleting a line study stops and drops its alerts, and most access to
 * the collection locks on it.
 */
namespace LORRIRIA.Chart.Alerts
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Windows;

  using Helper;
  using Helpers;
  using Indicators;
  using ObjectAlerts;

  using ModulusFE.LineStudies;
  using static ModulusFE.StockChartX;

  public class ObjectAlertContainer : IAlertContainer
  {
    private readonly IChart _chart;
    private readonly IndicatorManager _indicatorManager;
    private readonly ucChart _chartControl;
    private readonly CommonValidator _validator;
    private readonly ChartContext _context;
    /// <summary>
    /// A Reset from this collection is expected to arrive as ResetNotifyCollectionChangedEventArgs,
    /// whose ClearedItems AlertsChanged uses to unhook cleared alerts.
    /// </summary>
    private readonly ObservableCollection<ObjectBaseAlert> _alerts = new ResetNotifyObservableCollection<ObjectBaseAlert>();

    #region Properties
    public ReadOnlyObservableCollection<Alert> Alerts { get; private set; }

    public bool CanCreateAlert { get { return false; } }

    public string Name { get { return "Trend Line"; } }
    #endregion

    public ObjectAlertContainer(IChart chart, IndicatorManager indicatorManager, ucChart chartControl, CommonValidator validator)
    {
      validator.AddContainer(this);
      _chart = chart;
      _indicatorManager = indicatorManager;
      _chartControl = chartControl;
      _validator = validator;
      // One context instance is shared by every alert added or swapped in through AlertsChanged.
      _context = new ChartContext {Chart = _chartControl, IndicatorManager = _indicatorManager};

      // The identity projection shows the same items typed as the base Alert, so callers see
      // changes live but cannot modify the collection.
      ProjectionObservableCollection<ObjectBaseAlert, Alert> projection = new ProjectionObservableCollection<ObjectBaseAlert, Alert>(_alerts, alert => alert);
      Alerts = new ReadOnlyObservableCollection<Alert>(projection);

      _alerts.CollectionChanged += AlertsChanged;
      chart.LineStudyBeforeDelete += ChartOnLineStudyBeforeDelete;
    }

    private void ChartOnLineStudyBeforeDelete(object sender, LineStudyBeforeDeleteEventArgs args)
    {
      lock (_alerts)
      {
        if (args.LineStudy == null)
          return;

        // Matches the study's AlertID against each alert's LineID, and ToList takes a snapshot so
        // removing items does not break the enumeration.
        foreach (ObjectBaseAlert alert in _alerts.Where(alert => alert.LineID == args.LineStudy.AlertID).ToList())
        {
          alert.Stop();
          _alerts.Remove(alert);
        }
      }
    }

    public event EventHandler<AlertEventArgs> AlertFired;

    #region Alerts Monitoring
    public void ClearAlerts()
    {
      lock (_alerts)
      {
        foreach (ObjectBaseAlert alert in _alerts.ToList())
        {
          alert.Stop();
          _alerts.Remove(alert);
        }
      }
    }

    /// <summary>
    /// Add and Replace hook the incoming alert and set its context, while Remove and Reset unhook
    /// the outgoing ones. Single() means a change carrying more than one item throws. A Reset
    /// without the derived args unhooks nothing.
    /// </summary>
    private void AlertsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          ObjectBaseAlert addedAlert = e.NewItems.Cast<ObjectBaseAlert>().Single();
          addedAlert.AlertFired += AOnAlertFired;
          addedAlert.Context = _context;
          break;
        case NotifyCollectionChangedAction.Replace:
          e.OldItems.Cast<ObjectBaseAlert>().Single().AlertFired -= AOnAlertFired;
          ObjectBaseAlert replacedAlert = e.NewItems.Cast<ObjectBaseAlert>().Single();
          replacedAlert.AlertFired += AOnAlertFired;
          replacedAlert.Context = _context;
          break;
        case NotifyCollectionChangedAction.Remove:
          e.OldItems.Cast<ObjectBaseAlert>().Single().AlertFired -= AOnAlertFired;
          break;
        case NotifyCollectionChangedAction.Reset:
          ResetNotifyCollectionChangedEventArgs args = e as ResetNotifyCollectionChangedEventArgs;
          if (args == null)
            break;

          foreach (ObjectBaseAlert alert in args.ClearedItems.Cast<ObjectBaseAlert>())
            alert.AlertFired -= AOnAlertFired;

          break;
        case NotifyCollectionChangedAction.Move:
          break;
      }
    }

    private void AOnAlertFired(object sender, EventArgs eventArgs)
    {
      // Pausing first takes the fired alert out of OnNewQuote's filter, so it is not evaluated
      // again until something resumes it.
      Alert alert = (Alert) sender;
      alert.Pause();
      OnAlertFired(new AlertEventArgs(alert));
      Core.GlobalCore.NotifyAlertRose(alert);
    }
    #endregion

    #region Managing
    /// <summary>
    /// Generic creation is not offered here (CanCreateAlert is false); object alerts need a line
    /// study and go through the overload below.
    /// </summary>
    public Alert CreateAndAddAlert() { return null; }

    public Result RequestCanCreateAlert() { return false; }

    public ObjectBaseAlert CreateAndAddAlert(LineStudy lineStudy, string symbol)
    {
      AddObjectAlertViewModel vm = new AddObjectAlertViewModel(_indicatorManager, symbol, lineStudy.GetType(), _validator.GetExisitingAlertNames(), null);
      vm.ObjectName = lineStudy.StudyType.GetEnumDescription();

      wndAddObjectAlert window = new wndAddObjectAlert {DataContext = vm};
      // Closing the dialog without a true result adds nothing.
      if (window.ShowDialog() != true)
        return null;

      ObjectBaseAlert alert = vm.Alert;
      alert.Chart = _chart;
      alert.LineStudy = lineStudy;

      lock (_alerts)
        _alerts.Add(alert);

      UpdateLineStudy(alert);

      // The alert stays in the collection either way, but it is returned only when the dialog
      // asked to save and run it.
      if (vm.SaveAndRun)
        return alert;

      return null;
    }

    public void AddAlert(Alert alert)
    {
      // Unlike the other mutators, this adds without taking the lock.
      if(alert is ObjectBaseAlert)
        _alerts.Add((ObjectBaseAlert)alert);

      UpdateLineStudy((ObjectBaseAlert) alert);
    }

    public void Remove(Alert alert)
    {
      // The alert is stopped before removal, and the refresh afterward clears the line's alert
      // flag if no other alert shares its line ID.
      alert.Stop();
      lock (_alerts)
        _alerts.Remove((ObjectBaseAlert)alert);
      UpdateLineStudy((ObjectBaseAlert)alert);
    }

    public void UpdateAllLineStudy()
    {
      lock (_alerts)
      {
        // The nested lock in UpdateLineStudy is taken again by the same thread, which Monitor
        // allows. Alerts left without a line study after the refresh are dropped from the
        // collection.
        foreach (ObjectBaseAlert alert in _alerts.ToList())
        {
          UpdateLineStudy(alert);
          if (alert.LineStudy == null)
            _alerts.Remove(alert);
        }
      }
    }

    private void UpdateLineStudy(ObjectBaseAlert alert)
    {
      // The line ID is read before any group substitution, so the matching alerts are those of the
      // original study.
      string lineID = alert.LineID;
      if (alert.LineStudy is IHorizontalGroup)
        alert.LineStudy = ((IHorizontalGroup)alert.LineStudy).GetFirstItem();

      LineStudy line = alert.LineStudy;
      List<ObjectBaseAlert> activeAlerts = new List<ObjectBaseAlert>();
      lock (_alerts) activeAlerts = _alerts.Where(p => p.LineID == lineID).ToList();

      if (line == null || (line.isLineStudyHidden))
        return;

      // The line counts as present if it is on the chart directly or is one of a horizontal
      // group's lines on the chart.
      if (!_chart.LineStudiesCollection.Contains(line) && !_chart.LineStudiesCollection.Any(p => p is IHorizontalGroup && ((IHorizontalGroup)p)._HorizontalLines.Contains(line)))
      {
        return;
      }

      if (activeAlerts.Count > 0)
      {
        line.IsAlertAttached = true;
        List<string> activeAlertsNames = activeAlerts.Select(p => p.Name).ToList();
        // For example, alerts named "b" and "a" on one line give the list ["a", "b"].
        activeAlertsNames.Sort((a, b) => a.CompareTo(b));
        line.UpdateAlertsList(activeAlertsNames);
      }
      else
      {
        line.IsAlertAttached = false;
      }
    }

    public Alert ModifyAlert(Alert alert)
    {
      ObjectBaseAlert baseAlert = alert as ObjectBaseAlert;
      if (baseAlert == null)
        return null;

      if (baseAlert.LineStudy == null)
      {
        MessageBox.Show("Can`t find object related to this alert.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        return null;
      }

      AddObjectAlertViewModel vm = new AddObjectAlertViewModel(_indicatorManager, _chartControl.Symbol, baseAlert.LineStudy.GetType(), _validator.GetExisitingAlertNames(), baseAlert);
      vm.ObjectName = baseAlert.LineStudy.StudyType.GetEnumDescription();

      wndAddObjectAlert window = new wndAddObjectAlert { DataContext = vm };
      if (window.ShowDialog() != true)
        return null;

      // The edited alert takes over the old alert's line study and chart, and Replace puts it in
      // the old one's place, which raises Replace in AlertsChanged.
      vm.Alert.LineStudy = baseAlert.LineStudy;
      vm.Alert.Chart = baseAlert.Chart;
      lock (_alerts)
        LORRIRIA.Helpers.ListEx.Replace(_alerts, baseAlert, vm.Alert, true);

      // This runs before the old alert's LineStudy is cleared, because UpdateLineStudy returns
      // early on a null line.
      UpdateLineStudy(baseAlert);
      UpdateLineStudy(vm.Alert);

      baseAlert.LineStudy = null;
      baseAlert.Chart = null;

      if (vm.SaveAndRun)
        return vm.Alert;

      return null;
    }
    #endregion

    #region Notify
    public void OnNewQuote(DateTime date, double price, bool newRecord)
    {
      IList<ObjectBaseAlert> alerts;
      // The filtered snapshot is taken under the lock, and alerts are then run outside it, so a
      // handler that changes the collection does not affect this pass.
      lock(_alerts)
        alerts = _alerts.Where(alert => !alert.IsStopped).Where(alert => !alert.IsPaused).ToList();

      alerts.ForEach(alert => alert.OnNewQuote(date, price, newRecord));
    }
    #endregion

    #region Cleanup
    public void Cleanup()
    {
      lock (_alerts)
      {
        foreach (ObjectBaseAlert alert in _alerts)
          alert.Stop();

        // Clear raises a Reset carrying the cleared items, and AlertsChanged unhooks them.
        _alerts.Clear();
      }
    }
    #endregion

    #region Event Invocators
    protected virtual void OnAlertFired(AlertEventArgs e)
    {
      // Copying to a local guards against a handler unsubscribing between the null check and the
      // call.
      var handler = AlertFired;
      if (handler != null) 
        handler(this, e);
    }
    #endregion
  }
}
