/*
 * Edits one ChartTemplate in a dialog and previews each change on an embedded StockChartX filled
 * with generated sample bars. The parameterless constructor edits the template manager's user
 * custom template and hides Apply, while the other constructor edits the object returned by Clone
 * on the passed template and shows Apply. Assigning SelectedTemplate goes through
 * OnPropertyChanged, which moves the template PropertyChanged subscription from the old template
 * to the new one and redraws. Every redraw goes through UpdateChart, which does nothing until
 * StockChartX_OnLoaded has filled the chart and set _chartLoaded. Window_Closing removes the event
 * subscriptions and disposes the chart and the property grids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ModulusFE;
using ModulusFE.DS.Random;
using LORRIRIA.MVVM;
using NLog;

namespace LORRIRIA.Chart
{
    public partial class wndChartSettings : Window, INotifyPropertyChanged
    {
        public const ChartTemplateItems SettingsLevel = ChartTemplateItems.Settings;

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set only after InitChart has filled the preview; until then UpdateChart returns at once,
        /// so template changes made in the constructors draw nothing.
        /// </summary>
        private bool _chartLoaded;
        private AppColorsViewModel _appColorsViewModel;
        private PriceStyleSettingsViewModel _priceStyleSettingsVM;
        private ChartTemplate _selectedTemplate;
        /// <summary>
        /// The template replaced by the last SelectedTemplate assignment, kept so OnPropertyChanged
        /// can remove the change handler from it.
        /// </summary>
        private ChartTemplate _previousSelectedTemplate;
        private bool _isGlobalSettings;
        private bool _isApplyVisible;

        public AppColorsViewModel AppColorsViewModel
        {
            get { return _appColorsViewModel; }
            set
            {
                if (Equals(value, _appColorsViewModel))
                {
                    return;
                }
                _appColorsViewModel = value;
                OnPropertyChanged("AppColorsViewModel");
            }
        }

        public PriceStyleSettingsViewModel PriceStyleSettingsVM
        {
            get { return _priceStyleSettingsVM; }
            set
            {
                if (Equals(value, _priceStyleSettingsVM))
                {
                    return;
                }
                _priceStyleSettingsVM = value;
                OnPropertyChanged("PriceStyleSettingsVM");
            }
        }

        public ChartTemplate SelectedTemplate
        {
            get { return _selectedTemplate; }
            set
            {
                if (Equals(value, _selectedTemplate))
                {
                    return;
                }
                // Must be recorded before the new value is stored, because OnPropertyChanged reads
                // it to unsubscribe the old template.
                _previousSelectedTemplate = _selectedTemplate;
                _selectedTemplate = value;
                OnPropertyChanged("SelectedTemplate");
            }
        }

        public bool IsGlobalSettings
        {
            get { return _isGlobalSettings; }
            set
            {
                if (value == _isGlobalSettings)
                {
                    return;
                }
                _isGlobalSettings = value;
                OnPropertyChanged("IsGlobalSettings");
            }
        }

        public bool IsApplyVisible
        {
            get { return _isApplyVisible; }
            set
            {
                if (value == _isApplyVisible)
                {
                    return;
                }
                _isApplyVisible = value;
                OnPropertyChanged("IsApplyVisible");
            }
        }

        private readonly DsRandom _gen = new DsRandom();
        private readonly string _symbol = "ACME";

        public wndChartSettings()
        {
            InitializeComponent();

            IsGlobalSettings = true;
            IsApplyVisible = false;

            // This assignment already subscribes to the template's changes; the UpdateChart call
            // it triggers does nothing because the chart is not loaded yet.
            SelectedTemplate = Core.GlobalCore.DefaultTemplateManager.GetUserCustomTemplate();
            // Built after SelectedTemplate is set and before InitItemsSource, which binds the tool
            // list to this view model's Items.
            AppColorsViewModel = new AppColorsViewModel(SelectedTemplate);

            InitItemsSource();
        }

        public wndChartSettings(ChartTemplate template)
        {
            InitializeComponent();

            IsGlobalSettings = false;
            IsApplyVisible = true;

            // The dialog edits and saves the object returned by Clone rather than the template
            // argument itself.
            SelectedTemplate = template.Clone();
            AppColorsViewModel = new AppColorsViewModel(SelectedTemplate);

            InitItemsSource();
        }

        private void InitItemsSource()
        {
            StockChartX.CustomIndicatorNeedsData += StockChartX_OnCustomIndicatorNeedsData;
            // The handler is removed again in Window_Closing.
            Tools.ItemsSource = AppColorsViewModel.Items;

            // Groups the colour items in the list's default view by their Group property.
            var colorCV = (CollectionView)CollectionViewSource.GetDefaultView(Tools.ItemsSource);
            if (colorCV.GroupDescriptions != null)
            {
                colorCV.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
            }

            // A template without price style settings gets a new instance, so the view model
            // always wraps a non-null object, and that object is stored on the template.
            if (SelectedTemplate.PriceStyleSettings == null)
            {
                SelectedTemplate.PriceStyleSettings = new PriceStyleSettings();
            }
            PriceStyleSettingsVM = new PriceStyleSettingsViewModel(SelectedTemplate.PriceStyleSettings);
        }

        /// <summary>
        /// Data is loaded before the flag is set and the template is applied last; reversing the
        /// order would make UpdateChart skip or style an empty chart.
        /// </summary>
        private void StockChartX_OnLoaded(object sender, RoutedEventArgs e)
        {
            InitChart();
            _chartLoaded = true;
            UpdateChart();
        }

        void StockChartX_OnChartLoaded(object sender, EventArgs e)
        {
            StockChartX.ScalePrecision = 3;
            StockChartX.Update();
        }

        /// <summary>
        /// Called when template property changed.
        /// </summary>
        private void ChartTemplateOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            UpdateChart();
        }

        /// <summary>
        /// Saves nothing here; it only closes the dialog with a true result.
        /// </summary>
        private void BtnApply_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnSaveGlobal_OnClick(object sender, RoutedEventArgs e)
        {
            Core.GlobalCore.DefaultTemplateManager.SetUserCustomTemplate(SelectedTemplate);
            DialogResult = true;
        }

        /// <summary>
        /// The two true arguments sit where wndManageTemplates passes its DoNotApplyIndicators and
        /// DoNotApplyObjects flags.
        /// </summary>
        private void BtnApplyAll_OnClick(object sender, RoutedEventArgs e)
        {
            Core.GlobalCore.DefaultTemplateManager.ApplyChartTemplateToAllChartsWithConfirmation(SelectedTemplate, true, true);
            Core.GlobalCore.DefaultTemplateManager.SetUserCustomTemplate(SelectedTemplate); //Save to aplly for user custom

            // Single throws if no template, or more than one, has this name.
            var userCustomTemplateInfo = Core.GlobalCore.DefaultTemplateManager.Templates.Single(info => info.Name == "UserCustomTemplate");

            wndNewChart.LastSelectedUserTemplate = userCustomTemplateInfo.Name;
            Core.GlobalCore.DefaultTemplateManager.SetDefault(userCustomTemplateInfo); //Sets new wsp chart template

            DialogResult = true;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void InitChart()
        {
            // Freeze and Melt bracket the rebuild so the chart is redrawn only once, by the Update
            // call at the end.
            StockChartX.Freeze();
            StockChartX.ClearAll();

            StockChartX.Symbol = _symbol;
            var chartPanel = StockChartX.AddChartPanel();
            StockChartX.AddOHLCSeries(StockChartX.Symbol, chartPanel.Index);

            var historyRsp = new List<ModulusFE.OMS.Interface.BarData>();

            // WaitOne has no timeout, so InitChart returns only after the history callback has run
            // and set the event.
            var ev = new System.Threading.ManualResetEvent(false);
            _gen.GetHistory(new ModulusFE.OMS.Interface.HistoryRequest()
            {
                BarCount = 100,
                BarSize = 1,
                Periodicity = ModulusFE.OMS.Interface.Periodicity.MINUTE,
                Symbol = StockChartX.Symbol
            }, (datas) =>
            {
                // Replaces the captured list; it is read only after WaitOne, when the callback has
                // finished.
                historyRsp = new List<ModulusFE.OMS.Interface.BarData>(datas);
                ev.Set();
            });
            ev.WaitOne();

            // Volume values are still appended below even though the series is hidden; the custom
            // indicator handler reads them.
            StockChartX.AddVolumeSeries(StockChartX.Symbol, chartPanel.Index).Visible = false;

            // Caps the bars at 1000; with the 100 bars requested above, all returned bars are
            // used.
            for (int i = 0; i < Math.Min(historyRsp.Count, 1000); i++)
            {
                var data = historyRsp[i];
                StockChartX.AppendOHLCValues(StockChartX.Symbol, data.TradeDate, data.OpenPrice, data.HighPrice, data.LowPrice, data.ClosePrice);
                StockChartX.AppendVolumeValue(StockChartX.Symbol, data.TradeDate, data.Volume);
            }

            StockChartX.CrossHairs = true;
            StockChartX.Melt();
            StockChartX.Update();
        }

        private void UpdateChart()
        {
            if (!_chartLoaded)
            {
                return;
            }

            // Reapplies only the settings level of the template to the preview chart; both null
            // arguments are passed for every redraw.
            SelectedTemplate.SetStockChartTemplate(ChartTemplateItems.Settings, StockChartX, null, null);
        }

        /// <summary>
        /// Fills custom indicators whose name contains "Volume " (with the trailing space) from the
        /// chart's volume series; any other indicator is left untouched.
        /// </summary>
        private void StockChartX_OnCustomIndicatorNeedsData(object sender, ModulusFE.StockChartX.CustomIndicatorNeedsDataEventArgs e)
        {
            if (e.Indicator.Name.Contains("Volume "))
            {
                try
                {
                    e.Values = StockChartX[SeriesTypeOHLC.Volume].AllValues.ToArray();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to set data for custom indicator: " + ex);
                    // On failure the indicator gets zeros, one for each slot of the Values array
                    // it arrived with.
                    var vals = new double?[e.Values.Length];
                    for (int i = 0; i < vals.Length; i++)
                    {
                        vals[i] = 0;
                    }

                    e.Values = vals;
                }
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StockChartX.CustomIndicatorNeedsData -= StockChartX_OnCustomIndicatorNeedsData;
            StockChartX.Cleanup();

            PropertyGridTab1.Dispose();
            PropertyGridTab2.Dispose();
            PropertyGridTab3.Dispose();

            // Unsubscribes the current template; earlier templates were already unsubscribed in
            // OnPropertyChanged.
            if (SelectedTemplate != null)
            {
                SelectedTemplate.PropertyChanged -= ChartTemplateOnPropertyChanged;
            }
        }

        private void WndChartSettings_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Forces layout first so ActualHeight and ActualWidth hold the measured size before
            // they are compared with the screen.
            UpdateLayout();
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)Left, (int)Top));
            // Windows nearly as tall as the working area are pinned 35 units below its top with 35
            // left below; e.g. an area 1040 high and a window 1000 high gives 1000 >= 970, so
            // Height becomes 970.
            if (ActualHeight >= screen.WorkingArea.Height - 70)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = screen.WorkingArea.Y + 35;
                Height = screen.WorkingArea.Height - 70;
            }
            // Wide windows get the same treatment horizontally, with a margin of 15 on each side,
            // so Width becomes the working width minus 30.
            if (ActualWidth >= screen.WorkingArea.Width - 30)
            {
                Left = (screen.Bounds.X + 15);
                Width = screen.WorkingArea.Width - 30;
            }
            UpdateLayout();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Only SelectedTemplate changes rewire the template change handler and redraw; other
            // properties just notify bindings.
            if (propertyName == "SelectedTemplate")
            {
                if (_previousSelectedTemplate != null)
                {
                    _previousSelectedTemplate.PropertyChanged -= ChartTemplateOnPropertyChanged;
                }
                SelectedTemplate.PropertyChanged += ChartTemplateOnPropertyChanged;
                UpdateChart();
            }

            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
