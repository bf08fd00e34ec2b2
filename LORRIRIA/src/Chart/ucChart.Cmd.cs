/*
 * Wires up the chart control's commands and runs the template-related ones. The ICommand
 * properties store their commands and raise change notification, so bindings pick up commands that
 * InitializeCommands assigns after the view has bound. InitializeCommands creates every
 * DelegateCommand and pairs each with an execute handler and, for most of them, a can-execute
 * predicate. It then builds CommandsVM and attaches its Top and Left menu groups to the toolbar
 * layout state. The handlers save the current chart as a template to a local file or to the cloud,
 * load a cloud template, and open the bar overlay dialog. Both save paths build a ChartTemplate
 * the same way, and both store it in _template before they try to write it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using LORRIRIA.AttachedProperties;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.CustomMenu.ViewModels;
using LORRIRIA.Cloud;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.MVVM;
using LORRIRIA.PropertyGrid;
using NDepend.Path;
using LORRIRIA.Interfaces;
using System.Linq;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Helpers;
using LORRIRIA.DataManager;

namespace LORRIRIA.Chart
{
    public partial class ucChart
    {
        /// <summary>
        /// The setter is private, so only this class can replace the command. The equality check
        /// skips the notification when the same instance is assigned again. InitializeCommands
        /// gates this command with ShowProperties_CanExecute.
        /// </summary>
        public ICommand ShowPropertiesCommand
        {
            get { return _showPropertiesCommand; }
            private set
            {
                if (Equals(value, _showPropertiesCommand))
                    return;
                _showPropertiesCommand = value;
                OnPropertyChanged("ShowPropertiesCommand");
            }
        }

        /// <summary>
        /// The command is enabled only when both CanExecuteCommand and ResetCursor_CanReset allow
        /// it.
        /// </summary>
        public ICommand ResetCursorCommand
        {
            get { return _resetCursorCommand; }
            private set
            {
                if (Equals(value, _resetCursorCommand))
                    return;
                _resetCursorCommand = value;
                OnPropertyChanged("ResetCursorCommand");
            }
        }

        /// <summary>
        /// InitializeCommands gates this command with the general CanExecuteCommand predicate.
        /// </summary>
        public ICommand ExportToCSVCommand
        {
            get { return _exportToCSVCommand; }
            private set
            {
                if (Equals(value, _exportToCSVCommand))
                    return;
                _exportToCSVCommand = value;
                OnPropertyChanged("ExportToCSVCommand");
            }
        }

        /// <summary>
        /// This command is created without a can-execute predicate, unlike most of the chart
        /// commands.
        /// </summary>
        public ICommand NewsCommand
        {
            get { return _newsCommand; }
            private set
            {
                if (Equals(value, _newsCommand))
                    return;
                _newsCommand = value;
                OnPropertyChanged("NewsCommand");
            }
        }

        /// <summary>
        /// Unlike the properties above it, this setter is public. The command flips the wrap state
        /// of the ToolBar that is passed as its parameter.
        /// </summary>
        public ICommand WrapUnwrapCommand
        {
            get { return _wrapUnwrapCommand; }
            set
            {
                if (Equals(value, _wrapUnwrapCommand))
                    return;
                _wrapUnwrapCommand = value;
                OnPropertyChanged("WrapUnwrapCommand");
            }
        }

        /// <summary>
        /// The command is enabled only while RightClickPrice holds a value and CanExecuteCommand
        /// allows it.
        /// </summary>
        public ICommand CreatePriceAlertCommand
        {
            get { return _createPriceAlertCommand; }
            set
            {
                if (Equals(value, _createPriceAlertCommand))
                    return;
                _createPriceAlertCommand = value;
                OnPropertyChanged("CreatePriceAlertCommand");
            }
        }

        /// <summary>
        /// Enabled state comes from CreateIndicatorAlert_CanExecute alone.
        /// </summary>
        public ICommand CreateIndicatorAlertCommand
        {
            get { return _createIndicatorAlertCommand; }
            set
            {
                if (Equals(value, _createIndicatorAlertCommand))
                    return;
                _createIndicatorAlertCommand = value;
                OnPropertyChanged("CreateIndicatorAlertCommand");
            }
        }

        /// <summary>
        /// The property name is spelled "Pithfork", while its handler is
        /// AddAndrewsPitchfork_Execute. Bindings must use the property name exactly as spelled.
        /// </summary>
        public ICommand AddAndrewsPithforkCommand
        {
            get { return _addAndrewsPithforkCommand; }
            private set
            {
                if (Equals(value, _addAndrewsPithforkCommand))
                    return;
                _addAndrewsPithforkCommand = value;
                OnPropertyChanged("AddAndrewsPithforkCommand");
            }
        }

        /// <summary>
        /// This command forwards to _undoRedoManager and is re-queried through CanUndo, so it turns
        /// off when the undo history is empty.
        /// </summary>
        public ICommand UndoCommand
        {
            get { return _undoCommand; }
            set
            {
                if (Equals(value, _undoCommand))
                    return;
                _undoCommand = value;
                OnPropertyChanged("UndoCommand");
            }
        }

        /// <summary>
        /// Mirrors UndoCommand, using the manager's Redo and CanRedo.
        /// </summary>
        public ICommand RedoCommand
        {
            get { return _redoCommand; }
            set
            {
                if (Equals(value, _redoCommand))
                    return;
                _redoCommand = value;
                OnPropertyChanged("RedoCommand");
            }
        }

        /// <summary>
        /// This is one of six order-entry commands (market, entry limit and entry stop, for buy and
        /// sell). All six are created without a can-execute predicate.
        /// </summary>
        public ICommand MarketBuyCommand
        {
            get { return _marketBuyCommand; }
            set
            {
                if (Equals(value, _marketBuyCommand))
                    return;
                _marketBuyCommand = value;
                OnPropertyChanged("MarketBuyCommand");
            }
        }

        public ICommand EntryLimitBuyCommand
        {
            get { return _entryLimitBuyCommand; }
            set
            {
                if (Equals(value, _entryLimitBuyCommand))
                    return;
                _entryLimitBuyCommand = value;
                OnPropertyChanged("EntryLimitBuyCommand");
            }
        }

        public ICommand EntryStopBuyCommand
        {
            get { return _entryStopBuyCommand; }
            set
            {
                if (Equals(value, _entryStopBuyCommand))
                    return;
                _entryStopBuyCommand = value;
                OnPropertyChanged("EntryStopBuyCommand");
            }
        }

        public ICommand MarketSellCommand
        {
            get { return _marketSellCommand; }
            set
            {
                if (Equals(value, _marketSellCommand))
                    return;
                _marketSellCommand = value;
                OnPropertyChanged("MarketSellCommand");
            }
        }

        public ICommand EntryLimitSellCommand
        {
            get { return _entryLimitSellCommand; }
            set
            {
                if (Equals(value, _entryLimitSellCommand))
                    return;
                _entryLimitSellCommand = value;
                OnPropertyChanged("EntryLimitSellCommand");
            }
        }

        public ICommand EntryStopSellCommand
        {
            get { return _entryStopSellCommand; }
            set
            {
                if (Equals(value, _entryStopSellCommand))
                    return;
                _entryStopSellCommand = value;
                OnPropertyChanged("EntryStopSellCommand");
            }
        }

        /// <summary>
        /// This command and the higher- and lower-timeframe variants below share the
        /// CanExecuteCommand gate. Each has its own execute handler.
        /// </summary>
        public ICommand LinkAllObjectCommand
        {
            get { return _linkAllObjectCommand; }
            set
            {
                if (Equals(value, _linkAllObjectCommand))
                    return;
                _linkAllObjectCommand = value;
                OnPropertyChanged("LinkAllObjectCommand");
            }
        }

        public ICommand LinkAllObjectHigherTFCommand
        {
            get { return _linkAllObjectHigherTFCommand; }
            set
            {
                if (Equals(value, _linkAllObjectHigherTFCommand))
                    return;
                _linkAllObjectHigherTFCommand = value;
                OnPropertyChanged("LinkAllObjectHigherTFCommand");
            }
        }

        public ICommand LinkAllObjectLowerTFCommand
        {
            get { return _linkAllObjectLowerTFCommand; }
            set
            {
                if (Equals(value, _linkAllObjectLowerTFCommand))
                    return;
                _linkAllObjectLowerTFCommand = value;
                OnPropertyChanged("LinkAllObjectLowerTFCommand");
            }
        }

        /// <summary>
        /// The Load/Save Template pair works with local files. The Cloud pair further down works
        /// with the cloud item store.
        /// </summary>
        public ICommand LoadTemplateCommand
        {
            get { return _loadTemplateCommand; }
            set
            {
                if (Equals(value, _loadTemplateCommand))
                    return;
                _loadTemplateCommand = value;
                OnPropertyChanged("LoadTemplateCommand");
            }
        }

        /// <summary>
        /// Gated by AddMatrix_CanExecute rather than by the general predicate.
        /// </summary>
        public ICommand AddMatrixCommand
        {
            get { return _addMatrixCommand; }
            set
            {
                if (Equals(value, _addMatrixCommand))
                    return;
                _addMatrixCommand = value;
                OnPropertyChanged("AddMatrixCommand");
            }
        }

        public ICommand SaveTemplateCommand
        {
            get { return _saveTemplateCommand; }
            set
            {
                if (Equals(value, _saveTemplateCommand))
                    return;
                _saveTemplateCommand = value;
                OnPropertyChanged("SaveTemplateCommand");
            }
        }

        /// <summary>
        /// Runs SaveCloudTemplateExecute, which uploads the serialized template instead of writing
        /// a file.
        /// </summary>
        public ICommand SaveCloudTemplateCommand
        {
            get { return _saveCloudTemplateCommand; }
            set
            {
                if (Equals(value, _saveCloudTemplateCommand))
                    return;
                _saveCloudTemplateCommand = value;
                OnPropertyChanged("SaveCloudTemplateCommand");
            }
        }

        /// <summary>
        /// Runs LoadCloudTempateExecute (its name is spelled that way).
        /// </summary>
        public ICommand LoadCloudTemplateCommand
        {
            get { return _loadCloudTemplateCommand; }
            set
            {
                if (Equals(value, _loadCloudTemplateCommand))
                    return;
                _loadCloudTemplateCommand = value;
                OnPropertyChanged("LoadCloudTemplateCommand");
            }
        }

        /// <summary>
        /// Runs SaveChartToCloudExecute, gated by CanExecuteCommand.
        /// </summary>
        public ICommand SaveChartToCloudCommand
        {
            get { return _saveChartToCloudCommand; }
            set
            {
                if (Equals(value, _saveChartToCloudCommand))
                    return;
                _saveChartToCloudCommand = value;
                OnPropertyChanged("SaveChartToCloudCommand");
            }
        }

        /// <summary>
        /// Opens the timeframe overlay dialog through OverlayBarsExecute.
        /// </summary>
        public ICommand OverlayBarsCommand
        {
            get { return _overlayBarsCommand; }
            set
            {
                if (Equals(value, _overlayBarsCommand))
                    return;
                _overlayBarsCommand = value;
                OnPropertyChanged("OverlayBarsCommand");
            }
        }

        /// <summary>
        /// Assigns every command through its property, so each assignment raises change
        /// notification for properties that have a notifying setter. Handlers and predicates are
        /// shared widely: CanExecuteCommand is the general gate, LineStudy_CanExecute gates the
        /// drawing tools and ArtTools_CanExecute gates the arrow markers.
        /// </summary>
        private void InitializeCommands()
        {
            NewsAlertsCommand = new DelegateCommand(NewsAlert_Execute, NewsAlert_CanExecute);
            SaveChartCommand = new DelegateCommand(SaveChart_Execute, CanExecuteCommand);
            SaveChartToCloudCommand = new DelegateCommand(SaveChartToCloudExecute, CanExecuteCommand);
            UpAutoAbcdToolCommand = new DelegateCommand(UpAutoAbcdTool_Execute, UpAutoAbcdTool_CanExecute);
            // Drawing-tool commands from here down share LineStudy_CanExecute, so they enable and
            // disable together.
            AutoTrendlineUpToolCommand = new DelegateCommand(AutoTrendlineUpTool_Execute, LineStudy_CanExecute);
            RemoveAllDrawingsCommand = new DelegateCommand(RemoveAllDrawings_Execute, RemoveAllDrawings_CanExecute);
            // This command runs the same handler as RemoveAllDrawingsCommand. It is enabled by
            // RemoveDrawings_CanExecute instead of RemoveAllDrawings_CanExecute, so the two can
            // differ in whether they are available.
            DeleteKeyCommand = new DelegateCommand(RemoveAllDrawings_Execute, RemoveDrawings_CanExecute);
            AddCircleCommand = new DelegateCommand(AddCircle_Execute, LineStudy_CanExecute);
            AddAbcdToolCommand = new DelegateCommand(AddAbcdTool_Execute, LineStudy_CanExecute);
            RefreshChartCommand = new DelegateCommand(Refresh_Execute, CanExecuteCommand);
            AddFreeHandDrawCommand = new DelegateCommand(AddFreeHandDraw_Execute, LineStudy_CanExecute);
            AddHLineCommand = new DelegateCommand(AddHLine_Execute, LineStudy_CanExecute);
            AddParallelLineCommand = new DelegateCommand(AddParallelLine_Execute, LineStudy_CanExecute);
            AddTrendLineCommand = new DelegateCommand(AddTrendLine_Execute, LineStudy_CanExecute);
            AddTrendAngleCommand = new DelegateCommand(AddTrendAngle_Execute, LineStudy_CanExecute);
            AddAndrewsPithforkCommand = new DelegateCommand(AddAndrewsPitchfork_Execute, LineStudy_CanExecute);
            AddKingsCrownCommand = new DelegateCommand(AddKingsCrown_Execute, LineStudy_CanExecute);
            AddHeadAndShoulderCommand = new DelegateCommand(AddHeadAndShoulder_Execute, LineStudy_CanExecute);
            AddElliottWaveCommand = new DelegateCommand(AddElliottWave_Execute, LineStudy_CanExecute);
            AddTrianglePatternCommand = new DelegateCommand(AddTrianglePattern_Execute, LineStudy_CanExecute);
            AddXabcdCommand = new DelegateCommand(AddXABCD_Execute, LineStudy_CanExecute);
            AddAabcdeToolsCommand = new DelegateCommand(AddABCDETools_Execute, LineStudy_CanExecute);
            Add12345ToolsCommand = new DelegateCommand(Add12345Tools_Execute, LineStudy_CanExecute);
            AddVLineCommand = new DelegateCommand(AddVLine_Execute, LineStudy_CanExecute);
            AddRectangleCommand = new DelegateCommand(AddRectangle_Execute, LineStudy_CanExecute);
            AddImageCommand = new DelegateCommand(AddImage_Execute, LineStudy_CanExecute);
            AddFiboArcCommand = new DelegateCommand(AddFiboArc_Execute, LineStudy_CanExecute);
            AddFiboChannelCommand = new DelegateCommand(AddFiboChannel_Execute, LineStudy_CanExecute);
            AddFiboExpansionCommand = new DelegateCommand(AddFiboExpansion_Execute, LineStudy_CanExecute);
            AddFiboFanCommand = new DelegateCommand(AddFiboFan_Execute, LineStudy_CanExecute);
            AddFiboRetracementCommand = new DelegateCommand(AddFiboRetracement_Execute, LineStudy_CanExecute);
            AddLORRIRIAFiboRetracementCommand = new DelegateCommand(AddLORRIRIAFiboRetracement_Execute, LineStudy_CanExecute);
            AddFiboTimeZoneCommand = new DelegateCommand(AddFiboTimeZone_Execute, LineStudy_CanExecute);
            // The zoom and scale commands get no can-execute predicate. ZoomUserArea forwards its
            // parameter through a lambda.
            ZoomUserAreaCommand = new DelegateCommand(obj => ZoomUserArea_Execute(obj));
            ZoomInCommand = new DelegateCommand(ZoomIn_Execute);
            ZoomOutCommand = new DelegateCommand(ZoomOut_Execute);
            ResetZoomCommand = new DelegateCommand(ResetZoom_Execute);
            ResetScaleCommand = new DelegateCommand(ResetScale_Execute);
            // The arrow and lettered marker commands share ArtTools_CanExecute.
            AddArrowBuyCommand = new DelegateCommand(AddArrowBuy_Execute, ArtTools_CanExecute);
            AddArrowDnCommand = new DelegateCommand(AddArrowDn_Execute, ArtTools_CanExecute);
            AddArrowHoldCommand = new DelegateCommand(AddArrowHold_Execute, ArtTools_CanExecute);
            AddArrowACommand = new DelegateCommand(AddAArrowExecute, ArtTools_CanExecute);
            AddArrowBCommand = new DelegateCommand(AddBArrowExecute, ArtTools_CanExecute);
            AddArrowCCommand = new DelegateCommand(AddCArrowExecute, ArtTools_CanExecute);
            AddArrowDCommand = new DelegateCommand(AddDArrowExecute, ArtTools_CanExecute);
            LinkAllObjectCommand = new DelegateCommand(LinkAllObjectExecute, CanExecuteCommand);
            LinkAllObjectHigherTFCommand = new DelegateCommand(LinkAllObjectHigherTFExecute, CanExecuteCommand);
            LinkAllObjectLowerTFCommand = new DelegateCommand(LinkAllObjectLowerTFExecute, CanExecuteCommand);
            AddArrowLfCommand = new DelegateCommand(AddArrowLf_Execute, ArtTools_CanExecute);
            AddArrowRgCommand = new DelegateCommand(AddArrowRg_Execute, ArtTools_CanExecute);
            AddArrowSellCommand = new DelegateCommand(AddArrowSell_Execute, ArtTools_CanExecute);
            AddArrowUpCommand = new DelegateCommand(AddArrowUp_Execute, ArtTools_CanExecute);
            ChartSettingsCommand = new DelegateCommand(ChartSettings_Execute, CanExecuteCommand);
            IndicatorsManagerCommand = new DelegateCommand(IndicatorsManager_Execute, CanExecuteCommand);
            DrawTextCommand = new DelegateCommand(DrawText_Execute, CanExecuteCommand);
            PointerCommand = new DelegateCommand(Pointer_Execute, CanExecuteCommand);
            PrintCommand = new DelegateCommand(Print_Execute, CanExecuteCommand);
            AutoTradingCommand = new DelegateCommand(AutoTrading_Execute, CanExecuteCommand);
            AlarmCommand = new DelegateCommand(Alarm_Execute, CanExecuteCommand);
            ShowPropertiesCommand = new DelegateCommand(ShowProperties_Execute, ShowProperties_CanExecute);
            // Because && short-circuits, ResetCursor_CanReset is evaluated only when
            // CanExecuteCommand returns true.
            ResetCursorCommand = new DelegateCommand(ResetCursor_Executed, o => CanExecuteCommand(o) && ResetCursor_CanReset(o));
            ExportToCSVCommand = new DelegateCommand(ExportToCSV_Executed, CanExecuteCommand);
            NewsCommand = new DelegateCommand(News_Execute);
            ATSDeployCommand = new DelegateCommand(ATSDeployCommand_Execute, CanExecuteCommand);
            // The order-entry commands get only execute handlers, so no predicate limits when they
            // run.
            MarketBuyCommand = new DelegateCommand(MarketBuyCommand_Execute);
            EntryLimitBuyCommand = new DelegateCommand(EntryLimitBuyCommand_Execute);
            EntryStopBuyCommand = new DelegateCommand(EntryStopBuyCommand_Execute);
            MarketSellCommand = new DelegateCommand(MarketSellCommand_Execute);
            EntryLimitSellCommand = new DelegateCommand(EntryLimitSellCommand_Execute);
            EntryStopSellCommand = new DelegateCommand(EntryStopSellCommand_Execute);
            LoadTemplateCommand = new DelegateCommand(LoadTemplateExecute, CanExecuteCommand);
            SaveTemplateCommand = new DelegateCommand(SaveTemplateExecute, CanExecuteCommand);
            SaveCloudTemplateCommand = new DelegateCommand(SaveCloudTemplateExecute, CanExecuteCommand);
            // The handler name LoadCloudTempateExecute matches the method defined below.
            LoadCloudTemplateCommand = new DelegateCommand(LoadCloudTempateExecute, CanExecuteCommand);
            OverlayBarsCommand = new DelegateCommand(OverlayBarsExecute, CanExecuteCommand);
            CompareSymbolsCommand = new DelegateCommand(CompareSymbols_Execute, CompareSymbols_CanExecute);
            AddMatrixCommand = new DelegateCommand(AddMatrix_Execute, AddMatrix_CanExecute);

            // The parameter is cast straight to ToolBar, so the command expects the toolbar itself
            // as its CommandParameter. The attached ShouldBeWrapped value is read and written back
            // negated, so each call toggles it.
            WrapUnwrapCommand = new DelegateCommand(o =>
            {
                var bar = (ToolBar)o;
                ToolBarAP.SetShouldBeWrapped(bar, !ToolBarAP.GetShouldBeWrapped(bar));
            });

            // The predicate is evaluated on every CanExecute query. CanUndo is consulted only when
            // CanExecuteCommand passes.
            UndoCommand = new DelegateCommand(o => _undoRedoManager.Undo(), o => CanExecuteCommand(o) &&
                                                                                 _undoRedoManager.CanUndo());
            RedoCommand = new DelegateCommand(o => _undoRedoManager.Redo(), o => CanExecuteCommand(o) &&
                                                                                 _undoRedoManager.CanRedo());

            // RightClickPrice is not set in this code. The command stays disabled until that value
            // holds something.
            CreatePriceAlertCommand = new DelegateCommand(CreatePriceAlert_Execute, o => CanExecuteCommand(o) && RightClickPrice != null);
            CreateIndicatorAlertCommand = new DelegateCommand(CreateIndicatorAlert_Execute, CreateIndicatorAlert_CanExecute);

            // CommandsVM is created after every command above has been assigned, so any command it
            // reads from this control is already in place. The menu groups are then registered
            // under the keys "Top" and "Left".
            CommandsVM = new ChartCustomMenuVM(this);
            // This view answers the toolbar layout that Save/Load Layout and the profile editor ask for.
            ToolBarTrayState.AttachView(CommandsVM.SaveLayoutViewCommand, CommandsVM.LoadLayoutViewCommand,
                new Dictionary<string, IList<GroupViewModel>>
                    { { "Top", CommandsVM.TopMenuItems }, { "Left", CommandsVM.LeftMenuItems } });
        }

        /// <summary>
        /// If the overlay builder has not started, it is seeded with a clone of the last template's
        /// overlay style rather than the template's own instance. Once the builder has started, its
        /// current style is kept. The modal dialog receives the builder and the chart's current
        /// Periodicity.
        /// </summary>
        private void OverlayBarsExecute(object o)
        {
            if (!_timeframeOverlayBuilder.IsStarted)
                _timeframeOverlayBuilder.SetStyle(LastTemplate.BarsOverlayStyle.Clone());

            var dialog = new wndAddOverlay(_timeframeOverlayBuilder, Periodicity);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Asks for a file, builds a template from the current chart, stores it as _template and
        /// writes it through the default template manager. Errors are reported in a message box.
        /// </summary>
        private void SaveTemplateExecute(object obj)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Core.ChartTemplateDirectory.ToString();
            sfd.Filter = "Templates|*" + Core.TemplateExtension;
            // Path separators in the chart title are replaced so the name stays a single file
            // name. For example, a title "EUR/USD" becomes "EUR_USD_Template".
            sfd.FileName = this.GetChartTitle().Replace('\\', '_').Replace('/', '_') + "_Template";

            bool? result = sfd.ShowDialog(_core.MainWindow);

            // A cancelled dialog returns false, which ends the save with nothing written.
            if (!result.Value)
                return;

            var chartTemplate = new ChartTemplate();
            var restoreSettings = GetChartRestoreSettings();
            // The gap flag and the chart time zone are cleared on the restore settings before
            // capture, so the template does not carry them.
            restoreSettings.IsGap = false;
            restoreSettings.chartTimeZoneInfo = null;
            // Captures the chart items, the indicators and the restore settings into the template,
            // except for the types listed in _templateSavingIgnoreTypes.
            chartTemplate.GetStockChartTemplate(_templateSavingItems, StockChartX, _indManager.Indicators.ToList(), restoreSettings, _templateSavingIgnoreTypes);
            SaveNonChartTemplateSettings(chartTemplate, LastTemplate, false);
            // The drawing style is taken from LastTemplate rather than captured from the chart.
            chartTemplate.AppDrawingsStyle = LastTemplate.AppDrawingsStyle;

            // _template is replaced before the write, so it holds the new template even if saving
            // the file fails.
            _template = chartTemplate;

            // The chosen path is made absolute before the write. The returned Result is tested as
            // a boolean just below.
            Result r = _core.DefaultTemplateManager.SaveChartTemplate(chartTemplate, PathHelpers.ToAbsoluteFilePath(sfd.FileName));

            if (!r)
                MessageBoxHelper.ShowError("Failed to save template: " + r.Error, "Error:");
        }

        /// <summary>
        /// Refreshes the cloud template list, enforces the item limit, asks for a name and confirms
        /// any overwrite. It then serializes the template, uploads it and reports the outcome. Both
        /// busy regions end before any message box is shown.
        /// </summary>
        private void SaveCloudTemplateExecute(object o)
        {
            CloudDescriptor ts = new CloudDescriptor() { ItemType = ItemType.Template, Extension = "stt" };
            int itemsCount;

            // The busy indicator covers only the list refresh, because disposing it at the end of
            // the using block ends it.
            using (new BusyIndicator())
            {
                _core.CloudItemsManager.UpdateCloudItemsList(ts);
                itemsCount = _core.CloudItemsManager.CloudDescriptors.Count;
            }

            // The limit is tested against the list just refreshed. With 20 templates listed the
            // save stops before a name is asked for; with 19 it goes on.
            if (itemsCount == 20)
            {
                MessageBox.Show("You are currently allowed to save up to 20 templates on the cloud server.",
                                "Warning",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                return;
            }

            // The suggested name follows the same title cleanup as the file save, so "EUR/USD" is
            // offered as "EUR_USD_Template".
            var s = new wndSetName(GetChartTitle().Replace('\\', '_').Replace('/', '_') + "_Template");

            var res = s.ShowDialog();

            // Comparing with true treats both a false and a null dialog result as a cancel.
            if (res != true)
                return;

            string templateName = s.txtName.Text;

            // The duplicate check uses the descriptors from the refresh above. The comparison is
            // culture-invariant and case-sensitive, so "Daily" and "daily" count as different
            // names.
            CloudDescriptor cd = _core.CloudItemsManager.CloudDescriptors.FirstOrDefault(x => x.Name.Equals(templateName, StringComparison.InvariantCulture));

            if (cd != null)
            {
                if (MessageBox.Show(string.Format("Template with same name '{0}' already exist, do you want to replace it?", cd.Name),
                                    "Question",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }

            // The name goes on the same descriptor that was used to refresh the list, so the
            // upload keeps the Template item type and the "stt" extension.
            ts.Name = templateName;

            // r stays null unless an upload is attempted. getStringError records that
            // serialization produced no text.
            TaskResult r = null;
            bool getStringError = false;

            using (new BusyIndicator())
            {
                // This builds the template exactly as the file save does, and _template is updated
                // before the upload runs.
                var chartTemplate = new ChartTemplate();
                var restoreSettings = GetChartRestoreSettings();
                restoreSettings.IsGap = false;
                restoreSettings.chartTimeZoneInfo = null;
                chartTemplate.GetStockChartTemplate(_templateSavingItems, StockChartX, _indManager.Indicators.ToList(), restoreSettings, _templateSavingIgnoreTypes);
                SaveNonChartTemplateSettings(chartTemplate, LastTemplate, false);
                chartTemplate.AppDrawingsStyle = LastTemplate.AppDrawingsStyle;

                _template = chartTemplate;

                // This overload returns the serialized template as text. That text becomes the
                // upload buffer.
                string st = _core.DefaultTemplateManager.SaveChartTemplate(chartTemplate);

                if (!string.IsNullOrEmpty(st))
                {
                    ts.Buffer = st;
                    r = _core.CloudItemsManager.UploadCloudItem(ts);
                }
                else
                    getStringError = true;
            }

            // Errors are reported only after the busy indicator has been disposed.
            if (getStringError)
            {
                MessageBox.Show("Failed to serialize template.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // A null result falls back to a generic message. Otherwise the server's ErrorMessage
            // is shown.
            if (r == null || !r.Status)
            {
                MessageBox.Show((r != null) ? r.ErrorMessage : "Failed to upload Chart on server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(string.Format("Template '{0}' uploaded.", ts.Name), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Refreshes the cloud template list and shows it in a dialog owned by the main window. If
        /// the user picks an item, the template is downloaded and applied to this chart.
        /// </summary>
        private void LoadCloudTempateExecute(object o)
        {
            using (new BusyIndicator())
                _core.CloudItemsManager.UpdateCloudItemsList(new CloudDescriptor() { ItemType = ItemType.Template, Extension = "stt" });

            var w = new wndCloudItems(ItemType.Template);
            w.Owner = _core.MainWindow;

            bool? result = w.ShowDialog();

            // The load stops if the dialog is cancelled, returns no result or nothing is selected.
            if (!result.HasValue || !result.Value || w.CloudItemsViewModel.SelectedItem == null)
                return;

            bool error = false;

            using (new BusyIndicator())
            {
                // A null template here means the download could not be turned into a
                // ChartTemplate. That sets the error flag, which is reported after the busy region
                // ends.
                ChartTemplate template = LoadCloudTemplate(w.CloudItemsViewModel.SelectedItem);
                if (template != null)
                {
                    // If applying this template needs confirmation, the user is asked first.
                    // Agreeing stops and removes the running ATS system before the template is
                    // applied. Declining returns without applying, and the using block still
                    // disposes the busy indicator.
                    if (DoesChangeTemplateRequiresUserConfirmation(template))
                    {
                        if (AtsConfirmation())
                        {
                            StopAndRemoveATSSystem();
                        }
                        else
                        {
                            return;
                        }
                    }

                    // Applies the downloaded template to this chart, passing false as the second
                    // argument.
                    ApplyChartTemplate(template, false);
                }
                else
                    error = true;
            }

            if (error)
            {
                // The error is shown after the busy indicator ends, with the main window as owner.
                MessageBox.Show(_core.MainWindow, "Failed to load template - can`t deserialize response.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
