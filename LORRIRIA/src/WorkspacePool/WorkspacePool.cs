/*
 * Keeps workspace tabs light by closing idle chart windows in tabs that are not shown and
 * rebuilding them from saved state when a tab is selected again. Saved child states live in a
 * per-tab dictionary that is filled when a tab is added or unloaded, and is drained when the tab
 * is loaded. A ten-second timer calls SecureUnloadWorkspace on the dispatcher, and tab selection
 * loads children one by one on a thread-pool thread. RaiseReadyStateEvent stamps the last
 * switching time, which holds off unloading while a switch is recent. Save, symbol lookup and
 * template methods read both the live windows and the saved states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Controls;
using System.Windows.Threading;
using JetBrains.Annotations;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.WorkspacePool
{
  public class WorkspacePool : INotifyPropertyChanged, IQuoteSubscriber
  {
    #region Variables
    /// <summary>
    /// Tabs that were switched away from, each stamped with AddedToUnload, waiting for the timer to
    /// unload their charts.
    /// </summary>
    private readonly List<CloseableTabItem> _unloadingQueue = new List<CloseableTabItem>();

    #region Variables

    private Dispatcher _disp;
    /// <summary>
    /// Saved child states, keyed by tab ID, for windows that are not currently open. It is locked
    /// on each access because the loader thread, the timer and the UI thread all touch it.
    /// </summary>
    private Dictionary<Guid, List<MwiChildStateItem>> _childStates;
    private List<CloseableTabItem> _tabs;
    /// <summary>
    /// IDs of tabs whose first load has already happened, so NeedScrollAdjusting is raised at most
    /// once per tab.
    /// </summary>
    private List<Guid> _firstTimeLoaded = new List<Guid>();
    private CloseableTabItem _selectedTab;
    /// <summary>
    /// IDs of tabs whose children are being loaded right now. The unloader skips these tabs, and a
    /// second load request for the same tab is dropped.
    /// </summary>
    private readonly List<Guid> _processingList = new List<Guid>();

    public EventHandler<EventArgs<bool>> ReadyStateEvent;
    public EventHandler<EventArgs> NeedScrollAdjusting;

    #endregion  // Variables

    #region Properties

    private DateTime _lastSwitchingTime = DateTime.Now;
    /// <summary>
    /// Interval of 10 000 ms. UnloadTimeOnElapsed runs on a timer thread, not on the UI thread.
    /// </summary>
    private System.Timers.Timer _unloadTime = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);

    /// <summary>
    /// Starting or stopping the unload timer raises PropertyChanged for IsRun. Reading it reports
    /// whether the timer is enabled.
    /// </summary>
    public bool IsRun
    {
      get { return _unloadTime.Enabled; }
      set
      {
        if (value)
          _unloadTime.Start();
        else
          _unloadTime.Stop();
        OnPropertyChanged("IsRun");
      }
    }

    #endregion // Properties

    #endregion  // Variables

    #region Constructor

    public WorkspacePool(Dispatcher mainThread)
    {
      _disp = mainThread;
      _childStates = new Dictionary<Guid, List<MwiChildStateItem>>();
      _tabs = new List<CloseableTabItem>();
      _unloadTime.Elapsed += UnloadTimeOnElapsed;
      _unloadTime.Start();

      // Registers this object as a quote subscriber. IsSymbolWatching and OnQuote below show it
      // takes no quotes.
      Core.GlobalCore.DataManager.AddSubscriber(this);

    }
    #endregion  // Constructor

    #region Unloading

    private void UnloadTimeOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
    {
      // Skips the tick if a tab switch started or ended less than 10 seconds ago, so unloading
      // never overlaps with a load in progress.
      if ((DateTime.Now - _lastSwitchingTime).TotalSeconds < 10)
        return;

      if (_disp.CheckAccess())
      {
        SecureUnloadWorkspace();
      }
      else
      {
        _disp.BeginInvoke(new Action(() => SecureUnloadWorkspace()));
      }
    }

    /// <summary>
    /// This method allows to heavy work with workspace without flushing out
    /// </summary>
    /// <param name="action">action to do</param>
    public void DoHeavyWorkspacesWork(Action action)
    {
      // Remembers whether the timer was running, so that a timer the caller had stopped stays
      // stopped after the action, even if the action throws.
      var timer = _unloadTime.Enabled;

      _unloadTime.Stop();
      try
      {
        action.Invoke();
      }
      finally
      {
        if (timer)
        {
          _unloadTime.Start();
        }
      }
    }

    #endregion  // Unloading

    #region Public methods

    public void SelectedTabChanged(Guid tab)
    {
      LoadWorkspaceOneAtTime(tab);
    }

    /// <summary>
    /// Registers the tab with an empty saved-state list. When restored children are given, charts
    /// with standalone alerts load at once and the others are kept for lazy loading.
    /// </summary>
    public void TabAdded(CloseableTabItem tab, List<MwiChildStateItem> childList = null)
    {
      _tabs.Add(tab);
      lock (_childStates)
        _childStates.Add(tab.ID, new List<MwiChildStateItem>());
      if (childList != null && childList.Count > 0)
      {
        var copyChildList = childList.ToList();
        // Despite the variable name, this keeps every chart workspace state, whether or not it has
        // alerts.
        var chartWorkspaceStatesWithAlerts =
          copyChildList.Where(p => p.State.ContentState is ChartWorkspace).ToList();
        var chartWorkspaceStatesWithAlertsToLoadFirst = new List<MwiChildStateItem>();
        foreach (var childState in chartWorkspaceStatesWithAlerts)
        {
          var childWorkspace = childState.State.ContentState as ChartWorkspace;
          if (childWorkspace != null)
          {
            var chartIndicatorsAlerts = Core.GlobalCore.LoadChartIndicatorsAlerts(childWorkspace.ChartIndicatorsAlertsXML);
            var chartObjectAlerts = Core.GlobalCore.LoadChartObjectAlerts(childWorkspace.ChartObjectAlertsXML);
            if (chartIndicatorsAlerts == null) chartIndicatorsAlerts = new List<Alert>();
            if (chartObjectAlerts == null) chartObjectAlerts = new List<Alert>();

            var alerts = chartIndicatorsAlerts.ToList();
            alerts.AddRange(chartObjectAlerts);

            // A chart loads immediately when it has at least one non-null alert that is not a
            // SeriesAlert bound to an indicator series. For example, a SeriesAlert with
            // IndicatorSeriesName "RSI" does not count, but any chart object alert does.
            if (alerts.Any(alert =>
            {
              if (alert == null) return false;
              var seriesAlert = alert as SeriesAlert;
              if (seriesAlert != null && !string.IsNullOrWhiteSpace(seriesAlert.IndicatorSeriesName))
                return false;
              return true;
            }))
            {
              chartWorkspaceStatesWithAlertsToLoadFirst.Add(childState);
              copyChildList.Remove(childState);
            }
          }
        }

        // Eager charts are loaded before the remaining states are stored, so they are never saved
        // twice.
        FirstLoad(tab, chartWorkspaceStatesWithAlertsToLoadFirst);
        lock (_childStates)
          _childStates[tab.ID].AddRange(copyChildList);
      }
      else
      {
        // With nothing to restore, the tab counts as already loaded, so selecting it later will
        // not raise NeedScrollAdjusting.
        if (!_firstTimeLoaded.Contains(tab.ID))
          _firstTimeLoaded.Add(tab.ID);
      }
    }

    public void TabRemoved(CloseableTabItem tab)
    {
      _tabs.Remove(tab);
      // Saved states are copied before the dictionary entry is dropped, so their chart symbols can
      // still be unsubscribed after the lock is released.
      List<MwiChildStateItem> content = null;
      lock (_childStates)
      {
        if (_childStates.ContainsKey(tab.ID))
        {
          content = _childStates[tab.ID].ToList();
        }
        _childStates.Remove(tab.ID);
      }
      if (_firstTimeLoaded.Contains(tab.ID))
      {
        _firstTimeLoaded.Remove(tab.ID);
      }

      // Closing child windows must happen on the UI thread. From other threads the close is queued
      // without waiting.
      if (_disp.CheckAccess())
      {
        SecureRemoveWorkspace(tab);
      }
      else
      {
        _disp.BeginInvoke(new Action(() => SecureRemoveWorkspace(tab)));
      }
      if (content != null)
      {
        foreach (var child in content)
        {
          if (child == null) continue;
          var chartWorkspace = child.State.ContentState as ChartWorkspace;
          if (chartWorkspace != null && chartWorkspace.Selection != null)
          {
            // Unsubscribes from the symbol of each chart that was only held as saved state.
            Core.GlobalCore.DataManager.Unsubscribe(chartWorkspace.Selection.Symbol);
          }
        }
      }
    }

    /// <summary>
    /// Builds the persisted layout from live attached children (minimized first), detached windows
    /// with their own bounds, and any states still held for the tab. An unknown ID or non-MwiWindow
    /// content yields an empty MwiWindowState.
    /// </summary>
    public MwiWindowState GetWorkspaceSaveStateItem(Guid id)
    {
      var tab = _tabs.FirstOrDefault(p => p.ID == id);
      if (tab == null)
        return new MwiWindowState();
      var window = tab.Content as MwiWindow;
      if (window != null)
      {
        var children = window.AttachedMinChildren.ToList();
        children.AddRange(window.AttachedNotMinChildren.ToList());
        var items =
          new List<MwiChildStateItem>();
        foreach (MwiChild child in children)
        {
          // Child content types listed in NotSaveableChildContent are left out of the saved
          // layout.
          if (!MwiWindow.NotSaveableChildContent.Contains(child.Content.GetType()))
            items.Add(new MwiChildStateItem
            {
              Left = Canvas.GetLeft(child),
              Top = Canvas.GetTop(child),
              ZIndex = Panel.GetZIndex(child),
              State = child.SaveState()
            });
        }

        var detachedChildren = window.DetachedChildren.ToList();
        var detachedItems = new List<MwiChildStateItem>();
        foreach (MwiChild detachedChild in detachedChildren)
        {
          if (!MwiWindow.NotSaveableChildContent.Contains(detachedChild.Content.GetType()))
          {
            var attachableWindow = detachedChild.ParentAttachableWindow;
            if (attachableWindow != null)
              detachedItems.Add(new MwiChildStateItem
              {
                Left = attachableWindow.Left,
                Top = attachableWindow.Top,
                ZIndex = -1,
                State = detachedChild.SaveState(),
                WindowsState = attachableWindow.WindowState,
                RestoreBounds = attachableWindow.RestoreBounds,
                Width = attachableWindow.ActualWidth,
                Height = attachableWindow.ActualHeight
              });
          }
        }

        // Appending saved states keeps charts that were unloaded, or never loaded, in the saved
        // layout.
        lock (_childStates)
          if (_childStates.ContainsKey(id))
            items.AddRange(_childStates[id].ToList());

        return new MwiWindowState
        {
          ChildStates = items,
          DetachedChildStates = detachedItems,
          TileType = window.TileType,
          ScreenResolution = window.GetCurrentScreenSize
        };
      }
      return new MwiWindowState();
    }

    public List<string> GetChartSymbolsInUse()
    {
      var res = new List<string>();
      if (_disp.CheckAccess())
      {
        res.AddRange(InnerGetChartSymbolsInUse());
      }
      else
      {
        // Invoke is synchronous, so res is filled before it is returned.
        _disp.Invoke(new Action(() => res.AddRange(InnerGetChartSymbolsInUse())));
      }
      return res.ToList();
    }

    /// <summary>
    /// Combines symbols from saved chart states with those of live ucChart children in every tab,
    /// with duplicates removed.
    /// </summary>
    private IEnumerable<string> InnerGetChartSymbolsInUse()
    {
      var res = new List<string>();
      lock (_childStates)
      {
        res.AddRange(_childStates.SelectMany(p => p.Value.Select(q => q.State.ContentState).Where(s => s is ChartWorkspace).Select(j => ((ChartWorkspace)j).Selection.Symbol)));
      }
      lock (_tabs)
      {
        var selectedTabsChartSymbols = _tabs
          .Select(p => p.Content)
          .Where(p => p is MwiWindow)
          .SelectMany(p => ((MwiWindow)p).Children)
          .Where(p => p.Content is ucChart)
          .Select(p => ((ucChart)p.Content).SourceSelection.Symbol)
          .ToList();
        res.AddRange(selectedTabsChartSymbols);
      }
      return res.Distinct();
    }

    /// <summary>
    /// Touches only saved chart states. If either flag is set, settings are copied into each
    /// existing template. Otherwise every chart gets the same cloned template instance.
    /// </summary>
    public void ApplyNewTemplateForCharts(ChartTemplate template, bool doNotApplyIndicators, bool doNotApplyObjects)
    {
      var clone = template.Clone();
      lock (_childStates)
      foreach (var childState in this._childStates.Values.SelectMany((List<MwiChildStateItem> list) => list))
      {
        if (childState.State != null && childState.State.ContentState != null)
        {
          var chartWorkspace = childState.State.ContentState as ChartWorkspace;
          if (chartWorkspace != null)
          {
            if (doNotApplyIndicators || doNotApplyObjects)
            {
              chartWorkspace.Template.CopySettingsFrom(clone);
            }
            else
            {
              chartWorkspace.Template = clone;
            }
          }
        }
      }
    }

    #endregion  // Public methods

    #region Private methods

    /// <summary>
    /// Runs on the thread pool and marshals each UI change to the dispatcher. Ready is reported
    /// false at the start and true on every exit path.
    /// </summary>
    private void LoadWorkspaceOneAtTime(Guid tab)
    {
      ThreadPool.QueueUserWorkItem(state =>
      {
        RaiseReadyStateEvent(false);

        var newSelection = _tabs.FirstOrDefault(p => p.ID == tab);

        // Waits 300 ms only when the open tab count has reached WspCount, the same threshold that
        // enables unloading.
        if (Core.GlobalCore.GeneralSettingsManager.WspCount <= _tabs.Count)
          Thread.Sleep(300);  //waiting animation of tab control

        // Reselecting the current tab, or switching from no tab to an unknown ID, does nothing
        // more.
        if (newSelection == _selectedTab)
        {
          RaiseReadyStateEvent(true);
          return;
        }
        var oldWsp = _selectedTab;
        _selectedTab = newSelection;

        List<MwiChildStateItem> children = null;
        var hasChildren = false;
        if (newSelection != null)
          lock (_childStates)
            hasChildren = _childStates.TryGetValue(newSelection.ID, out children);
        if (hasChildren)
        {
          _disp.Invoke(DispatcherPriority.Send, new Action(() => (newSelection).IsUnloaded = false));

          lock (_processingList)
          {
            if (_processingList.Contains(tab))
            {
              RaiseReadyStateEvent(true);
              return;
            }

            _processingList.Add(tab);
          }
          MwiWindow window = null;
          _disp.Invoke(new Action(() => window = newSelection.Content as MwiWindow));

          if (window == null)
          {
            RaiseReadyStateEvent(true);
            return;
          }

          var children2 = children;
          // Sorting on the boolean puts non-maximized children first (false before true), so
          // maximized windows are created last and stay on top.
          if (children2.Any(x => x.State.IsMaxminized))
          {
            lock (_childStates)
              children2.Sort((a, b) => a.State.IsMaxminized.CompareTo(b.State.IsMaxminized));
          }

          // Children are loaded one per dispatcher call with a pause between them. For example, 12
          // children take at least 12 × 300 ms = 3.6 s, and 5 children take at least 250 ms.
          if (children2.Count >= 10)
          {
            foreach (var item in children2)
            {
              _disp.Invoke(DispatcherPriority.Send, new Action(() => window.LoadChildren(new List<MwiChildStateItem>() { item })));

              Thread.Sleep(300);  //allowing load base UI, while not processed, charts
            }
          }
          else
          {
            foreach (var item in children2)
            {
              _disp.Invoke(DispatcherPriority.Send, new Action(() => window.LoadChildren(new List<MwiChildStateItem>() { item })));

              Thread.Sleep(50);  //allowing load base UI, while not processed, charts
            }
          }

          if (!_firstTimeLoaded.Contains(newSelection.ID))
          {
            _firstTimeLoaded.Add(newSelection.ID);
            if (NeedScrollAdjusting != null)
              NeedScrollAdjusting(this, EventArgs.Empty);
          }
          // After a short pause, the saved states are dropped because the windows now exist.
          // Unloading the tab later adds fresh states.
          Thread.Sleep(300);
          lock (_childStates)
            _childStates.Remove(newSelection.ID);
        }

        lock (_processingList)
        {
          _processingList.Remove(tab);
        }

        // The previous tab is queued for unloading with a timestamp. SecureUnloadWorkspace waits
        // 15 seconds from that time.
        if (oldWsp != null && !_unloadingQueue.Contains(oldWsp))
        {
          oldWsp.AddedToUnload = DateTime.Now;
          _unloadingQueue.Add(oldWsp);
        }

        RaiseReadyStateEvent(true);
      });
    }

    /// <summary>
    /// Loads eager children synchronously on the calling thread. When the last entry of
    /// AttachedMinChildren is the child just loaded, that child is minimized through
    /// Minimize(true).
    /// </summary>
    private void FirstLoad(CloseableTabItem tab, List<MwiChildStateItem> childList)
    {
      var window = tab.Content as MwiWindow;
      if (window == null) return;

      var childs = childList.ToList();
      if (childs.Any(x => x.State.IsMaxminized))
      {
        childs.Sort((a, b) => a.State.IsMaxminized.CompareTo(b.State.IsMaxminized));
      }
      foreach (var child in childs)
      {
        window.LoadChildren(new List<MwiChildStateItem> { child });
        var childIns = window.AttachedMinChildren.LastOrDefault();
        if (childIns != null && childIns.Id == child.State.Id) childIns.Minimize(true);
      }
    }

    /// <summary>
    /// Returns 0 without unloading while the tab count is below WspCount. Otherwise it returns the
    /// number of tabs still holding saved states.
    /// </summary>
    public int SecureUnloadWorkspace()
    {
      if (Core.GlobalCore.GeneralSettingsManager.WspCount > _tabs.Count)
        return 0;

      foreach (var tab in _unloadingQueue.ToList())
      {
        if ((tab == null) || (!_tabs.Contains(tab))) continue;

        // A tab must have waited 15 seconds in the queue, and must not be loading, before it is
        // taken off the queue.
        if ((DateTime.Now - tab.AddedToUnload).TotalSeconds < 15)
          continue;

        lock (_processingList)
        {
          if (_processingList.Contains(tab.ID)) continue;
        }

        _unloadingQueue.Remove(tab);
        // A dequeued tab that has become the selected one again is dropped from the queue without
        // being unloaded.
        if (tab != _selectedTab)
        {
          _disp.Invoke(DispatcherPriority.Normal, new Action(() => tab.IsUnloaded = true));
          var window = tab.Content as MwiWindow;
          if (window != null && !window.IsExpertWorkspace)
          {
            // Only docked charts whose NeedUpdate() returns false are unloaded. Expert workspaces
            // and windowed children are left open.
            var toRemove = window.Children.ToList().Where(p => !p.IsWindowed && p.Content is ucChart && !((ucChart)p.Content).NeedUpdate()).ToList();
            lock (_childStates)
            {
              if (!_childStates.ContainsKey(tab.ID))
                _childStates.Add(tab.ID, new List<MwiChildStateItem>());
              foreach (var child in toRemove)
                _childStates[tab.ID].Add(new MwiChildStateItem
                {
                  Left = Canvas.GetLeft(child),
                  Top = Canvas.GetTop(child),
                  ZIndex = Panel.GetZIndex(child),
                  State = child.SaveState()
                });
            }

            // The states are saved before the windows are closed, so the next selection can
            // rebuild them.
            foreach (var child in toRemove.ToList())
              child.Close(false);
          }
        }
      }

      lock (_childStates)
        return _childStates.Count;
    }

    private void SecureRemoveWorkspace(CloseableTabItem tab)
    {
      if (tab == null) return;
      var window = tab.Content as MwiWindow;
      if (window != null)
      {
        var children = window.Children.ToList();
        foreach (var child in children)
          child.Close(false);
      }
    }

    private void RaiseReadyStateEvent(bool state)
    {
      if (ReadyStateEvent != null)
        ReadyStateEvent(this, new EventArgs<bool>(state));

      // Both the start and the end of a switch reset the 10-second quiet period that
      // UnloadTimeOnElapsed waits for.
      _lastSwitchingTime = DateTime.Now;
    }

    #endregion  // Private methods

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;
      if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion INotifyPropertyChanged

    /// <summary>
    /// Reports no symbols as watched and ignores every quote.
    /// </summary>
    public bool IsSymbolWatching(string symbol)
    {
      return false; // not interested
    }

    public void OnQuote(QuoteData quote)
    {
      return;
    }
  }
}
