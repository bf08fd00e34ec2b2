/*
 * Routes the chart control's menu and toolbar commands to chart actions, dialogs and trading
 * windows. Most handlers hand a fixed study or arrow type to AddLineStudyOnChart or AddArrow.
 * Others open dialogs, place trade windows at the last right-click price, or adjust zoom and
 * scroll on the StockChartX control. Template loading and chart refresh ask before stopping an
 * attached ATS system and only then change the chart. Linking and removing drawings tell user
 * drawings apart from system lines by their key prefixes and suffixes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Cloud;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.MwiWindows;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Windows;
using ModulusFE;
using ModulusFE.APR;
using ModulusFE.CalendarControl;
using ModulusFE.EventArgs;
using ModulusFE.LineStudies;
using Microsoft.Win32;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using NDepend.Path;
using NLog;
using Application = System.Windows.Application;
using DateTime = System.DateTime;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using MessageBox = System.Windows.MessageBox;
using Process = System.Diagnostics.Process;
using Bitmap = System.Drawing.Bitmap;
using RotateFlipType = System.Drawing.RotateFlipType;
using Indicator = ModulusFE.Indicators.Indicator;

namespace LORRIRIA.Chart
{
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        /// <summary>
        /// Downloads a template from the cloud by ID and parses it through the default template
        /// manager. An empty download returns null instead of being parsed, so callers must handle
        /// a null template.
        /// </summary>
        private ChartTemplate LoadCloudTemplate(CloudItemViewModel template)
        {
            var item = new CloudDescriptor { ID = template.ID, ItemType = ItemType.Template };
            byte[] buffer = _core.CloudItemsManager.DownloadCloudItem(item);

            if (buffer.Length == 0)
                return null;

            return _core.DefaultTemplateManager.LoadChartTemplate(buffer);
        }

        /// <summary>
        /// Lets the user pick a template file from the chart template directory and apply it.
        /// Closing the dialog, failing to parse the file or getting a null template all end the
        /// command without touching the chart. The ATS check runs before applying, so a refused
        /// confirmation leaves both the template and the running system as they were.
        /// </summary>
        private void LoadTemplateExecute(object obj)
        {
            var openFileDialog = new OpenFileDialog { InitialDirectory = Core.ChartTemplateDirectory.ToString(), Filter = "Templates|*" + Core.TemplateExtension };

            // ShowDialog returns a nullable bool, and only an explicit true goes on to loading.
            if (!openFileDialog.ShowDialog(_core.MainWindow).Value)
                return;

            ChartTemplate template = null;
            try
            {
                ITemplateInfo templateInfo = Core.GlobalCore.DefaultTemplateManager.GetTemplateInfoByFile(openFileDialog.FileName.ToAbsoluteFilePath(), true);
                template = _core.DefaultTemplateManager.GetTemplate(templateInfo);
            }
            catch (Exception ex)
            {
                _logger.ErrorException(string.Empty, ex);
                MessageBoxHelper.ShowError("Failed to apply template", "Error:");
                return;
            }

            if (template == null)
            {
                MessageBoxHelper.ShowError("Failed to apply template", "Error:");
                return;
            }

            // If the new template needs confirmation and the user agrees, the ATS system is
            // stopped and removed before the template is applied; if the user declines, the method
            // returns here.
            if (DoesChangeTemplateRequiresUserConfirmation(template))
            {
                if (AtsConfirmation())
                    StopAndRemoveATSSystem();
                else
                    return;
            }

            // Both false arguments are passed through to ApplyChartTemplate as they stand.
            ApplyChartTemplate(template, false, false);
        }

        /// <summary>
        /// Sends this chart's drawings to every chart: the predicate accepts any chart.
        /// </summary>
        private void LinkAllObjectExecute(object obj)
        {
            Func<ucChart, bool> predicate = chart => true;
            LinkObjectsExecute(predicate);
        }

        /// <summary>
        /// Sends drawings only to charts whose timeframe, converted to a TimeSpan, is strictly
        /// longer than this chart's. Charts with the same timeframe fail both this test and the
        /// lower-timeframe test.
        /// </summary>
        private void LinkAllObjectHigherTFExecute(object obj)
        {
            TimeSpan timeframe = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
            // The comparison uses TimeSpan values, so charts with different periodicity units
            // compare by duration. For example, a 60-minute chart counts as higher than a
            // 15-minute chart.
            Func<ucChart, bool> predicate = chart => Interfaces.Converters.TimeFrameToTimeSpan(chart.Periodicity, chart.Interval) > timeframe;
            LinkObjectsExecute(predicate);
        }

        private void LinkAllObjectLowerTFExecute(object obj)
        {
            TimeSpan timeframe = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
            Func<ucChart, bool> predicate = chart => Interfaces.Converters.TimeFrameToTimeSpan(chart.Periodicity, chart.Interval) < timeframe;
            LinkObjectsExecute(predicate);
        }

        /// <summary>
        /// Serializes this chart's drawings together with anchor details for the current timeframe,
        /// then hands the bytes and the chart filter to the main window to pass to other charts.
        /// </summary>
        private void LinkObjectsExecute(Func<ucChart, bool> predicate)
        {
            TimeSpan timeFrame = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);

            // Only studies whose IsAnchored is false get an anchor-details tag.
            var anchoredDrawings = StockChartX.LineStudiesCollection.Where(study => !study.IsAnchored).ToList();
            foreach (LineStudy lineStudy in anchoredDrawings)
            {
                var anchorDetails = new AnchorDetails();
                anchorDetails.ObtainDetailsFrom(StockChartX, lineStudy, timeFrame);
                // The tag is written before SaveLineStudies so that the serialized bytes carry the
                // anchor details for each study.
                lineStudy.SaveableTags[LinkObjectTagKey] = anchorDetails.FormattedDetails;
            }

            byte[] objects = StockChartX.SaveLineStudies(timeFrame);
            // The temporary tags are removed once serialized, so the drawings on this chart don't
            // keep them.
            anchoredDrawings.ForEach(study => study.SaveableTags.Remove(LinkObjectTagKey));

            _core.MainWindow.PropagateLinkObjects(this, objects, predicate);
        }

        /// <summary>
        /// The six trade commands below share one pattern: convert the chart symbol to broker
        /// format, and only when that yields a non-empty symbol open a trade window with the given
        /// order type and side. Each uses the price recorded at the last right-click.
        /// </summary>
        private void EntryStopSellCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Stop, EOrderSide.Sell, symbol, _lastRightClickPrice);
            }
        }

        private void EntryLimitSellCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Limit, EOrderSide.Sell, symbol, _lastRightClickPrice);
            }
        }

        private void MarketSellCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market, EOrderSide.Sell, symbol, _lastRightClickPrice);
            }
        }

        private void EntryStopBuyCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Stop, EOrderSide.Buy, symbol, _lastRightClickPrice);
            }
        }

        private void EntryLimitBuyCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Limit, EOrderSide.Buy, symbol, _lastRightClickPrice);
            }
        }

        private void MarketBuyCommand_Execute(object obj)
        {
            string symbol = Core.GlobalCore.SymbolToBrokerFormat(Symbol);
            if (!string.IsNullOrEmpty(symbol))
            {
                Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market, EOrderSide.Buy, symbol, _lastRightClickPrice);
            }
        }

        /// <summary>
        /// The handlers below each add one line study type through the shared AddLineStudyOnChart.
        /// </summary>
        private void AddHeadAndShoulder_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.HeadAndShoulder);
        }

        private void AddElliottWave_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.ElliottWave);
        }

        private void AddTrianglePattern_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.TrianglePattern);
        }

        private void AddXABCD_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.ExtendedABCD);
        }

        private void AddABCDETools_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.ABCDE);
        }

        private void Add12345Tools_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Tweezer12345);
        }

        /// <summary>
        /// Opens the news window modally, owned by the main window.
        /// </summary>
        private void NewsAlert_Execute(object o)
        {
            var wndNews = new wndNews();
            wndNews.Owner = _core.MainWindow;
            wndNews.ShowDialog();
        }

        /// <summary>
        /// Enabled only when the core exists, news items are present and news checking is on.
        /// </summary>
        private bool NewsAlert_CanExecute(object o)
        {
            if (_core == null)
                return false;

            return _core.NewsManager.News.Count > 0 && _core.NewsManager.CheckNews;
        }

        /// <summary>
        /// Saves the chart to a local file. The suggested name is the chart title with slashes and
        /// backslashes replaced by underscores, so the title cannot add folder levels to the path.
        /// </summary>
        private void SaveChart_Execute(object o)
        {
            var dialog = new SaveFileDialog
                             {
                                 InitialDirectory = Core.ChartsDirectory,
                                 Filter = "Charts|*" + Core.ChartExtenstion,
                                 FileName = GetChartTitle().Replace('\\', '_').Replace('/', '_')
                             };
            if (!dialog.ShowDialog(_core.MainWindow).Value)
                return;

            ChartSaveItem item = SaveChart();
            Result saveChart = _core.SaveChart(item, dialog.FileName);
            // Result is tested as a bool here, and its Error text is shown when the save fails.
            if (!saveChart)
                MessageBox.Show("Failed to save chart: " + saveChart.Error);
        }

        /// <summary>
        /// Uploads the chart to the cloud under a user-chosen name. It refreshes the list of saved
        /// charts, refuses when the count equals 20, asks before overwriting a same-named chart,
        /// then serializes and uploads. Serialization and upload errors get separate messages.
        /// </summary>
        private void SaveChartToCloudExecute(object o)
        {
            var cloudItemDescriptor = new CloudDescriptor { ItemType = ItemType.Chart, Extension = "icx" };
            int items;

            // Load charts
            using (new BusyIndicator(true))
            {
                // The descriptor list is refreshed first, so the count check and the
                // duplicate-name search below both use the current server list.
                _core.CloudItemsManager.UpdateCloudItemsList(cloudItemDescriptor);
                items = _core.CloudItemsManager.CloudDescriptors.Count;
            }

            // The check is for equality with 20, so it depends on the refreshed list never holding
            // more than 20 charts.
            if (items == 20)
            {
                MessageBox.Show(
                "You are currently allowed to save up to 20 charts on the cloud server.", "Warning",
                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // set initial name for chart
            var wndSetName = new wndSetName(GetChartTitle().Replace('\\', '_').Replace('/', '_'));
            if (wndSetName.ShowDialog() != true)
                return;

            // The name comes from the dialog's text box as typed, while the suggested name had its
            // slashes replaced.
            string chartName = wndSetName.txtName.Text;

            // search for already saved chart
            CloudDescriptor foundDescriptor = _core.CloudItemsManager.CloudDescriptors.FirstOrDefault(x => x.Name.Equals(chartName, StringComparison.InvariantCulture));

            // chart already saved - confirm overwriting
            if (foundDescriptor != null)
            {
                // Name matching uses invariant-culture, case-sensitive comparison, so "EURUSD" and
                // "eurusd" count as different charts and no overwrite question is asked.
                if (MessageBox.Show($"Chart with same name '{foundDescriptor.Name}' already exist, do you want to replace it?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            cloudItemDescriptor.Name = chartName;
            TaskResult result = null;
            bool serializationFailed = false;
            using (new BusyIndicator(true))
            {
                ChartSaveItem item = SaveChart();
                // A null save item or an empty serialized string both count as a serialization
                // failure; the upload is attempted only with a non-empty buffer.
                var base64Chart = item != null ? _core.SaveChart(item) : string.Empty;

                if (!string.IsNullOrEmpty(base64Chart))
                {
                    cloudItemDescriptor.Buffer = base64Chart;
                    result = _core.CloudItemsManager.UploadCloudItem(cloudItemDescriptor);
                }
                else
                {
                    serializationFailed = true;
                }
            }

            // serialization - show error
            if (serializationFailed)
            {
                MessageBox.Show("Failed to serialize chart.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // error
            if (result == null || !result.Status)
            {
                // When no TaskResult exists, a generic message is shown; otherwise the server's
                // error text is shown.
                MessageBox.Show(result != null ? result.ErrorMessage : "Failed to upload Chart on server.",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // success
            MessageBox.Show($"Chart '{cloudItemDescriptor.Name}' uploaded.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Adds the free upward auto ABCD study.
        /// </summary>
        private void UpAutoAbcdTool_Execute(object o)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.AutoAbcdUpFree);
        }

        /// <summary>
        /// The tool is disabled in an expert workspace. Otherwise it is enabled only while the
        /// chart reports the auto ABCD up tool as active.
        /// </summary>
        private bool UpAutoAbcdTool_CanExecute(object sender)
        {
            if (ParentWindow?.MwiParent != null && ParentWindow.MwiParent.IsExpertWorkspace)
                return false;

            return StockChartX.AutoABCDUpIsActive();
        }

        private void AutoTrendlineUpTool_Execute(object o)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.AutoTrendlineUpTool);
        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        private bool IsUpAutoTool()
        {
            return false;
        }

        private void ChartSettings_Execute(object sender)
        {
            OpenChartSetting();
        }

        private void CompareSymbols_Execute(object sender)
        {
            ShowCompareWindow();
        }

        private void IndicatorsManager_Execute(object sender)
        {
            ShowIndicatorsPropertyWindow(null);
        }

        private void ATSDeployCommand_Execute(object sender)
        {
            ATSDeployWindow();
        }

        private void AddCircle_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Circle);
        }

        private void AddAbcdTool_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.ABCD);
        }

        /// <summary>
        /// Reloading requires a loaded chart and the user's ATS confirmation. The ATS system is
        /// stopped and removed before the reload, so the system is never left running against
        /// reloaded data.
        /// </summary>
        private void Refresh_Execute(object sender)
        {
            if (!IsChartLoaded) return;
            if (!AtsConfirmation()) return;
            StopAndRemoveATSSystem();
            ReloadChart();
        }

        /// <summary>
        /// Opens a properties window for the selected objects. The first selected line study gets
        /// its tracked-properties window and drawing properties, and ends the whole loop. A
        /// selected indicator is matched by name to a managed indicator, either directly or through
        /// one of its twins. The window is then opened for the chart indicator that carries the
        /// managed indicator's name.
        /// </summary>
        private void ShowProperties_Execute(object sender)
        {
            foreach (var drawing in StockChartX.SelectedObjectsCollection)
            {
                var lineStudy = drawing as LineStudy;
                if (lineStudy != null)
                {
                    ShowTrackedProperitesWindowForLineStudy(lineStudy);
                    SetDrawingsProperties();
                    // This break leaves the outer loop, so at most one line study window opens.
                    break;
                }

                var selectedIndicator = drawing as Indicator;
                if (selectedIndicator != null)
                {
                    foreach (var ind in _indManager.Indicators)
                    {
                        // Matching through twins means selecting a twin still opens the properties
                        // of its managing indicator.
                        if (ind.Twins.Any(twin => twin.Name.Equals(selectedIndicator.Name)) ||
                            ind.Name.Equals(selectedIndicator.Name))
                        {
                            var indicator = StockChartX.IndicatorsCollection.FirstOrDefault(p => p.Name.Equals(ind.Name));
                            if (indicator != null)
                            {
                                ShowIndicatorsPropertyWindow(indicator);
                                // This break leaves only the inner loop; later selected objects
                                // are still processed.
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void AddFreeHandDraw_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FreeHand);
        }

        private void AddHLine_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.HBar);
        }

        private void AddParallelLine_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.ParallelLine);
        }

        private void AddTrendLine_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Trendline);
        }

        private void AddTrendAngle_Execute(object o)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.TrendAngle);
        }

        private void AddKingsCrown_Execute(object o)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.KingsCrownA);
        }

        private void AddVLine_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.VBar);
        }

        private void AddFiboArc_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboArc);
        }

        private void AddFiboChannel_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboChannel);
        }

        private void AddFiboExpansion_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboExpansion);
        }

        private void AddFiboFan_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboFan);
        }

        private void AddFiboRetracement_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboRet);
        }

        private void AddLORRIRIAFiboRetracement_Execute(object obj)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.LORRIRIAFiboRetracement);
        }

        private void AddFiboTimeZone_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.FiboTZ);
        }

        /// <summary>
        /// Zooms in by about half the visible records, but never below 8 visible records. For
        /// example, 20 visible gives x = 10 and zooms by 10. With 12 visible, x = 6 would leave 6,
        /// which is below 8, so it zooms by 12 - 8 = 4.
        /// </summary>
        private void ZoomIn_Execute(object sender)
        {
           int visibleSpan = StockChartX.VisibleRecordCount;
            // With fewer than 9 records visible, nothing zooms. If the last scroll record lies
            // past the data, it is pulled back by half the overshoot: last 110 with 100 records
            // moves it back by 5.
            if (visibleSpan<9)
            {
                int lastScrollRecord = StockChartX.LastScrollRecord;
                if (lastScrollRecord>StockChartX.RecordCount)
                {
                    StockChartX.LastScrollRecord-=(lastScrollRecord - StockChartX.RecordCount) / 2;
                }
                return;
            }
            // Any drawing in progress is cancelled before the zoom changes the visible range.
            StockChartX.CancelDrawing();
            int x = visibleSpan / 2;
            StockChartX.ZoomIn(visibleSpan-x < 8 ? visibleSpan-8:x);
        }

        /// <summary>
        /// Zooms out by the current visible span, capped so the result does not exceed
        /// MaxVisibleRecords, then restores the scroll position.
        /// </summary>
        private void ZoomOut_Execute(object sender)
        {
            // The span is measured as the distance between the last scroll record and the first
            // visible record.
            int visibleSpan = Math.Abs(StockChartX.LastScrollRecord - StockChartX.FirstVisibleRecord);
            if (visibleSpan >= StockChartX.MaxVisibleRecords)
                return;
            // The last scroll record is saved because ZoomOut can move the view, and it is
            // restored at the end.
            int savedLastScrollRecord = StockChartX.LastScrollRecord;
            // If doubling the span would reach the maximum, the step is cut to the remaining room.
            // For example, max 500 and span 300 gives 500 - 600 <= 0, so the zoom step becomes
            // 200.
            if (StockChartX.MaxVisibleRecords-visibleSpan*2<=0)
            {
                visibleSpan = StockChartX.MaxVisibleRecords - visibleSpan;
            }
            StockChartX.CancelDrawing();
            StockChartX.ZoomOut(visibleSpan);
            // When the zoomed view touches the start of the data, or ends exactly at the last
            // record, and the saved position lay within the data, the end of the view is
            // recomputed from the first visible record instead of restoring the saved position.
            if (StockChartX.RecordCount - StockChartX.FirstVisibleRecord - StockChartX.MaxVisibleRecords == 0 || StockChartX.FirstVisibleRecord == 0)
            {
                if (savedLastScrollRecord<=StockChartX.RecordCount)
                {
                    StockChartX.LastScrollRecord = StockChartX.FirstVisibleRecord + StockChartX.VisibleRecordCount; 
                    return;   
                }
            }
            StockChartX.LastScrollRecord = savedLastScrollRecord;
        }

        /// <summary>
        /// Cancels any drawing in progress, then resets the zoom.
        /// </summary>
        private void ResetZoom_Execute(object sender)
        {
            StockChartX.CancelDrawing();
            StockChartX.ResetZoom();
        }

        /// <summary>
        /// Removes the selected indicator if there is one. Otherwise it removes the selected user
        /// drawings, or all user drawings when none are selected. An auto support group gets its
        /// own single-line deletion, and drawings that hold trades need confirmation. The removal
        /// is recorded for undo before the objects are deleted.
        /// </summary>
        private void RemoveAllDrawings_Execute(object sender)
        {
            // if there is indiator removes indicator
            var indicator = GetCurrentSelectedIndicator();
            if (indicator != null)
            {
                RemoveIndicator(indicator);
                return;
            }

            List <LineStudy> studies =
                StockChartX.SelectedObjectsCollection.OfType<LineStudy>().Where(study => IsUserDrawing(study.Key, false)).ToList();

            // Selected lines that are not user drawings, such as order or alert lines, with no user
            // drawing selected, block the command. Without this check, the fallback below would wipe all drawings.
            if (StockChartX.SelectedObjectsCollection.OfType<LineStudy>().Any(study => !IsUserDrawing(study.Key, false)) &&
                studies.Count == 0) return;

            // A single selected study that is a horizontal group is handled by
            // DeleteAutoSupportIndividualLine instead of being removed as a whole.
            if (studies.Count == 1)
            {
                LineStudy study = studies.First();
                if (study is IHorizontalGroup)
                {
                    DeleteAutoSupportIndividualLine();
                    return;
                }
            }
            // The fallback selection passes true to IsUserDrawing, while the selected-study filter
            // above passed false.
            if (studies.Count == 0)
                studies = StockChartX.LineStudiesCollection.Where(study => IsUserDrawing(study.Key, true)).ToList();

            // AllowedRemoveForMatrix can cancel the whole removal before any confirmation or undo
            // tracking.
            if (!AllowedRemoveForMatrix(studies)) return;
            if (LineStudiesContainTrades(studies))
            {
                // Only an explicit Yes continues; No and Cancel both keep the drawings.
                if (MessageBox.Show(Core.GlobalCore.MainWindow, "Smart Fibo drawing contain trades, do you want to remove it?", "Smart Fibo", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            // The undo record is taken before RemoveObject, while the studies are still on the
            // chart.
            TrackUndoRedoRemove(studies);
            foreach (LineStudy study in studies)
            {
                StockChartX.RemoveObject(study);
            }
            // Refreshes the auto support/resistance tool buttons after the drawing set has
            // changed.
            UpdateAutoSRPToolsButtonState();
        }

        /// <summary>
        /// Returns true when the key starts with none of the system prefixes (orders, pending
        /// orders, alerts, predefined values, economic markers, encapsulation, timeframe overlay
        /// and indicator-generated lines) and ends with neither the ATS arrow suffix nor the
        /// day-break suffix. Any matching prefix or suffix marks the key as a system line, never a
        /// user drawing.
        /// </summary>
        private static bool IsUserDrawing(string Key, bool includesAutoABCD)
        {
            if (includesAutoABCD)
            {
            return
                !Key.StartsWith(OrdersLineKeyPrefix) && !Key.StartsWith(PendingOrdersLineKeyPrefix) &&
                !Key.StartsWith(AlertsLineKeyPrefix) && !Key.StartsWith(PredefinedValuesLineKeyPrefix) &&
                !Key.StartsWith(EconomicMarkerKeyPrefix) && !Key.StartsWith("Encapsulation_") &&
                !Key.StartsWith(TimeframeOverlayBuilder.KeyPrefix) &&
                !Key.StartsWith("EncapsulationIndicator_") &&
                !Key.StartsWith("FractalsIndicator_") &&
                !Key.StartsWith("HeikinAshiIndicator_") &&
                !Key.StartsWith("PaintAtTime_") &&
                !Key.EndsWith(AtsArrowSufix) &&
                !Key.EndsWith(DayBreakSuffix) && !Key.StartsWith("IndicatroHorisontalLine");
            }

            return
                !Key.StartsWith(OrdersLineKeyPrefix) && !Key.StartsWith(PendingOrdersLineKeyPrefix) &&
                !Key.StartsWith(AlertsLineKeyPrefix) && !Key.StartsWith(PredefinedValuesLineKeyPrefix) &&
                !Key.StartsWith(EconomicMarkerKeyPrefix) && !Key.StartsWith("Encapsulation_") &&
                !Key.StartsWith(TimeframeOverlayBuilder.KeyPrefix) &&
                !Key.StartsWith("EncapsulationIndicator_") &&
                !Key.StartsWith("FractalsIndicator_") &&
                !Key.StartsWith("HeikinAshiIndicator_") &&
                !Key.StartsWith("PaintAtTime_") &&
                !Key.EndsWith(AtsArrowSufix) &&
                !Key.EndsWith(DayBreakSuffix) && !Key.StartsWith("IndicatroHorisontalLine");
        }

        private void DrawText_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Text);
        }

        /// <summary>
        /// The arrow and marker handlers below each pass one art tool type to AddArrow.
        /// </summary>
        private void AddArrowBuy_Execute(object sender)
        {
            AddArrow(ArtToolType.ATBuyArrow);
        }

        private void AddArrowDn_Execute(object sender)
        {
            AddArrow(ArtToolType.ATDownArrow);
        }

        private void AddArrowHold_Execute(object sender)
        {
            AddArrow(ArtToolType.ATHoldArrow);
        }

        private void AddAArrowExecute(object o)
        {
            AddArrow(ArtToolType.ATAMarker);
        }

        private void AddBArrowExecute(object o)
        {
            AddArrow(ArtToolType.ATBMarker); 
        }

        private void AddCArrowExecute(object o)
        {
            AddArrow(ArtToolType.ATCMarker);
        }

        private void AddDArrowExecute(object o)
        {
            AddArrow(ArtToolType.ATDMarker);
        }

        private void AddArrowLf_Execute(object sender)
        {
            AddArrow(ArtToolType.ATLeftArrow);
        }

        private void AddArrowRg_Execute(object sender)
        {
            AddArrow(ArtToolType.ATRightArrow);
        }

        private void AddArrowSell_Execute(object sender)
        {
            AddArrow(ArtToolType.ATSellArrow);
        }

        private void AddArrowUp_Execute(object sender)
        {
            AddArrow(ArtToolType.ATUpArrow);
        }

        /// <summary>
        /// Has an empty body, so running the command changes nothing.
        /// </summary>
        private void Pointer_Execute(object sender)
        {

        }

        /// <summary>
        /// Prints a snapshot of the chart. The image is turned into a GDI+ bitmap and rotated 90
        /// degrees when the control is wider than tall, then re-encoded as BMP and printed with a
        /// 30-unit margin. Cancelling the print dialog ends the command.
        /// </summary>
        private void Print_Execute(object sender)
        {
            var pd = new PrintDialog();
            try
            {
                bool? showDialog = pd.ShowDialog();
                if (showDialog == null || !showDialog.Value)
                    return;
            }
            catch (Exception ex)
            {
                // An exception from the dialog is reported with its message.
                MessageBox.Show("Try a different printer: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            Image bmp = StockChartX.GetImage();


            Bitmap bitmap = BitmapSourceToBitmap((BitmapSource)bmp.Source);
            // A landscape-shaped chart is rotated so it fits a portrait page.
            if (ActualHeight < ActualWidth)
                bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

            var toPrint = new Bitmap(bitmap);

            
            using (var ms = new MemoryStream())
            {
                var bi = new BitmapImage();

                toPrint.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                bi.BeginInit();
                // Saving left the stream position at the end, so it is rewound before the
                // BitmapImage reads it.
                ms.Seek(0, SeekOrigin.Begin);
                bi.StreamSource = ms;
                bi.EndInit();
                // The print job is created inside the using block, while the memory stream the
                // image reads from is still open.
                pd.PrintVisual(new Image { Source = bi, Margin = new Thickness(30) }, "Chart Image");
            }
        }

        /// <summary>
        /// Converts a WPF BitmapSource to a GDI+ Bitmap by encoding it as a single BMP frame into
        /// memory and decoding that.
        /// </summary>
        private Bitmap BitmapSourceToBitmap(BitmapSource bitmapsource)
        {
            Bitmap bitmap;
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // GDI+ expects the stream to remain open for the Bitmap's lifetime, so a copy that
                // does not depend on the stream is returned.
                using (var streamBitmap = new Bitmap(outStream))
                    bitmap = new Bitmap(streamBitmap);
            }
            return bitmap;
        }

        /// <summary>
        /// Opens an ATS window in the main window, passing null.
        /// </summary>
        private void AutoTrading_Execute(object sender)
        {
            _core.MainWindow.AddATSWindow(null);
        }

        /// <summary>
        /// Opens the alert manager modally. It gets the indicator and object alert containers, a
        /// context from CreateContext and the global alert history, so alerts of both kinds can be
        /// managed from one window.
        /// </summary>
        private void Alarm_Execute(object sender)
        {
            IAlertContainer[] containers = {
                                               _indicatorAlertContainer, _objectAlertContainer
                                           };
            var wndManageAlerts = new wndManageAlerts(CreateContext(), containers, Core.GlobalCore.AlertManager.AlertHistory) {Owner = Core.GlobalCore.MainWindow};
            wndManageAlerts.ShowDialog();
        }

        /// <summary>
        /// Adds a rectangle study, like the other drawing commands.
        /// </summary>
        private void AddRectangle_Execute(object sender)
        {
            AddLineStudyOnChart(LineStudy.StudyTypeEnum.Rectangle);
        }
    }
}
