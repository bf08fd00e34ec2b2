/*
 * Lets the user overlay bars of a coarser timeframe on the chart, with their own style, and then
 * start, restyle or clear that overlay through the builder. The constructor offers only the
 * timeframes whose periodicity compares greater than the chart's. It preselects the running
 * timeframe, if there is one. The dialog edits a clone of the builder's bar style, so nothing
 * reaches the builder until Apply runs. Each command ends by setting DialogResult, which closes
 * the window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using JetBrains.Annotations;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;

using LORRIRIA.ColorPicker;

namespace LORRIRIA.Chart.TimeframeOverlay
{
  /// <summary>
  /// Interaction logic for wndAddOverlay.xaml
  /// </summary>
  public partial class wndAddOverlay : INotifyPropertyChanged
  {
    #region Data

    private readonly TimeframeOverlayBuilder _builder;
    private OverlayBarStyle _barStyle;
    private TFDescription _selectedTf;
    private bool _isRunning;

    #endregion

    #region Public Properties

    public ICommand Apply { get; set; }
    public ICommand Cancel { get; set; }
    public ICommand ClearChart { get; set; }

    public bool IsRunning
    {
      get { return _isRunning; }
      set
      {
        if (value == _isRunning) return;
        _isRunning = value;
        OnPropertyChanged("IsRunning");
      }
    }

    public ObservableCollection<TFDescription> AllowedTF { get; private set; }

    public TFDescription SelectedTF
    {
      get { return _selectedTf; }
      set
      {
        if (Equals(value, _selectedTf)) return;
        _selectedTf = value;
        OnPropertyChanged("SelectedTF");
      }
    }

    public OverlayBarStyle BarStyle
    {
      get { return _barStyle; }
      set
      {
        if (Equals(value, _barStyle)) return;
        _barStyle = value;
        OnPropertyChanged("BarStyle");
      }
    }

    #endregion

    #region Construct

    public wndAddOverlay(TimeframeOverlayBuilder builder, EPeriodicity chatPeriodicity)
    {
      _builder = builder;
      // The clone keeps color edits away from the builder's own style until Apply. It also lets
      // CanExecuteApply compare the edited style against UsedBarStyle.
      BarStyle = builder.UsedBarStyle.Clone();
      AllowedTF = new ObservableCollection<TFDescription>();
      // The list relies on the declared order of EPeriodicity. For a chart in Day, the Hour
      // entries and "1 Day" are skipped, leaving Week, Month and Year.
      if (chatPeriodicity < EPeriodicity.Hour)
      {
        AllowedTF.Add(new TFDescription(EPeriodicity.Hour, 1, "1 Hour"));
        AllowedTF.Add(new TFDescription(EPeriodicity.Hour, 2, "2 Hour"));
        AllowedTF.Add(new TFDescription(EPeriodicity.Hour, 4, "4 Hour"));
        AllowedTF.Add(new TFDescription(EPeriodicity.Hour, 8, "8 Hour"));
      }

      if (chatPeriodicity < EPeriodicity.Day)
        AllowedTF.Add(new TFDescription(EPeriodicity.Day, 1, "1 Day"));

      if (chatPeriodicity < EPeriodicity.Week)
        AllowedTF.Add(new TFDescription(EPeriodicity.Week, 1, "1 Week"));

      if (chatPeriodicity < EPeriodicity.Month)
        AllowedTF.Add(new TFDescription(EPeriodicity.Month, 1, "1 Month"));

      if (chatPeriodicity < EPeriodicity.Year)
        AllowedTF.Add(new TFDescription(EPeriodicity.Year, 1, "1 Year"));

      // If the running timeframe is not in the list, FirstOrDefault leaves SelectedTF null, and
      // Apply stays disabled until the user picks one.
      if (builder.IsStarted)
        SelectedTF = AllowedTF.FirstOrDefault(p => p.Interval == builder.UsedTF.Interval && p.Periodicity == builder.UsedTF.Periodicity);

      Cancel = new DelegateCommand(CancelExecute);
      ClearChart = new DelegateCommand(ClearChartExecute, (o) => _builder.IsStarted);
      Apply = new DelegateCommand(ApplyExecute, CanExecuteApply);

      // DataContext is set before InitializeComponent, so the bindings built from the XAML resolve
      // against this window.
      DataContext = this;
      InitializeComponent();
    }

    #endregion

    #region Impl

    /// <summary>
    /// Apply is disabled when nothing is selected. It is also disabled when the overlay is running
    /// with the same timeframe and an equal style, because applying would change nothing.
    /// </summary>
    private bool CanExecuteApply(object o)
    {
      if (SelectedTF == null)
        return false;

      if (!_builder.IsStarted)
        return true;

      var prev = AllowedTF.FirstOrDefault(p => p.Interval == _builder.UsedTF.Interval && p.Periodicity == _builder.UsedTF.Periodicity);

      if ((prev != null) && prev.Equals(SelectedTF) && BarStyle.Equals(_builder.UsedBarStyle))
        return false;

      return true;
    }

    private void ApplyExecute(object o)
    {
      if (SelectedTF == null)
        return;

      if (_builder.IsStarted)
      {
        var prev = AllowedTF.FirstOrDefault(p => p.Interval == _builder.UsedTF.Interval && p.Periodicity == _builder.UsedTF.Periodicity);
        // A null prev means the running timeframe is not among the offered ones, so the overlay is
        // cleared and restarted just as for a new timeframe.
        if (prev == null || !prev.Equals(SelectedTF))
        {
          _builder.StopAndClear();
          _builder.StartAndDraw(new TimeFrame{Periodicity = SelectedTF.Periodicity, Interval = SelectedTF.Interval }, BarStyle);
          AnalyticHelper.TrackFeature(EFeatureGroup.Charting, "ChartOverlay");
        }
        else
        {
          // With the timeframe unchanged, only the style is pushed, and the drawn bars are not
          // stopped or cleared.
          _builder.Restyle(BarStyle);
        }
      }
      else
      {
        _builder.StartAndDraw(new TimeFrame{Periodicity = SelectedTF.Periodicity, Interval = SelectedTF.Interval }, BarStyle);
        AnalyticHelper.TrackFeature(EFeatureGroup.Charting, "ChartOverlay");
      }

      DialogResult = true;
    }

    /// <summary>
    /// The command can run only while the builder is started, yet the check is repeated here before
    /// StopAndClear. The dialog closes with true either way.
    /// </summary>
    private void ClearChartExecute(object o)
    {
      if (_builder.IsStarted)
        _builder.StopAndClear();
      DialogResult = true;
    }

    private void CancelExecute(object o)
    {
      DialogResult = false;
    }

    #endregion

    #region INotifyPropertyChanged

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged(string propertyName)
    {
      System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    #endregion

    #region Event handler

    /// <summary>
    /// Each color handler changes the cloned style in place without calling the BarStyle setter, so
    /// no BarStyle change is raised. CanExecuteApply still reads the new colors.
    /// </summary>
    private void UpStrock_OnColorChanged(object sender, ColorChangedEventArgs args)
    {
      BarStyle.UpStrokeColor = args.Color;
    }

    private void UpFill_OnColorChanged(object sender, ColorChangedEventArgs args)
    {
      BarStyle.UpFillColor = args.Color;
    }

    private void DnStrock_OnColorChanged(object sender, ColorChangedEventArgs args)
    {
      BarStyle.DnStrokeColor = args.Color;
    }

    private void DnFill_OnColorChanged(object sender, ColorChangedEventArgs args)
    {
      BarStyle.DnFillColor = args.Color;
    }

    #endregion

  }
}
