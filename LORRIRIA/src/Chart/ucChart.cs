/*
 * Part of the chart user control: command handlers that add, remove, copy and paste drawings and
 * images on StockChartX, plus zoom, scale reset, CSV export, news, alerts and matrix commands. It
 * also holds the bindable properties the view reads, each raising PropertyChanged only when its
 * value actually changes. Most CanExecute handlers first return false when the parent MWI window
 * is an expert workspace, and several also need IsChartLoaded, so editing is off in that mode and
 * before a chart loads. StartAndSetATSSystem unhooks the previous ATSSystem, hooks and starts the
 * new one, filters the order tables to the symbol and then adds its indicators on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using static LORRIRIA.Core;
using JetBrains.Annotations;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.MwiWindows;
using LORRIRIA.Windows;
using ModulusFE;
using ModulusFE.APR;
using ModulusFE.LineStudies;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using Panel = System.Windows.Controls.Panel;
using MessageBox = System.Windows.MessageBox;

namespace LORRIRIA.Chart
{
    public partial class ucChart : IQuoteSubscriber
    {

        #region Media Command
        #region AddImage
        /// <summary>
        /// Loads an image from a local file or a URL into memory and places it on the chart as a
        /// Custom_Image line study; every failure shows an error box and returns without adding
        /// anything.
        /// </summary>
        private void AddImage_Execute(object sender)
        {
            var wnd = new wndSelectImageSource();
            wnd.Owner = (Window)GlobalCore.MainWindow;
            var resWnd = wnd.ShowDialog();
            // A null result (dialog closed) and false (cancelled) both stop here.
            if (!resWnd.HasValue || resWnd.Value == false)
                return;

            byte[] imgData = null;

            var src = wnd.SelectedImageSource;
            // The extension test looks at the very end of the string, case-insensitively, so
            // "a.PNG" passes but a URL with a query string after the extension is rejected.
            if (!(src.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ||
                src.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                src.EndsWith(".bmp", StringComparison.InvariantCultureIgnoreCase) ||
                src.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show((Window)GlobalCore.MainWindow, "Wrong image format.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The source is dropped from the recent list before loading and re-added only after
            // success, so a failing source leaves the list and a working one moves to its end.
            if (GlobalCore.GeneralSettingsManager.LastUsedImgs.Contains(src))
                GlobalCore.GeneralSettingsManager.LastUsedImgs.Remove(src);

            // Any string that is not an existing file path is treated as a URL and downloaded.
            if (System.IO.File.Exists(src))
            {
                try
                {
                    imgData = System.IO.File.ReadAllBytes(src);
                    // A zero-length file is refused because there would be no image data to hand
                    // to SetSource.
                    if (imgData.Length == 0)
                    {
                        MessageBox.Show((Window)GlobalCore.MainWindow, "Can`t read image.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show((Window)GlobalCore.MainWindow, "Can`t read image. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                try
                {
                    // GetTempFileName creates an empty file; ".temp" is appended, so the download
                    // goes to a second, separate path next to it.
                    var tmp = Path.GetTempFileName() + ".temp";
                    using (WebClient client = new WebClient())
                    {
                        client.DownloadFile(src, tmp);
                    }
                    imgData = System.IO.File.ReadAllBytes(tmp);
                    if (imgData.Length == 0)
                    {
                        MessageBox.Show((Window)GlobalCore.MainWindow, "Can`t read downloaded image.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    // The downloaded copy is needed only until its bytes are in memory, so it is
                    // deleted right after reading.
                    if (System.IO.File.Exists(tmp))
                        System.IO.File.Delete(tmp);
                }
                catch (Exception)
                {
                  
                    MessageBox.Show((Window)GlobalCore.MainWindow, "Can`t download image. URL " + src + ".", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }

            try
            {
                (AddLineStudyOnChart(LineStudy.StudyTypeEnum.Custom_Image) as CustomImage).SetSource(imgData);
                if (!GlobalCore.GeneralSettingsManager.LastUsedImgs.Contains(src))
                    GlobalCore.GeneralSettingsManager.LastUsedImgs.Add(src);
            }
            catch (Exception ex)
            {
               MessageBox.Show((Window)GlobalCore.MainWindow, "Can`t add image. " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
               
            }
        }
        #endregion

        #endregion

        #region TrendLines Commands
        #region AddAndrewsPitchfork

        /// <summary>
        /// Starts drawing an Andrews pitchfork through the shared line-study entry point.
        /// </summary>
        private void AddAndrewsPitchfork_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Andrews_Pitchforks);
        }
        #endregion

        #region ZoomUserArea

        /// <summary>
        /// Switches the chart into area-zoom mode: any drawing in progress is cancelled and the
        /// crosshair and info box are turned off so the mouse drag selects a zoom area.
        /// </summary>
        private void ZoomUserArea_Execute(object sender)
        {
            StockChartX.CancelDrawing();
            IsCrosshairActive = false;
            IsInfoBoxActive = false;
            StockChartX.DisableZoomArea = false;
        }

        /// <summary>
        /// Once a zoom finishes, the previous drawing mode is resumed through ContinueDraw.
        /// </summary>
        private void StockChartXOnChartZoom(object sender, EventArgs eventArgs)
        {
            ContinueDraw();
        }
        #endregion

        #region ResetScale

        /// <summary>
        /// Resets the Y scale of every panel except those with DraggingLock set, which keep their
        /// scale.
        /// </summary>
        private void ResetScale_Execute(object sender)
        {
            foreach (var panel in StockChartX.PanelsCollection)
            {
                if (!panel.DraggingLock)
                    StockChartX.ResetYScale(panel.Index);
            }
        }
        #endregion

        #region ResetCursor

        /// <summary>
        /// Cancels any drawing in progress and returns the mouse to no view tool.
        /// </summary>
        private void ResetCursor_Executed(object sender)
        {
            StockChartX.CancelDrawing();
            ChangeViewTool(ViewTool.None);

        }
        #endregion

        #region Copy & Past

        private void CopyObject_Executed()
        {
            CopySelectedObject();

        }

        /// <summary>
        /// The stored mouse position is cleared first, so PastSelectedObject sees no position left
        /// from earlier pointer activity.
        /// </summary>
        private void PastObject_Executed()
        {
            _mousePosition = null;
            PastSelectedObject();
        }
        #endregion

        #endregion

        #region Common Commands

        #region ExportToCSV
        /// <summary>
        /// Builds CSV text from the chart's data on a thread-pool thread while a modal progress
        /// window is shown on the UI thread.
        /// </summary>
        private void ExportToCSV_Executed(object sender)
        {
            // create progress wnd and queue create csv task
            var wnd = new wndProgressWorker("Getting data from chart...");
            wnd.Owner = (Window)_core.MainWindow;

            // The work runs off the UI thread; the progress window is passed in so CSV building
            // and saving can report progress to it.
            ThreadPool.QueueUserWorkItem(p =>
            {
                // Slashes are replaced so the title can serve as a file name, e.g. "EUR/USD"
                // becomes "EUR_USD".
                var res = _core.SaveCSV(
                    GetCSVText(wnd),
                    GetChartTitle().Replace('\\', '_').Replace('/', '_'), wnd);
                
                // res converts to a bool for success and carries an Error text for the message.
                if (!res)
                {
                    MessageBox.Show("Failed to create Excel document: " + res.Error, "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                // Stop is called on both success and failure paths.
                wnd.Stop();
            });
       
            // ShowDialog is called after the work is queued, so the worker may already be running
            // when the window opens.
            wnd.ShowDialog();

        }

        #endregion
        #region Remove
        /// <summary>
        /// Removes every study in objects whose runtime type is exactly t (subclasses do not
        /// match), after the matrix check and, when trades are attached, user confirmation.
        /// </summary>
        private void RemoveLineStudyByType(Type t, List<LineStudy> objects)
        {
            var studies = objects
                .Where(study => study.GetType() == t)
                .ToList();

            // Nothing matched, so no undo entry and no prompt are produced.
            if (studies.Count == 0)
                return;

            if (!AllowedRemoveForMatrix(studies))
                return;

            // Only an explicit Yes continues; No and Cancel both keep the drawings.
            if (LineStudiesContainTrades(studies) &&
                MessageBox.Show((Window)GlobalCore.MainWindow,
                  "Smart Fibo drawing contain trades, do you want to remove it?", "Smart Fibo", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // The undo record is taken before removal, while the studies still exist on the chart.
            TrackUndoRedoRemove(studies);
            foreach (var el in studies)
                StockChartX.RemoveObject(el);
        }


        /// <summary>
        /// Removes every ArtTool of the given arrow type, with undo tracking but without the matrix
        /// check or trade confirmation used for other studies.
        /// </summary>
        private void RemoveArrowsType(ArtToolType arrow, List<LineStudy> objects)
        {
            var studies = objects
                .Where(p => p is ArtTool &&
                     ((ArtTool)p).Type == arrow)
                .ToList();

            if (studies.Count == 0)
                return;

            TrackUndoRedoRemove(studies);

            foreach (var el in studies)
                StockChartX.RemoveObject(el);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Enables the Properties command only when a line study or an indicator is selected; it
        /// also refreshes IsObjectSelected as a side effect each time WPF re-queries it.
        /// </summary>
        private bool ShowProperties_CanExecute(object sender)
        {
            CheckIsObjectSelected();
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;
            if (StockChartX != null && IsChartLoaded)
                return StockChartX.SelectedObjectsCollection.Exists(p => p is LineStudy || p is ModulusFE.Indicators.Indicator);

            return false;
        }

        /// <summary>
        /// Sets IsObjectSelected and SelectedObjectType from the first selected line study whose
        /// type is in _objectsForTemplateCastomizations, falling back to the drawing in progress.
        /// </summary>
        private void CheckIsObjectSelected()
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
            {
                IsObjectSelected = false;
                return;
            }

            if (StockChartX == null || !IsChartLoaded)
            {
                IsObjectSelected = false;
                return;
            }

            // Only study types listed in _objectsForTemplateCastomizations count; other selected
            // studies are ignored here.
            var selected = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy && _objectsForTemplateCastomizations.Contains(((LineStudy)p).StudyType)) as LineStudy;
            if (selected != null)
            {
                IsObjectSelected = true;
                SelectedObjectType = selected.StudyType;
            }
            else if (_currentDrawing != null && _objectsForTemplateCastomizations.Contains(_currentDrawing.StudyType))
            {
                IsObjectSelected = true;
                SelectedObjectType = _currentDrawing.StudyType;
            }
            else
            {
                // SelectedObjectType is not reset here, so it keeps the type from the last
                // positive match.
                IsObjectSelected = false;
            }
        }

        #endregion
        #region RemoveAllDrawings

        /// <summary>
        /// Enabled only when at least one study on the chart has a key that IsUserDrawing accepts.
        /// </summary>
        private bool RemoveAllDrawings_CanExecute(object sender)
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;

            if (StockChartX != null && IsChartLoaded)
                return StockChartX.LineStudiesCollection
                    .Any(study => IsUserDrawing(study.Key, true));

            return false;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Enabled when a line study is selected or GetCurrentSelectedIndicator returns an
        /// indicator.
        /// </summary>
        private bool RemoveDrawings_CanExecute(object sender)
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;

            if (StockChartX != null && IsChartLoaded)
            {
                var selectedIndicator = GetCurrentSelectedIndicator();
                return StockChartX.SelectedObjectsCollection.Exists(p => p is LineStudy) || selectedIndicator != null;
            }

            return false;
        }

        #endregion

        #endregion

        #region ArtToolTypeCommands

        /// <summary>
        /// Disables an art-tool command only while the ArcArrows_L tool is active and the command's
        /// parameter names the art tool already in use, e.g. the button for the current arrow is
        /// greyed out.
        /// </summary>
        private bool ArtTools_CanExecute(object sender)
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;
            var canExecute = true;
            if (sender == null) return canExecute;
            ArtToolType t;
            // The parameter's text is parsed case-insensitively; an unparsable parameter leaves
            // the command enabled.
            if (!Enum.TryParse(sender.ToString(), true, out t) ||
                _studyType != LineStudy.StudyTypeEnum.ArcArrows_L) return canExecute;

            if (t == _artTool)
                canExecute = false;
            return canExecute;
        }
        #endregion

        #region LineStudyTypeCommands
        /// <summary>
        /// Disables the command whose parameter type matches the drawing type that is currently
        /// active, so the tool already in use cannot be picked again; a null or non-Type parameter,
        /// or no active drawing, leaves it enabled.
        /// </summary>
        private bool LineStudy_CanExecute(object sender)
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;

            var canExecute = true;
            var t = sender as Type;
            if (t == null || _studyType == LineStudy.StudyTypeEnum.NoDrawing) return canExecute;
            // Each branch pairs a study class with its StudyTypeEnum value; a type missing from
            // this chain is never disabled.
            if (t == typeof(TrendLine) && _studyType == LineStudy.StudyTypeEnum.Trendline)
                canExecute = false;
            else if (t == typeof(HorizontalLine) && _studyType == LineStudy.StudyTypeEnum.Horizontal_Line)
                canExecute = false;
            else if (t == typeof(VerticalLine) && _studyType == LineStudy.StudyTypeEnum.Vertical_Line)
                canExecute = false;
            else if (t == typeof(ParallelLine) && _studyType == LineStudy.StudyTypeEnum.Parallel_Lines)
                canExecute = false;
            else if (t == typeof(Ellipse) && _studyType == LineStudy.StudyTypeEnum.Ellipse)
                canExecute = false;
            else if (t == typeof(Rectangle) && _studyType == LineStudy.StudyTypeEnum.Rectangle)
                canExecute = false;
            else if (t == typeof(FreeHandDraw) && _studyType == LineStudy.StudyTypeEnum.FreeHandDraw)
                canExecute = false;
            else if (t == typeof(ABCDTools) && _studyType == LineStudy.StudyTypeEnum.ABCD)
                canExecute = false;
            else if (t == typeof(FibonacciArcs) && _studyType == LineStudy.StudyTypeEnum.FibonacciArcs)
                canExecute = false;
            else if (t == typeof(FibonacciChannel) && _studyType == LineStudy.StudyTypeEnum.FibonacciChannel)
                canExecute = false;
            else if (t == typeof(FibonacciExpansion) && _studyType == LineStudy.StudyTypeEnum.FibonacciExpansion)
                canExecute = false;
            else if (t == typeof(FibonacciFan) && _studyType == LineStudy.StudyTypeEnum.FibonacciFan)
                canExecute = false;
            else if (t == typeof(FibonacciRetracements) && _studyType == LineStudy.StudyTypeEnum.FibonacciRetrace)
                canExecute = false;
            else if (t == typeof(FibonacciRetracementsLORRIRIA) && _studyType == LineStudy.StudyTypeEnum.FibonacciRetraceLORRIRIA)
                canExecute = false;
            else if (t == typeof(FibonacciTimeZones) && _studyType == LineStudy.StudyTypeEnum.FibonacciTimeZones)
                canExecute = false;
            else if (t == typeof(TrendAngle) && _studyType == LineStudy.StudyTypeEnum.TrendAngle)
                canExecute = false;
            else if (t == typeof(HeadAndShoulders) && _studyType == LineStudy.StudyTypeEnum.HeadAndShoulders)
                canExecute = false;
            else if (t == typeof(KingsCrown) && _studyType == LineStudy.StudyTypeEnum.KingsCrown)
                canExecute = false;
            else if (t == typeof(ElliottWave) && _studyType == LineStudy.StudyTypeEnum.ElliottWave)
                canExecute = false;
            else if (t == typeof(TrianglePattern) && _studyType == LineStudy.StudyTypeEnum.TrianglePattern)
                canExecute = false;
            else if (t == typeof(XABCD) && _studyType == LineStudy.StudyTypeEnum.XABCD)
                canExecute = false;
            return canExecute;
        }
        #endregion

        #region WeeklyMarketSummaryCommand

        /// <summary>
        /// Holding left Ctrl when the command runs opens the messaging-disable window instead of
        /// the news window.
        /// </summary>
        private void News_Execute(object sender)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                var wnd1 = new wndDisableMessaging
                {
                    Owner = (Window)_core.MainWindow
                };
                wnd1.ShowDialog();
                return;
            }

            var wnd = new wndNews
            {
                Owner = (Window)_core.MainWindow
            };
            wnd.ShowDialog();

        }
        #endregion
        #region Model

        /// <summary>
        /// Moves a toolbar from one tray to another and places it after the existing ones: band is
        /// the highest band in the target and BandIndex is one past the highest BandIndex across
        /// all its toolbars.
        /// </summary>
        private static void MoveToolbar(ToolBar toolBar, ToolBarTray from, ToolBarTray to)
        {
            from.ToolBars.Remove(toolBar);
            int band =0;
            int bandIndex = 0;
            // With bands 0 and 1 and BandIndex values 0 and 2 in the target, the toolbar gets band
            // 1 and BandIndex 3; an empty target gives band 0, index 0.
            if (to.ToolBars.Count > 0)
            {
                band = to.ToolBars.Max(bar => bar.Band);
                bandIndex = to.ToolBars.Max(bar => bar.BandIndex) + 1;
            }
            toolBar.Band = band;
            toolBar.BandIndex = bandIndex;
            // NaN width and height let WPF size the toolbar to its content in the new tray instead
            // of keeping the old tray's size.
            toolBar.Width = double.NaN;
            toolBar.Height = double.NaN;
            to.ToolBars.Add(toolBar);
        }

        #endregion
        #region PriceAlert command
        /// <summary>
        /// Create alert from current right click position;
        /// </summary>
        private void CreatePriceAlert_Execute(object o)
        {
            // The alert is created with no indicator and the price under the last right click.
            var alert = _indicatorAlertContainer
                .CreateAndAddAlert(null, RightClickPrice);

            // A null result means no alert was created, so there is nothing to start.
            if (alert != null)
                alert.Start();
        }

        #endregion

        #region IndicatorAlert command
        /// <summary>
        /// Needs at least one indicator on the chart, since an indicator alert has nothing to watch
        /// otherwise.
        /// </summary>
        private bool CreateIndicatorAlert_CanExecute(object o)
        {
            if (ParentWindow != null &&
                ParentWindow.MwiParent != null &&
                ParentWindow.MwiParent.IsExpertWorkspace)
                return false;
            return _indManager.Indicators.Count > 0;
        }

        private void CreateIndicatorAlert_Execute(object obj)
        {
            // The series the menu was opened on is preselected in the dialog.
            var alert = _indicatorAlertContainer.CreateAndAddAlert(GetCurrentSelectedIndicator());

            // Starts the alert only when one was actually created.
            if (alert != null)
                alert.Start();
        }
        #endregion

        #region Alert command

        /// <summary>
        /// Enabled only in a regular workspace.
        /// </summary>
        private bool CanExecuteCommand(object obj)
        {
            return IsRegularWsp;
        }

        #endregion
        #region CompareSymbols command

        /// <summary>
        /// Symbol comparison is disabled for the MPD and SSL chart types.
        /// </summary>
        private bool CompareSymbols_CanExecute(object obj)
        {
            return SelectedChartType != EChartType.MPD && SelectedChartType != EChartType.SSL;
        }
        #endregion

        #region AddMatrix command

        
        private void AddMatrix_Execute(object sender)
        {
            ShowAddMatrixWindow();
        }

        private bool AddMatrix_CanExecute(object sender)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Accessors for the PreserveId attached property on any UIElement.
        /// </summary>
        public static void SetPreserveId(UIElement element, string value)
        {
            element.SetValue(PreserveIdProperty, value);
        }

        public static string GetPreserveId(UIElement element)
        {
            return (string)element.GetValue(PreserveIdProperty);
        }

        public event EventHandler<EventArgs> SelectionChanged;


        public event EventHandler OrdersDataNeeded;

        /// <summary>
        /// The most recently applied chart template, read from _templateSetter.
        /// </summary>
        private ChartTemplate LastTemplate
        {
            get { return _templateSetter.Template; }
        }

        #region IMwiChildContent

        #endregion

        #region atsSystemTab

        /// <summary>
        /// True when a selected or in-progress drawing is of a type that supports template
        /// customization; only CheckIsObjectSelected sets it.
        /// </summary>
        public bool IsObjectSelected
        {
            get { return _isObjectSelected; }
            private set
            {
                if (value == _isObjectSelected)
                    return;

                _isObjectSelected = value;
                OnPropertyChanged("IsObjectSelected");
            }
        }

        /// <summary>
        /// Meaningful only while IsObjectSelected is true.
        /// </summary>
        public LineStudy.StudyTypeEnum SelectedObjectType { get; private set; }

        #endregion

        #region ISymbolDataProvider

        public IndicatorsAlertsContainer IndicatorsAlertsContainer
        {
            get { return _indicatorAlertContainer; }
        }

        public ATSSystem AtsSystem
        {
            get
            {
                return _atsSystem;
            }
            private set
            {
                if (Equals(value, _atsSystem))
                    return;
                _atsSystem = value;
                OnPropertyChanged("AtsSystem");
            }
        }

        public ATSLaunchSettings AtsLaunchSettings { get; set; }

        /// <summary>
        /// The chart's Periodicity and Interval expressed as a TimeSpan.
        /// </summary>
        public TimeSpan TimeFrame
        {
            get { return Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval); }
        }

        public ReadOnlyCollection<IAlertContainer> AlertContainers { get; private set; }

        public bool ShowBarsOverlay { get; private set; }

        public Interfaces.EPeriodicity BarsOverlayPeriodicity { get; private set; }

        public int BarsOverlayInterval { get; private set; }

        public OverlayBarStyle BarsOverlayStyle { get; private set; }

        public bool IsChartLoaded { get; private set; }

        /// <summary>
        /// Shows or hides the orders area; when hidden its grid row shrinks to Auto, when shown it
        /// gets a fixed 170-unit height.
        /// </summary>
        public bool ShowOrdersTable
        {
            get { return _showOrdersTable; }
            set
            {
                if (_showOrdersTable == value)
                    return;
                _showOrdersTable = value;
                tbOpenedOrdHistoryOrd.Visibility = _showOrdersTable ? Visibility.Visible : Visibility.Collapsed;
                if (tbOpenedOrdHistoryOrd.Visibility == Visibility.Collapsed)
                {
                    rowOrders.Height = GridLength.Auto;
                }
                else
                {
                    rowOrders.Height = new GridLength(170);
                }
                OnPropertyChanged("ShowOrdersTable");
            }
        }

        /// <summary>
        /// Changing the flag re-applies marker visibility through ShowEventMarkersValidate before
        /// notifying bindings.
        /// </summary>
        public bool ShowEventsMarkers
        {
            get
            {
                return _showEventMarkers;
            }
            set
            {
                if (_showEventMarkers != value)
                {
                    _showEventMarkers = value;
                    ShowEventMarkersValidate();
                    OnPropertyChanged("ShowEventsMarkers");
                }
            }
        }

        public bool ShowHistoricalEventMarkers
        {
            get;
            set;
        }

        /// <summary>
        /// Only stores the filter and notifies; nothing here reapplies it to markers.
        /// </summary>
        public ECEventVolatilityFilter EventVolatilityFilter
        {
            get { return _eventVolatilityFilter; }
            set
            {
                if (_eventVolatilityFilter != value)
                {
                    _eventVolatilityFilter = value;
                    
                    OnPropertyChanged("EventVolatilityFilter");
                }
            }

            
        }

        /// <summary>
        /// Toggling pre/post-market data on a loaded chart requires a full reload, which the user
        /// may refuse.
        /// </summary>
        public bool ShowPrePostMarket
        {
            get
            {
                return _showPrePostMarket;
            }

            set
            {
                if (_showPrePostMarket == value)
                {
                    return;
                }

                // The old value is kept so it can be restored if the user declines a confirmation.
                var tmp = _showPrePostMarket;
                _showPrePostMarket = value;
                if (IsChartLoaded)
                {
                    // The confirmation and reload are deferred through the thread pool and then
                    // back to the dispatcher, so this setter returns and raises PropertyChanged
                    // before any dialog appears.
                    ThreadPool.QueueUserWorkItem(state =>
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Declining either the PowerFib or the ATS confirmation restores the
                            // old value and notifies again so bound controls flip back.
                            if (!PowerFibConfirmation() ||
                                !AtsConfirmation())
                            {
                                _showPrePostMarket = tmp;
                                OnPropertyChanged("ShowPrePostMarket");
                                return;
                            }

                            // Checked again because the chart may have been unloaded between the
                            // setter and this deferred call.
                            if (IsChartLoaded)
                            {
                                // Existing objects are removed before reloading with the same
                                // symbol, timeframe, bar count and gap settings but the new
                                // pre/post-market flag; selection and order-data events are then
                                // raised so listeners refresh.
                                RemoveObjectsWhenChartChanged(false);
                                LoadChart(Symbol, _selectedTimeFrame.Periodicity, _selectedTimeFrame.Interval, BarsAmount, IsGap, ShowPrePostMarket);

                                OnSelectionChanged();
                                OnOrdersDataNeeded();
                            }

                        }))
                        );
                }

                OnPropertyChanged("ShowPrePostMarket");
            }
        }

        /// <summary>
        /// Shows or hides the ucMSW spread panel to match the flag.
        /// </summary>
        public bool ShowSpreadInfo
        {
            get
            {
                return _showSpreadInfo;
            }
            set
            {
                if (_showSpreadInfo == value)
                    return;

                _showSpreadInfo = value;
                ucMSW.Visibility = _showSpreadInfo ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChanged("ShowSpreadInfo");
            }
        }


        public ChartCustomMenuVM CommandsVM
        {
            get { return _commandsVM; }
            set
            {
                if (Equals(value, _commandsVM))
                    return;
                _commandsVM = value;
                OnPropertyChanged("CommandsVM");
            }
        }

        /// <summary>
        /// Attaches an ATS system to this chart and starts it; the previous system's handlers are
        /// removed first so it no longer draws on or emails from this chart.
        /// </summary>
        public void StartAndSetATSSystem(ATSSystem ats)
        {

            if (AtsSystem != null)
            {
                AtsSystem.TradingAction -= AtsSystemOnTradingAction;
                AtsSystem.AddToPositionStateChanged -= AtsSystem_AddToPositionStateChanged;
                AtsSystem.CandleEncapsulation -= AtsSystem_CandleEncapsulation;
            }

            // The AtsSystem setter raises PropertyChanged only when the instance differs.
            AtsSystem = ats;

            AtsSystem.TradingAction += AtsSystemOnTradingAction;

            AtsSystem.AddToPositionStateChanged += AtsSystem_AddToPositionStateChanged;

            AtsSystem.CandleEncapsulation += AtsSystem_CandleEncapsulation;

            // Alert subscription happens before StartSystem.
            _core.SubscribeToAlerts(this);
            AtsSystem.StartSystem(this);
            // All order tables are filtered to this chart's symbol.
            ctrOrders.SymbolFilter(Symbol);
            ctlClosedOrders.SetSymbolFilter(Symbol);
            ctlPFActualOrders.SetSymbolFilter(Symbol);
            ctlPFHistoricalOrders.SetSymbolFilter(Symbol);
            ctlPendingOrders.SymbolFilter(Symbol);

            ShowATSLabel();
            // Indicator sync is queued on the dispatcher, so it runs after this method returns.
            BeginSyncATSIndicators();
        }

        /// <summary>
        /// Marks a bar with a dotted blue rectangle, or clears all such marks when given
        /// DateTime.MinValue; calls from other threads are re-posted to the UI thread.
        /// </summary>
        void AtsSystem_CandleEncapsulation(DateTime dateTime)
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action<DateTime>((time) =>
                {
                    AtsSystem_CandleEncapsulation(time);
                }), dateTime);
                return;
            }

            // DateTime.MinValue is the signal to remove every rectangle whose key ends with
            // DayBreakSuffix.
            if (dateTime == DateTime.MinValue)
            {
                foreach (var el in StockChartX.LineStudiesCollection.Where(p => p != null && p.Key != null && p.Key.EndsWith(DayBreakSuffix)).ToList())
                {
                    StockChartX.RemoveObject(el);
                }
                return;
            }

            // A fresh GUID plus the suffix gives each mark a unique key that the clearing branch
            // above can still find.
            var key = Guid.NewGuid() + DayBreakSuffix;
            var res = StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.Rectangle, key, LORRIRIA.Helpers.SolidColorBrushCache.GetBrush(Colors.Blue), 0);
            // The mark cannot be selected and is not saved with the chart.
            res.Selectable = false;
            res.IsSaveable = false;
            var emptyBarIndex = StockChartX.GetTimeStampIndex(dateTime);
            var high = StockChartX.GetValue(StockChartX.Symbol + ".high", emptyBarIndex);
            var low = StockChartX.GetValue(StockChartX.Symbol + ".low", emptyBarIndex);
            // Without both high and low for that bar there is no vertical extent, so no
            // coordinates are set.
            if (!high.HasValue || !low.HasValue)
            {
                return;
            }
            // The rectangle spans half a bar each side of the bar's centre and covers its full
            // range, e.g. bar index 10 gives X from 9.5 to 10.5 between its low and high.
            res.SetXYValues(emptyBarIndex - .5, high.Value, emptyBarIndex + .5, low.Value);

            res.StrokeType = LinePattern.Dot;
            res.StrokeThickness = 3.0;
            res.isLineStudyHidden = false;
            res.Paint();

        }

        /// <summary>
        /// Adds or removes a stealth-order horizontal line keyed by AtsName and SelectedSymbol
        /// joined with "_"; removal depends on producing the same key as the add.
        /// </summary>
        void AtsSystem_AddToPositionStateChanged(object sender, AddToPositionEventArgs e)
        {
            if (e.Add)
            {
                // The line is labelled "AP" and drawn at the event's price.
                AddOrderHorizontalLine(string.Format("{0}_{1}", e.AtsName, SelectedSymbol), e.Price, "AP", EHLineType.StealthOrder);
            }
            else
            {
                RemoveHorizontalLine(string.Format("{0}_{1}", e.AtsName, SelectedSymbol), EHLineType.StealthOrder);
            }
        }

        /// <summary>
        /// Emails a trading-action notice to the selected addresses, only when email is enabled and
        /// the open or close option matches the action.
        /// </summary>
        private void AtsSystemOnTradingAction(object sender, TradingActionEventArgs e)
        {
            if (!AtsLaunchSettings.UseEmail)
                return;

            // Only addresses marked selected are used; with none, no email is sent.
            var toEmails = AtsLaunchSettings.Emails.Where(model => model.IsSelected).Select(model => model.Email).ToList();

            if (toEmails.Count == 0)
                return;

            var sb = new StringBuilder();

            // Each order's text is followed by "; ", so two orders produce "A; B; ".
            foreach (var order in e.Orders)
            {
                sb.Append(order + "; ");
            }

            var subject = "ATS \"" + e.TradingSystemName + "\" notification";

            // IsOpen picks which of SendOnOpen or SendOnClose applies; if that flag is off,
            // nothing is sent.
            if (AtsLaunchSettings.SendOnOpen && e.IsOpen)
            {
                _atsEmailSender.SendEmail(toEmails, "Open: " + sb, subject);
            }else if (AtsLaunchSettings.SendOnClose && !e.IsOpen)
            {
                _atsEmailSender.SendEmail(toEmails, "Close: " + sb, subject);
            }
        }

        /// <summary>
        /// On the dispatcher, adds one chart indicator per indicator state of the ATS system and
        /// fills it with the system's computed lines, refreshing the chart once at the end.
        /// </summary>
        private void BeginSyncATSIndicators()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The system may have been removed before this queued work runs.
                if (AtsSystem == null)
                    return;

                
                // The lock guards _atsIndicatorsList while indicators are added.
                lock (_atsIndicatorsList)
                {
                    // ToList snapshots the system's indicators so the loop works on a fixed copy.
                    foreach (var indicatorState in AtsSystem.SystemIndicators.ToList())
                    {
                        // The series name is built from the system name; when the password is
                        // empty the indicator type is used in place of "Serie" in the name.
                        var indicatorSeriesName = "ATSLive_" + AtsSystem.Name + "_Serie";
                        if (string.IsNullOrEmpty(AtsSystem.Password) && string.IsNullOrEmpty(AtsSystem.Password))
                        {
                            indicatorSeriesName = "ATSLive_" + AtsSystem.Name + "_" + indicatorState.IndicatorType;
                        }

                        // A bare series argument of the script ("close") names the chart's own series ("EURUSD.close").
                        indicatorState.IndicatorParamStates = indicatorState.IndicatorParamStates.Select(p => new[] { TSHelper.Open, TSHelper.High, TSHelper.Low, TSHelper.Close, TSHelper.Volume }.Contains(p as string, StringComparer.OrdinalIgnoreCase) ? StockChartX.Symbol + "." + p : p).ToList();
                        // The adjusted parameters are passed with the application time zone to
                        // create the chart indicator.
                        var ind = _indManager.AddIndicator(indicatorState.IndicatorType, indicatorSeriesName, null, null, null, indicatorState.IndicatorParamStates, null, GlobalCore._appTimeZone, true);
                        // Each created indicator is recorded so the ATS-driven indicators can be
                        // tracked apart from the user's own.
                        _atsIndicatorsList.Add(ind);
                        // The chart is not redrawn per indicator; the single refresh below covers
                        // them all.
                        UpdateIndicatorSeries(indicatorState.Lines, ind.Name, false);
                    }
                    RefreshChartForce();
                }
            }));
        }

        #endregion

    }
}
