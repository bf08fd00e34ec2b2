/*
 * Builds the two customizable toolbars of a chart from command profiles. A static constructor
 * builds one catalogue shared by all charts: command Ids, their view templates, item descriptors,
 * category groups, and a built-in profile with a default layout. For each chart, OnLoaded picks a
 * profile once and ApplyTree turns its Top and Left areas into group and item view models through
 * CreateViewModels and ApplyCommandBinding. InitLoad then restores the wrap and tray layout.
 * SaveViewState and LoadViewState exchange layouts keyed by group Id, and ShowCommandsExecute runs
 * the profile editor and then reapplies a profile to this chart or to every chart, or reloads the
 * stored profiles on cancel.
 */
namespace LORRIRIA.Chart.CustomMenu
{
    using LORRIRIA.Chart.CustomMenu.ViewModels;
    using LORRIRIA.Helper;
    using LORRIRIA.Helpers;
    using LORRIRIA.MVVM;
    using LORRIRIA.SettingsManagers;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// View model for the top and left toolbars of one chart. It turns a command profile's tree
    /// into group and item view models, binds them to the chart, and saves or restores their
    /// layout.
    /// </summary>
    public class ChartCustomMenuVM : ViewModelBase
    {
        /// <summary>
        /// The chart that owns these toolbars. Every Command, DataContext and IsChecked binding
        /// that ApplyCommandBinding creates points at this instance. ApplyProfile writes the chosen
        /// menu name back to it, and CanExecuteCommand walks from it to the parent window. The
        /// constructor sets it once and nothing here replaces it.
        /// </summary>
        readonly ucChart _viewModel;

        /// <summary>
        /// Name of the profile in use, and the value OnLoaded matches against stored profiles.
        /// </summary>
        public string SelectedMenuName { get; private set; }
        #region Containter Keys

        /// <summary>
        /// Area names stored in profile trees. Changing them breaks the matching against saved
        /// profiles in ApplyTree.
        /// </summary>
        private const string LeftMenu = "Left";
        /// <summary>
        /// The static constructor adds both area names to ChartSettingsManager.Positions at its
        /// end. LeftMenu is also the Name and ToolTip of ArrowLeftDescriptor, so editing that
        /// constant changes the arrow label as well as the area matching.
        /// </summary>
        private const string TopMenu = "Top";

        #endregion

        #region Command Keys

        /// <summary>
        /// The command Ids are const rather than static readonly because ApplyCommandBinding uses
        /// them as case labels, and C# accepts only compile-time constants there. They are public,
        /// so other code can match on the same values.
        /// </summary>
        public const string IdSymbol = "SymbolSelection";
        public const string IdTimeframe = "TimeframeChange";
        public const string IdChartType = "ChartType";
        public const string IdZoomIn = "ZoomIn";
        public const string IdZoomOut = "ZoomOut";
        public const string IdZoomUserArea = "ZoomUserArea";
        public const string IdZoomReset = "ZoomReset";
        public const string IdScaleReset = "ScaleReset";
        /// <summary>
        /// Crosshair is a checkbox item whose IsChecked is bound two-way to the chart's
        /// IsCrosshairActive. It is not a command.
        /// </summary>
        public const string IdCrosshair = "Crosshair";
        public const string IdCompare = "Compare";
        public const string IdInfoBox = "InfoBox";
        /// <summary>
        /// Daily and weekly encapsulation are checkbox items. They bind to IsDailyEnabled and
        /// IsWeeklyEnabled on the chart and also receive the chart as DataContext.
        /// </summary>
        public const string IdEncapsulationDaily = "EncapsulationDaily";
        public const string IdEncapsulationWeekly = "EncapsulationWeekly";
        public const string IdUpAutoABCD = "UpAutoABCD";
        public const string IdAutoTrendlineUp = "AutoTrendlineUp";
        public const string IdAutoSupportLine = "AutoSupportLine";
        public const string IdAutoResistanceLine = "AutoResistanceLine";
        public const string IdAutoPivotLine = "AutoPivotLine";
        /// <summary>
        /// All ten Bearish and Bullish pattern Ids use the CheckBoxes template. In
        /// ApplyCommandBinding each one binds to the chart property with the matching name.
        /// </summary>
        public const string IdBearishEngulfing = "BearishEngulfing";
        public const string IdBearishShootingStar = "BearishShootingStar";
        public const string IdBearishDarkCloudCover = "BearishDarkCloudCover";
        public const string IdBearishTweezerTops = "BearishTweezerTops";
        public const string IdBearishEveningStars = "BearishEveningStars";
        public const string IdBullishEngulfing = "BullishEngulfing";
        public const string IdBullishShootingStar = "BullishShootingStar";
        public const string IdBullishPiercingLine = "BullishPiercingLine";
        public const string IdBullishTweezerBottoms = "BullishTweezerBottoms";
        public const string IdBullishMorningStars = "BullishMorningStars";
        /// <summary>
        /// Mapped to the SelectAllMenuItem template instead of CheckBoxes, yet its IsChecked is
        /// still bound two-way to the chart's IsAllcandlestickSelected.
        /// </summary>
        public const string IdSelectAllCandlestic = "SelectAllCandlestic";
        /// <summary>
        /// AutoTools groups this Id with the smart tools, not with the candle patterns declared
        /// around it. It runs through the chart's OverlayBarsCommand.
        /// </summary>
        public const string IdCandleOverlay = "CandleOverlay";
        public const string IdMagnet = "Magnet";
        public const string IdRemoveAllDrawing = "RemoveAllDrawing";
        /// <summary>
        /// Undo and Redo reuse their Id text as Name and ToolTip in their descriptors, so changing
        /// these values also changes the visible labels.
        /// </summary>
        public const string IdUndo = "Undo";
        public const string IdRedo = "Redo";
        public const string IdAddTrendLine = "AddTrendLine";
        public const string IdHLine = "AddHLine";
        public const string IdVLine = "AddVLine";
        public const string IdParallelLine = "AddParallelLine";
        public const string IdCicrcle = "AddCircle";
        public const string IdRectangle = "AddRectangle";
        /// <summary>
        /// ApplyCommandBinding wires this Id to the chart's AddAndrewsPithforkCommand, and
        /// LineTools lists it last.
        /// </summary>
        public const string IdAndrewsPitchFork = "AddAndrewsPitchFork";
        public const string IdFreeeHand = "AddFreeHand";
        public const string IdAbcdTool = "ABCDTool";
        public const string IdTrendAngle = "TrendAngle";
        public const string IdImage = "AddImage";
        public const string IdKingsCrown = "KingsCrown";
        public const string IdHeadAndShoulder = "HeadAndShoulder";
        public const string IdXabcd = "XABCD";
        public const string IdTrianglePattern = "AddTrianglePattern";
        /// <summary>
        /// Elliott Wave is one of the eight pattern tools placed in the Patterns sub-group by
        /// PatternsTools.
        /// </summary>
        public const string IdElliottWave = "ElliottWave";
        /// <summary>
        /// This value contains a space and is used as an Id and as the display name.
        /// </summary>
        public const string IdAbcdeTools = "ABCD Label";
        /// <summary>
        /// Like IdAbcdeTools, this value contains a space. T12345ToolsDescriptor reuses it as Name
        /// and ToolTip, so the on-screen label follows any change to it.
        /// </summary>
        public const string Id12345Tools = "12345 Label";
        public const string IdLORRIRIAFiboRetracement = "LORRIRIAFiboRetracement";
        public const string IdFiboRetracement = "FiboRetracement";
        public const string IdFiboFan = "FiboFan";
        public const string IdFiboChannel = "FiboChannel";
        public const string IdFiboTimeZone = "FiboTimeZone";
        public const string IdFiboArc = "FiboArc";
        public const string IdFiboExpansion = "FiboExpansion";
        public const string IdArrowUp = "ArrowUp";
        public const string IdArrowDown = "ArrowDown";
        /// <summary>
        /// The value ArrowRg differs from the constant name. Stored profiles and the switch use the
        /// value, and ApplyCommandBinding wires it to AddArrowRgCommand.
        /// </summary>
        public const string IdArrowRight = "ArrowRg";
        /// <summary>
        /// Stored as ArrowLg and wired to the chart's AddArrowLfCommand. Its descriptor's label
        /// comes from the LeftMenu constant.
        /// </summary>
        public const string IdArrowLeft = "ArrowLg";
        public const string IdArrowBuy = "ArrowBuy";
        public const string IdArrowSell = "ArrowSell";
        /// <summary>
        /// Its descriptor carries the ToolsAutoSelect context entry, so the Reset Cursor button
        /// also exposes the auto-select toggle in its context menu.
        /// </summary>
        public const string IdResetCursor = "ResetCursor";
        /// <summary>
        /// Used only as the Id of a context entry. It has no entry in IdToViewTemplate and no case
        /// in the item switch. The context-item switch at the end of ApplyCommandBinding is what
        /// matches it.
        /// </summary>
        public const string IdToolsAutoSelect = "AutoSelectTools";
        public const string IdDrawText = "DrawText";
        public const string IdChartSettings = "ChartSettings";
        /// <summary>
        /// Profiles store the value CommandsManager for the Custom Menu Profiles item. That item
        /// opens the editor through ShowCommandsCommand rather than through a chart command.
        /// </summary>
        public const string IdCustomMenuProfiles = "CommandsManager";
        /// <summary>
        /// Save Layout and Load Layout are context-entry Ids only. They hang under the Custom Menu
        /// Profiles item and are wired to SaveLayoutCommand and LoadLayoutCommand of the owning
        /// menu instance.
        /// </summary>
        public const string IdLoadLayout = "LoadLayout";
        public const string IdSaveLayout = "SaveLayout";
        public const string IdPrint = "Print";
        /// <summary>
        /// Mapped to a template and bound to the chart's SaveChartCommand, but its descriptor is in
        /// neither AllItems nor a default group. The Options group uses IdSaveChartWithSubItems
        /// instead.
        /// </summary>
        public const string IdSaveChart = "SaveChart";
        public const string IdIndicatorsManager = "IndicatorsManager";
        /// <summary>
        /// The only Id with the AtsDeploy template. Its item receives both the chart's
        /// ATSDeployCommand and the chart as DataContext.
        /// </summary>
        public const string IdATSDeploy = "ATSDeployCommand";
        public const string IdAlarm = "Alarm";
        public const string IdExportToCSV = "ExportToCSV";
        /// <summary>
        /// The only Id with the News template. Its descriptor has no icon and appears in AllItems
        /// but in no category list.
        /// </summary>
        public const string IdNews = "News";
        public const string IdShowProperties = "ShowProperties";
        /// <summary>
        /// The value ObjectPattern differs from the constant name. Lookups and stored profiles use
        /// the value.
        /// </summary>
        public const string IdObjectTemplate = "ObjectPattern";
        /// <summary>
        /// Line pattern, color and thickness each have their own template. ApplyCommandBinding
        /// gives them the chart as DataContext rather than a command.
        /// </summary>
        public const string IdLinePattern = "SelectedLinePattern";
        public const string IdColor = "SelectColor";
        public const string IdThickness = "SelectThickness";
        /// <summary>
        /// Uses the SubCommands template and is bound only through the chart as DataContext, unlike
        /// IdSaveChart, which receives SaveChartCommand.
        /// </summary>
        public const string IdSaveChartWithSubItems = "SaveChartWithSubItems";

        #endregion

        #region Fields

        /// <summary>
        /// Backing field of TopMenuItems. ApplyTree clears and refills the collection created in
        /// the constructor instead of replacing it, so a view bound once keeps receiving the
        /// rebuilt groups.
        /// </summary>
        private ObservableCollection<GroupViewModel> _topMenuItems;
        /// <summary>
        /// Backing field of LeftMenuItems, handled the same way as the top collection: created once
        /// and refilled in place by ApplyTree.
        /// </summary>
        private ObservableCollection<GroupViewModel> _leftMenuItems;
        /// <summary>
        /// Created in the constructor. SaveLayoutCommand's CanExecute reads IsViewAttached on the
        /// object held here, so Save Layout stays disabled until a view has attached to it.
        /// </summary>
        private ViewCommand _saveLayoutViewCommand;
        /// <summary>
        /// Read by LoadLayoutCommand's CanExecute. LoadViewState executes it whenever a saved state
        /// carries a TraysState.
        /// </summary>
        private ViewCommand _loadLayoutViewCommand;
        /// <summary>
        /// Set once in the constructor. ApplyCommandBinding hands the same reference to every Save
        /// Layout context entry it builds.
        /// </summary>
        private ICommand _saveLayoutCommand;
        private ICommand _loadLayoutCommand;
        /// <summary>
        /// The profile currently shown on this chart. It is null until OnLoaded runs, and OnLoaded
        /// always leaves a profile here because DefaultProfile is its last fallback. Equals against
        /// DefaultProfile decides whether a layout goes to DefaultProfileState or to the profile's
        /// own ViewState.
        /// </summary>
        private CommandProfile _selectedProfile;
        /// <summary>
        /// Backing field of ShowCommandsCommand, the command that opens the profile editor.
        /// </summary>
        private ICommand _showCommandsCommand;

        #endregion

        /// <summary>
        /// Shared by every chart. Equality checks against this instance decide where a layout is
        /// saved and loaded.
        /// </summary>
        public static CommandProfile DefaultProfile;
        /// <summary>
        /// Maps each command Id to the template its item is rendered with. CreateViewModels looks
        /// up every descriptor here and drops it on a miss, so this dictionary also decides which
        /// Ids can reach a toolbar. A duplicate key in the initializer would make Add throw and
        /// fail the static constructor.
        /// </summary>
        public static Dictionary<string, ViewTemplate> IdToViewTemplate;

        /// <summary>
        /// Descriptor instances shared by every chart. Each is referenced from a category list,
        /// from AllItems and, through the default groups, from DefaultProfile's tree.
        /// </summary>
        public static ItemDescriptor SymbolDescriptor;
        public static ItemDescriptor TimeFrameDescriptor;
        public static ItemDescriptor ChartTypeDescriptor;
        public static ItemDescriptor ZoomInDescriptor;
        public static ItemDescriptor ZoomOutDescriptor;
        public static ItemDescriptor CandleOverlayDescriptor;
        public static ItemDescriptor ZoomUserAreaDescriptor;
        public static ItemDescriptor ResetZoomDescriptor;
        public static ItemDescriptor ResetScaleDescriptor;
        public static ItemDescriptor CrosshairDescriptor;
        public static ItemDescriptor CompareDescriptor;
        public static ItemDescriptor InfoBoxDescriptor;
        public static ItemDescriptor EncapsulationDailyDescriptor;
        public static ItemDescriptor EncapsulationWeeklyDescriptor;
        public static ItemDescriptor UpAutoABCDDescriptor;
        public static ItemDescriptor AutoTrendlineUpDescriptor;
        public static ItemDescriptor AutoSupportLineDescriptor;
        public static ItemDescriptor AutoResistanceLineDescriptor;
        public static ItemDescriptor AutoPivotLineDescriptor;
        public static ItemDescriptor BearishEngulfingDescriptor;
        public static ItemDescriptor BearishShootingStarDescriptor;
        public static ItemDescriptor BearishDarkCloudCoverDescriptor;
        public static ItemDescriptor BearishTweezerTopsDescriptor;
        public static ItemDescriptor BearishEveningStarsDescriptor;
        public static ItemDescriptor BullishEngulfingDescriptor;
        public static ItemDescriptor BullishShootingStarDescriptor;
        public static ItemDescriptor BullishPiercingLineDescriptor;
        public static ItemDescriptor BullishTweezerBottomsDescriptor;
        public static ItemDescriptor BullishMorningStarsDescriptor;
        public static ItemDescriptor SelectAllCandlestickDescriptor;
        public static ItemDescriptor MagnetToolDescriptor;
        public static ItemDescriptor RemoveAllDrawingsDescriptor;
        public static ItemDescriptor UndoDescriptor;
        public static ItemDescriptor RedoDescriptor;
        public static ItemDescriptor AddTrendLineDescriptor;
        public static ItemDescriptor AddHLineDescriptor;
        public static ItemDescriptor AddVLineDescriptor;
        public static ItemDescriptor AddParallelLineDescriptor;
        public static ItemDescriptor AddCircleDescriptor;
        public static ItemDescriptor AddRectangleDescriptor;
        public static ItemDescriptor AddImageDescriptor;
        public static ItemDescriptor AddFreeHandDrawDescriptor;
        public static ItemDescriptor AbcdToolDescriptor;
        public static ItemDescriptor AddTrendAngleDescriptor;
        public static ItemDescriptor KingsCrownDescriptor;
        public static ItemDescriptor HeadAndShoulderDescriptor;
        public static ItemDescriptor XABCDDescriptor;
        public static ItemDescriptor TrianglePatternDescriptor;
        public static ItemDescriptor ElliottWaveDescriptor;
        public static ItemDescriptor AbcdeToolsDescriptor;
        public static ItemDescriptor T12345ToolsDescriptor;
        public static ItemDescriptor LorririaFiboRetracementDescriptor;
        public static ItemDescriptor FiboRetracementDescriptor;
        public static ItemDescriptor FiboFanDescriptor;
        public static ItemDescriptor FiboChannelDescriptor;
        public static ItemDescriptor FiboTimeZoneDescriptor;
        public static ItemDescriptor FiboArcDescriptor;
        public static ItemDescriptor FiboExpansionDescriptor;
        public static ItemDescriptor ArrowUpDescriptor;
        public static ItemDescriptor ArrowDownDescriptor;
        public static ItemDescriptor ArrowRightDescriptor;
        public static ItemDescriptor ArrowLeftDescriptor;
        public static ItemDescriptor ArrowBuyDescriptor;
        public static ItemDescriptor ArrowSellDescriptor;
        /// <summary>
        /// A context entry, not a toolbar item. It is absent from AllItems and is reached only
        /// through ResetCursorDescriptor.ContextItems.
        /// </summary>
        public static ContextItemDescriptor ToolsAutoSelect;

        public static ItemDescriptor ResetCursorDescriptor;
        public static ItemDescriptor DrawTextDescriptor;
        public static ItemDescriptor ChartSettingsDescriptor;
        /// <summary>
        /// Context entries attached to CustomMenuProfilesDescriptor. ApplyCommandBinding gives them
        /// the SaveLayoutCommand and LoadLayoutCommand of the menu instance that builds the item.
        /// </summary>
        public static ContextItemDescriptor SaveLayoutContextDescriptor;
        public static ContextItemDescriptor LoadLayoutContextDescriptor;
        /// <summary>
        /// The button that opens the profile editor. It sits in the Options group of the Left area.
        /// </summary>
        public static ItemDescriptor CustomMenuProfilesDescriptor;
        public static ItemDescriptor PrintDescriptor;
        public static ItemDescriptor SaveChartDescriptor;
        /// <summary>
        /// The Save Chart variant that OptionTools and AllItems contain. It shares label and icon
        /// with SaveChartDescriptor.
        /// </summary>
        public static ItemDescriptor SaveChartWithSubItemsDescriptor;
        public static ItemDescriptor IndicatorManagerDescriptor;
        public static ItemDescriptor AtsDeployDescriptor;
        public static ItemDescriptor AlarmDescriptor;
        public static ItemDescriptor ExportToCSVDescriptor;
        /// <summary>
        /// In AllItems, so the editor can offer it, but in no category list, so the built-in
        /// profile never shows it.
        /// </summary>
        public static ItemDescriptor NewsDescriptor;
        public static ItemDescriptor ShowPropertiesDescriptor;
        public static ItemDescriptor ObjectTemplateDescription;
        public static ItemDescriptor LinePatternDescriptor;
        public static ItemDescriptor ColorDescriptor;
        public static ItemDescriptor ThicknessDescriptor;
        public static ItemDescriptor AddAndrewsPitchforkDescriptor;

        /// <summary>
        /// Group header icons. The first five declared here reach the profile editor through
        /// groupIconsUri in ShowCommandsExecute, ahead of the item icons.
        /// </summary>
        private static readonly Uri PatternToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/PatternHeader.svg");
        private static readonly Uri FiboToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboToolsHeader.svg");
        private static readonly Uri LineToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/LineToolsHeader.svg");
        private static readonly Uri ChartToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ChartToolsHeader.svg");
        private static readonly Uri ArrowToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ArrowsHeader.png");
        /// <summary>
        /// Used only for the Smart Tools sub-group. It is not part of groupIconsUri, so the
        /// editor's icon list does not include it.
        /// </summary>
        private static readonly Uri AutoToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/LORRIRIA iconp.png");
        /// <summary>
        /// Used only for the candlestick sub-group. Like AutoToolsIcon, it is left out of
        /// groupIconsUri.
        /// </summary>
        private static readonly Uri CandlestickToolsIcon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Candlestick.svg");

        /// <summary>
        /// Fills the first Top group directly rather than through a sub-group, so CreateViewModels
        /// gives these items no Is Wrapped toggle.
        /// </summary>
        public static List<ItemDescriptor> SymbolListItems;
        /// <summary>
        /// Fills the one Top sub-group that DefaultProfileViewState does not mention.
        /// </summary>
        public static List<ItemDescriptor> ChartViewTools;
        public static List<ItemDescriptor> AutoTools;
        public static List<ItemDescriptor> CandlestickTools;
        public static List<ItemDescriptor> LineTools;
        public static List<ItemDescriptor> PatternsTools;
        public static List<ItemDescriptor> FiboTools;
        public static List<ItemDescriptor> ArrowTools;
        /// <summary>
        /// Fills the first Left group, which shares the name Symbols with the first Top group. The
        /// two are told apart only by Id.
        /// </summary>
        public static List<ItemDescriptor> ResetTools;
        /// <summary>
        /// Includes SaveChartWithSubItemsDescriptor, not SaveChartDescriptor.
        /// </summary>
        public static List<ItemDescriptor> OptionTools;
        public static List<ItemDescriptor> Indicators;
        public static List<ItemDescriptor> ItemsOptions;
        /// <summary>
        /// The descriptors this class registers with ChartSettingsManager. Its order is independent
        /// of group membership: AbcdToolDescriptor, for example, sits among the line tools here but
        /// belongs to PatternsTools.
        /// </summary>
        public static List<ItemDescriptor> AllItems;

        /// <summary>
        /// Names of ucChart properties that BindIsChecked uses as binding paths. The static
        /// constructor fills them once through StaticReflection.
        /// </summary>
        public static string IsCrosshairActivePropertyName;
        public static string IsInfoboxActivePropertyName;
        public static string IsDailyEnabledPropertyName;
        public static string IsWeeklyEnabledPropertyName;
        public static string MagnetToolPropertyName;
        /// <summary>
        /// Bound to the item whose Id is ScaleReset and whose label is Auto Scale.
        /// </summary>
        public static string IsChartAutoScalePropertyName;
        public static string IsBearishEngulfingPropertyName;
        public static string IsBearishShootingStarPropertyName;
        public static string IsBearishDarkCloudCoverPropertyName;
        public static string IsBearishTweezerTopsPropertyName;
        public static string IsBearishEveningStarsPropertyName;
        public static string IsBullishEngulfingPropertyName;
        public static string IsBullishShootingStarPropertyName;
        public static string IsBullishPiercingLinePropertyName;
        public static string IsBullishTweezerBottomsPropertyName;
        public static string IsBullishMorningStarsPropertyName;
        /// <summary>
        /// Holds the chart property name IsAllcandlestickSelected, spelled exactly as the member
        /// is.
        /// </summary>
        public static string IsAllCandlestickSelectedPropertyName;
        public static string IsAutoSupportLinePropertyName;
        public static string IsAutoResistanceLinePropertyName;
        public static string IsAutoPivotLinePropertyName;
        /// <summary>
        /// The only name in this set that is bound to a context entry rather than to a toolbar
        /// item.
        /// </summary>
        public static string AutoSelectPropertyName;

        /// <summary>
        /// Comes from Core.GlobalCore, so the menus of all charts share one settings manager and
        /// one list of stored profiles. It supplies Profiles, DefaultProfileState, Save and
        /// LoadSettings.
        /// </summary>
        private readonly ChartSettingsManager _chartSettingsManager;
        /// <summary>
        /// Fallback layout for the built-in profile whenever DefaultProfileState is null. It holds
        /// group wrap states but no TraysState, so applying it leaves the tray arrangement
        /// unchanged.
        /// </summary>
        public static ProfileViewState DefaultProfileViewState;

        /// <summary>
        /// Builds the static command catalogue once per AppDomain. The catalogue holds the view
        /// template of every Id, the descriptors, the category lists, the reflected property names
        /// and the built-in profile with its default layout. Every chart shares these instances.
        /// </summary>
        static ChartCustomMenuVM()
        {
            // Every command that can appear in a menu needs an entry here. CreateViewModels drops
            // any Id that has no template.
            IdToViewTemplate = new Dictionary<string, ViewTemplate>
            {
                {IdSymbol, ViewTemplate.Symbol},
                {IdTimeframe, ViewTemplate.Timeframe},
                {IdChartType, ViewTemplate.ChartType},
                {IdZoomIn, ViewTemplate.Commands},
                {IdZoomOut, ViewTemplate.Commands},
                {IdCandleOverlay, ViewTemplate.Commands},
                {IdZoomUserArea, ViewTemplate.Commands},
                {IdZoomReset, ViewTemplate.Commands},
                {IdScaleReset, ViewTemplate.CheckBoxes},
                {IdCrosshair, ViewTemplate.CheckBoxes},
                {IdCompare, ViewTemplate.Commands},
                {IdInfoBox, ViewTemplate.CheckBoxes},
                {IdEncapsulationDaily, ViewTemplate.CheckBoxes},
                {IdEncapsulationWeekly, ViewTemplate.CheckBoxes},
                {IdUpAutoABCD, ViewTemplate.Commands},
                {IdAutoTrendlineUp, ViewTemplate.Commands},
                {IdAutoSupportLine, ViewTemplate.CheckBoxes},
                {IdAutoResistanceLine, ViewTemplate.CheckBoxes},
                {IdAutoPivotLine, ViewTemplate.CheckBoxes},
                {IdBearishEngulfing, ViewTemplate.CheckBoxes},
                {IdBearishShootingStar, ViewTemplate.CheckBoxes},
                {IdBearishDarkCloudCover, ViewTemplate.CheckBoxes},
                {IdBearishTweezerTops, ViewTemplate.CheckBoxes},
                {IdBearishEveningStars, ViewTemplate.CheckBoxes},
                {IdBullishEngulfing, ViewTemplate.CheckBoxes},
                {IdBullishShootingStar, ViewTemplate.CheckBoxes},
                {IdBullishPiercingLine, ViewTemplate.CheckBoxes},
                {IdBullishTweezerBottoms, ViewTemplate.CheckBoxes},
                {IdBullishMorningStars, ViewTemplate.CheckBoxes},
                {IdSelectAllCandlestic, ViewTemplate.SelectAllMenuItem},
                {IdMagnet, ViewTemplate.CheckBoxes},
                {IdRemoveAllDrawing, ViewTemplate.Commands},
                {IdUndo, ViewTemplate.Commands},
                {IdRedo, ViewTemplate.Commands},
                {IdAddTrendLine, ViewTemplate.Commands},
                {IdHLine, ViewTemplate.Commands},
                {IdVLine, ViewTemplate.Commands},
                {IdParallelLine, ViewTemplate.Commands},
                {IdCicrcle, ViewTemplate.Commands},
                {IdRectangle, ViewTemplate.Commands},
                {IdImage, ViewTemplate.Commands},
                {IdFreeeHand, ViewTemplate.Commands},
                {IdAbcdTool, ViewTemplate.Commands},
                {IdTrendAngle, ViewTemplate.Commands},
                {IdKingsCrown, ViewTemplate.Commands},
                {IdHeadAndShoulder, ViewTemplate.Commands},
                {IdXabcd, ViewTemplate.Commands},
                {IdTrianglePattern, ViewTemplate.Commands},
                {IdElliottWave, ViewTemplate.Commands},
                {IdAbcdeTools, ViewTemplate.Commands},
                {Id12345Tools, ViewTemplate.Commands},
                {IdLORRIRIAFiboRetracement, ViewTemplate.Commands},
                {IdFiboRetracement, ViewTemplate.Commands},
                {IdFiboFan, ViewTemplate.Commands},
                {IdFiboChannel, ViewTemplate.Commands},
                {IdFiboTimeZone, ViewTemplate.Commands},
                {IdFiboArc, ViewTemplate.Commands},
                {IdFiboExpansion, ViewTemplate.Commands},
                {IdArrowUp, ViewTemplate.Commands},
                {IdArrowDown, ViewTemplate.Commands},
                {IdArrowRight, ViewTemplate.Commands},
                {IdArrowLeft, ViewTemplate.Commands},
                {IdArrowBuy, ViewTemplate.Commands},
                {IdArrowSell, ViewTemplate.Commands},
                {IdResetCursor, ViewTemplate.Commands},
                {IdDrawText, ViewTemplate.Commands},
                {IdChartSettings, ViewTemplate.Commands},
                {IdCustomMenuProfiles, ViewTemplate.Commands},
                {IdPrint, ViewTemplate.Commands},
                {IdSaveChart, ViewTemplate.Commands},
                {IdIndicatorsManager, ViewTemplate.Commands},
                {IdATSDeploy, ViewTemplate.AtsDeploy},
                {IdAlarm, ViewTemplate.Commands},
                {IdExportToCSV, ViewTemplate.Commands},
                {IdNews, ViewTemplate.News},
                {IdShowProperties, ViewTemplate.Commands},
                {IdLinePattern, ViewTemplate.LinePattern},
                {IdObjectTemplate, ViewTemplate.ObjectTemplate},
                {IdColor, ViewTemplate.Color},
                {IdThickness, ViewTemplate.Thickness},
                {IdAndrewsPitchFork, ViewTemplate.Commands},
                {IdSaveChartWithSubItems, ViewTemplate.SubCommands}
            };

            // Descriptor Ids must match keys in IdToViewTemplate and cases in ApplyCommandBinding.
            // Id is also what saved profiles refer to, so renaming a constant value orphans items
            // stored under the old value.
            SymbolDescriptor = new ItemDescriptor { Id = IdSymbol, Name = "Symbol" };
            // Like SymbolDescriptor, Timeframe and Chart Type carry no ToolTip or IconUri.
            // ApplyCommandBinding gives these three the chart as DataContext instead of a command,
            // and ShowCommandsExecute leaves them out of the icon list.
            TimeFrameDescriptor = new ItemDescriptor { Id = IdTimeframe, Name = "Timeframe" };
            ChartTypeDescriptor = new ItemDescriptor { Id = IdChartType, Name = "Chart Type" };
            // Descriptors with the Commands template receive a chart ICommand in
            // ApplyCommandBinding. Most of them repeat the label as Name and ToolTip.
            ZoomInDescriptor = new ItemDescriptor { Id = IdZoomIn, Name = "Zoom In", ToolTip = "Zoom In", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ZoomInLarg.png") };
            ZoomOutDescriptor = new ItemDescriptor { Id = IdZoomOut, Name = "Zoom Out", ToolTip = "Zoom Out", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ZoomOutLarg.png") };
            // Labelled Candle Overlay. The item runs OverlayBarsCommand on the chart.
            CandleOverlayDescriptor = new ItemDescriptor
            {
                Id = IdCandleOverlay,
                Name = "Candle Overlay",
                ToolTip = "Candle Overlay",
                IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/OverlayChart.svg")
            };
            ZoomUserAreaDescriptor = new ItemDescriptor { Id = IdZoomUserArea, Name = "Zoom User Area", ToolTip = "Zoom User Area", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ZoomUserAreaLarg.png") };
            ResetZoomDescriptor = new ItemDescriptor { Id = IdZoomReset, Name = "Refresh Zoom", ToolTip = "Refresh Zoom", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ResizeZoomLarge.png") };
            // The Id says ScaleReset, but the item is the Auto Scale checkbox bound two-way to
            // IsChartAutoScale.
            ResetScaleDescriptor = new ItemDescriptor { Id = IdScaleReset, Name = "Auto Scale", ToolTip = "Auto Scale", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_AutoScaleLarg.png") };
            CrosshairDescriptor = new ItemDescriptor { Id = IdCrosshair, Name = "Cross Hair", ToolTip = "Cross Hair", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Crosshairs.svg") };
            // CompareDescriptor has a template and a case in ApplyCommandBinding, but it is in
            // neither AllItems nor any category list.
            CompareDescriptor = new ItemDescriptor { Id = IdCompare, Name = "Compare Charts", ToolTip = "Compare Charts", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Compare.png") };
            // Id InfoBox, label Ruler. The checkbox binds to the chart's IsInfoBoxActive.
            InfoBoxDescriptor = new ItemDescriptor { Id = IdInfoBox, Name = "Ruler", ToolTip = "Ruler", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_InformationBlock.png") };
            EncapsulationDailyDescriptor = new ItemDescriptor { Id = IdEncapsulationDaily, Name = "Daily Encapsulation", ToolTip = "Daily Encapsulation", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/EncapsulationBlue.svg") };
            EncapsulationWeeklyDescriptor = new ItemDescriptor { Id = IdEncapsulationWeekly, Name = "Weekly Encapsulation", ToolTip = "Weekly Encapsulation", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/EncapsulationViolet.svg") };
            // Labelled Smart Fibonacci. The item runs UpAutoAbcdToolCommand and also receives the
            // chart as DataContext.
            UpAutoABCDDescriptor = new ItemDescriptor { Id = IdUpAutoABCD, Name = "Smart Fibonacci", ToolTip = "Smart Fibonacci", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AutoABCDTrend.svg") };
            AutoTrendlineUpDescriptor = new ItemDescriptor { Id = IdAutoTrendlineUp, Name = "Smart Trendline", ToolTip = "Smart Trendline", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AutoTrendLine.svg") };
            AutoSupportLineDescriptor = new ItemDescriptor { Id = IdAutoSupportLine, Name = "Smart Support Line", ToolTip = "Smart Support Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AutoSupportLine.svg") };
            AutoResistanceLineDescriptor = new ItemDescriptor { Id = IdAutoResistanceLine, Name = "Smart Resistance Line", ToolTip = "Smart Resistance Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AutoResistanceLine.svg") };
            AutoPivotLineDescriptor = new ItemDescriptor { Id = IdAutoPivotLine, Name = "Smart Pivot Line", ToolTip = "Smart Pivot Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AutoPivotLine.svg") };
            // Candle pattern checkboxes. The Name is the label shown and the Id decides the
            // binding: for example, BearishEngulfing binds to IsBearishEngulfing.
            BearishEngulfingDescriptor = new ItemDescriptor { Id = IdBearishEngulfing, Name = "Bearish Engulfing", ToolTip = "Bearish Engulfing", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BearishEngulfing.svg") };
            BearishShootingStarDescriptor = new ItemDescriptor { Id = IdBearishShootingStar, Name = "Bearish Shooting Star", ToolTip = "Bearish Shooting Star", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BearishShootingStar.svg") };
            BearishDarkCloudCoverDescriptor = new ItemDescriptor { Id = IdBearishDarkCloudCover, Name = "Dark Cloud Cover", ToolTip = "Dark Cloud Cover", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BearishDarkCloudCover.svg") };
            BearishTweezerTopsDescriptor = new ItemDescriptor { Id = IdBearishTweezerTops, Name = "Tweezer Tops", ToolTip = "Tweezer Tops", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BearishTweezerTops.svg") };
            BearishEveningStarsDescriptor = new ItemDescriptor { Id = IdBearishEveningStars, Name = "Evening Stars", ToolTip = "Evening Stars", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BearishEveningStars.svg") };
            BullishEngulfingDescriptor = new ItemDescriptor { Id = IdBullishEngulfing, Name = "Bullish Engulfing", ToolTip = "Bullish Engulfing", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BullishEngulfing.svg") };
            BullishShootingStarDescriptor = new ItemDescriptor { Id = IdBullishShootingStar, Name = "Bullish Shooting Star", ToolTip = "Bullish Shooting Star", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BullishShootingStar.svg") };
            BullishPiercingLineDescriptor = new ItemDescriptor { Id = IdBullishPiercingLine, Name = "Piercing Line", ToolTip = "Piercing Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BullishPiercingLine.svg") };
            BullishTweezerBottomsDescriptor = new ItemDescriptor { Id = IdBullishTweezerBottoms, Name = "Tweezer Bottoms", ToolTip = "Tweezer Bottoms", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BullishTweezerBottoms.svg") };
            BullishMorningStarsDescriptor = new ItemDescriptor { Id = IdBullishMorningStars, Name = "Morning Stars", ToolTip = "Morning Stars", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/BullishMorningStars.svg") };
            // The ToolTip differs from the Name here. This item uses the SelectAllMenuItem
            // template.
            SelectAllCandlestickDescriptor = new ItemDescriptor { Id = IdSelectAllCandlestic, Name = "Select All", ToolTip = "Select All Candlestic", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/checkBoxUnChecked.svg") };
            MagnetToolDescriptor = new ItemDescriptor { Id = IdMagnet, Name = "Magnet Tool", ToolTip = "Magnet Tool", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Magnet.png") };
            // Remove All Drawings runs the chart's RemoveAllDrawingsCommand.
            RemoveAllDrawingsDescriptor = new ItemDescriptor { Id = IdRemoveAllDrawing, Name = "Remove All Drawings", ToolTip = "Remove All Drawings", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Cross.svg") };
            // Name and tooltip reuse the Id text.
            UndoDescriptor = new ItemDescriptor { Id = IdUndo, Name = IdUndo, ToolTip = IdUndo, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Undo.svg") };
            RedoDescriptor = new ItemDescriptor { Id = IdRedo, Name = IdRedo, ToolTip = IdRedo, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Redo.svg") };
            // Line tools. Each runs its own Add... command on the chart and fills the Line Tools
            // sub-group.
            AddTrendLineDescriptor = new ItemDescriptor { Id = IdAddTrendLine, Name = "Trend Line", ToolTip = "Trend Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Line.svg") };
            AddHLineDescriptor = new ItemDescriptor { Id = IdHLine, Name = "Horizontal Line", ToolTip = "Horizontal Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/HLine.svg") };
            AddVLineDescriptor = new ItemDescriptor { Id = IdVLine, Name = "Vertical Line", ToolTip = "Vertical Line", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/VLine.svg") };
            AddParallelLineDescriptor = new ItemDescriptor { Id = IdParallelLine, Name = "Parallel Lines", ToolTip = "Parallel Lines", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ParallelLine.svg") };
            AddCircleDescriptor = new ItemDescriptor { Id = IdCicrcle, Name = "Circle", ToolTip = "Circle", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Circle.svg") };
            AddRectangleDescriptor = new ItemDescriptor { Id = IdRectangle, Name = "Rectangle", ToolTip = "Rectangle", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Rect.svg") };
            AddImageDescriptor = new ItemDescriptor { Id = IdImage, Name = "Image", ToolTip = "Image", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/UserImage.svg") };
            AddFreeHandDrawDescriptor = new ItemDescriptor { Id = IdFreeeHand, Name = "Free Hand Draw", ToolTip = "Free Hand Draw", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Pencil.svg") };
            // Placed in PatternsTools, although AllItems lists it between the freehand and trend
            // angle tools.
            AbcdToolDescriptor = new ItemDescriptor { Id = IdAbcdTool, Name = "LORRIRIA ABCD Tool", ToolTip = "LORRIRIA ABCD Tool", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ABCDTool.svg") };
            AddTrendAngleDescriptor = new ItemDescriptor { Id = IdTrendAngle, Name = "Trend Angle", ToolTip = "Trend Angle", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/TrendAngle.svg") };
            KingsCrownDescriptor = new ItemDescriptor { Id = IdKingsCrown, Name = "Kings Crown", ToolTip = "Kings Crown", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/KingsCrown.svg") };
            HeadAndShoulderDescriptor = new ItemDescriptor { Id = IdHeadAndShoulder, Name = "Head And Shoulders", ToolTip = "Head And Shoulders", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/HeadAndShoulders.svg") };
            // Uses the Id text XABCD as Name and ToolTip.
            XABCDDescriptor = new ItemDescriptor { Id = IdXabcd, Name = IdXabcd, ToolTip = IdXabcd, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/XABCDTool.svg") };
            TrianglePatternDescriptor = new ItemDescriptor { Id = IdTrianglePattern, Name = "Triangle Pattern", ToolTip = "Triangle Pattern", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/TrianglePattern.svg") };
            ElliottWaveDescriptor = new ItemDescriptor { Id = IdElliottWave, Name = "Elliott Wave", ToolTip = "Elliott Wave", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ElliotWave.svg") };
            AbcdeToolsDescriptor = new ItemDescriptor { Id = IdAbcdeTools, Name = IdAbcdeTools, ToolTip = IdAbcdeTools, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ABCDETool.svg") };
            T12345ToolsDescriptor = new ItemDescriptor { Id = Id12345Tools, Name = Id12345Tools, ToolTip = Id12345Tools, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/12345Tool.svg") };
            // Shares its icon file with FiboRetracementDescriptor. The two differ in Id, label and
            // chart command, and the editor's icon list holds that file once.
            LorririaFiboRetracementDescriptor = new ItemDescriptor { Id = IdLORRIRIAFiboRetracement, Name = "LORRIRIA Fibo Retracement", ToolTip = "LORRIRIA Fibo Retracement", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboRetracements.svg") };
            FiboRetracementDescriptor = new ItemDescriptor { Id = IdFiboRetracement, Name = "Fibo Retracement", ToolTip = "Fibo Retracement", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboRetracements.svg") };
            FiboFanDescriptor = new ItemDescriptor { Id = IdFiboFan, Name = "Fibo Fan", ToolTip = "Fibo Fan", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboFan.svg") };
            FiboChannelDescriptor = new ItemDescriptor { Id = IdFiboChannel, Name = "Fibo Channel", ToolTip = "Fibo Channel", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboChannel.svg") };
            FiboTimeZoneDescriptor = new ItemDescriptor { Id = IdFiboTimeZone, Name = "Fibo TimeZone", ToolTip = "Fibo TimeZone", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboTimeZones.svg") };
            FiboArcDescriptor = new ItemDescriptor { Id = IdFiboArc, Name = "Fibo Arc", ToolTip = "Fibo Arc", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboArcs.svg") };
            FiboExpansionDescriptor = new ItemDescriptor { Id = IdFiboExpansion, Name = "Fibo Expansion", ToolTip = "Fibo Expansion", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/FiboExpansion.svg") };
            // Arrow labels. Each runs its own chart command, and together they fill the Labels
            // sub-group.
            ArrowUpDescriptor = new ItemDescriptor { Id = IdArrowUp, Name = "Up", ToolTip = "Up", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ArrowUp.svg") };
            ArrowDownDescriptor = new ItemDescriptor { Id = IdArrowDown, Name = "Down", ToolTip = "Down", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ArrowDown.svg") };
            ArrowRightDescriptor = new ItemDescriptor { Id = IdArrowRight, Name = "Right", ToolTip = "Right", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ArrowRight.svg") };
            // Name and tooltip take the text of the LeftMenu constant, "Left".
            ArrowLeftDescriptor = new ItemDescriptor { Id = IdArrowLeft, Name = LeftMenu, ToolTip = LeftMenu, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/ArrowLeft.svg") };
            ArrowBuyDescriptor = new ItemDescriptor { Id = IdArrowBuy, Name = "Buy", ToolTip = "Buy", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/SymbolB.svg") };
            ArrowSellDescriptor = new ItemDescriptor { Id = IdArrowSell, Name = "Sell", ToolTip = "Sell", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/SymbolS.svg") };
            // Must be created before ResetCursorDescriptor, whose initializer copies this field's
            // current value into ContextItems. Swapping the two statements would store null in
            // that list.
            ToolsAutoSelect = new ContextItemDescriptor { Id = IdToolsAutoSelect, Name = "Tools auto select" };
            ResetCursorDescriptor = new ItemDescriptor
            {
                Id = IdResetCursor,
                Name = "Reset Cursor",
                ToolTip = "Reset Cursor",
                IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Cursor.png"),
                ContextItems = new List<ContextItemDescriptor> { ToolsAutoSelect }
            };
            DrawTextDescriptor = new ItemDescriptor { Id = IdDrawText, Name = "Text Tool", ToolTip = "Text Tool", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_textCursore.png") };
            ChartSettingsDescriptor = new ItemDescriptor { Id = IdChartSettings, Name = "Chart Settings", ToolTip = "Chart Settings", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Settings.png") };
            // The Save and Load Layout context descriptors must exist before
            // CustomMenuProfilesDescriptor reads them into its ContextItems list, for the same
            // reason.
            SaveLayoutContextDescriptor = new ContextItemDescriptor { Id = IdSaveLayout, Name = "Save Layout" };
            LoadLayoutContextDescriptor = new ContextItemDescriptor { Id = IdLoadLayout, Name = "Load Layout" };
            CustomMenuProfilesDescriptor = new ItemDescriptor
            {
                Id = IdCustomMenuProfiles,
                Name = "Custom Menu Profiles",
                ToolTip = "Custom Menu Profiles",
                IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/MenuLayout.svg"),
                ContextItems = new List<ContextItemDescriptor> { SaveLayoutContextDescriptor, LoadLayoutContextDescriptor }
            };
            // Print uses its Id text as Name and ToolTip.
            PrintDescriptor = new ItemDescriptor { Id = IdPrint, Name = IdPrint, ToolTip = IdPrint, IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Printer.png") };
            // Kept out of AllItems and every category list. Only a tree that names IdSaveChart
            // would show it.
            SaveChartDescriptor = new ItemDescriptor { Id = IdSaveChart, Name = "Save Chart", ToolTip = "Save Chart", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_SaveChart.png") };
            // Shares the label and icon of Save Chart but has a separate Id and the SubCommands
            // template. This variant is the one placed in the Options group.
            SaveChartWithSubItemsDescriptor = new ItemDescriptor { Id = IdSaveChartWithSubItems, Name = "Save Chart", ToolTip = "Save Chart", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_SaveChart.png") };
            // Items of the Indicators group. The ATS item also gets the chart as DataContext for
            // its own template.
            IndicatorManagerDescriptor = new ItemDescriptor { Id = IdIndicatorsManager, Name = "Indicators", ToolTip = "Indicators", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Indicators.png") };
            AtsDeployDescriptor = new ItemDescriptor { Id = IdATSDeploy, Name = "Auto trading system", ToolTip = "Auto trading system", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ATSDeploy.png") };
            AlarmDescriptor = new ItemDescriptor { Id = IdAlarm, Name = "Alert", ToolTip = "Alert", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Alarm.png") };
            ExportToCSVDescriptor = new ItemDescriptor { Id = IdExportToCSV, Name = "Export data to CSV", ToolTip = "Export data to CSV", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ExportToCSVLarg.png") };
            // No icon, so News is left out of the editor's icon list, and it belongs to no default
            // group.
            NewsDescriptor = new ItemDescriptor { Id = IdNews, Name = "Messages", ToolTip = "Messages" };
            // Properties runs ShowPropertiesCommand on the chart.
            ShowPropertiesDescriptor = new ItemDescriptor { Id = IdShowProperties, Name = "Properties", ToolTip = "Properties", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_FillTool.png") };
            // Object Template, rendered with the ObjectTemplate template, binds through the chart
            // as DataContext.
            ObjectTemplateDescription = new ItemDescriptor { Id = IdObjectTemplate, Name = "Object Template", ToolTip = "Object Template", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/TemplateObject.svg") };
            // Line Pattern, Color and Thickness have no icon, and their ToolTip reads differently
            // from their Name. Their templates get the chart as DataContext.
            LinePatternDescriptor = new ItemDescriptor { Id = IdLinePattern, Name = "Line Pattern", ToolTip = "Line Stroke Type" };
            ColorDescriptor = new ItemDescriptor { Id = IdColor, Name = "Color", ToolTip = "Line Stroke Color" };
            ThicknessDescriptor = new ItemDescriptor { Id = IdThickness, Name = "Thickness", ToolTip = "Line Stroke Thickness" };
            // Runs AddAndrewsPithforkCommand on the chart and is listed last in LineTools.
            AddAndrewsPitchforkDescriptor = new ItemDescriptor { Id = IdAndrewsPitchFork, Name = "Andrews Pitchfork", ToolTip = "Andrews Pitchfork", IconUri = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/AndrewsPitchfork.svg") };

            // The category lists below set the order of items inside each default group.
            SymbolListItems = new List<ItemDescriptor>
                                  {
                                      SymbolDescriptor,
                                      TimeFrameDescriptor,
                                      ChartTypeDescriptor,
                                      ZoomInDescriptor,
                                      ZoomOutDescriptor,
                                      ZoomUserAreaDescriptor,
                                      ResetZoomDescriptor,
                                      ResetScaleDescriptor,
                                      };

            // Crosshair, Ruler and Magnet are checkboxes. Remove All Drawings, Undo and Redo are
            // commands.
            ChartViewTools = new List<ItemDescriptor>
                                 {
                                     CrosshairDescriptor,
                                     InfoBoxDescriptor,
                                     MagnetToolDescriptor,
                                     RemoveAllDrawingsDescriptor,
                                     UndoDescriptor,
                                     RedoDescriptor,
                                     };

            // Mixes commands (Smart Fibonacci, Smart Trendline, Candle Overlay) with checkboxes
            // (support, resistance, pivot and both encapsulations).
            AutoTools = new List<ItemDescriptor>
                            {
                                UpAutoABCDDescriptor,
                                AutoTrendlineUpDescriptor,
                                AutoSupportLineDescriptor,
                                AutoResistanceLineDescriptor,
                                AutoPivotLineDescriptor,
                                EncapsulationDailyDescriptor,
                                EncapsulationWeeklyDescriptor,
                                CandleOverlayDescriptor
                            };
            // Alternates bearish and bullish pairs and ends with Select All. The outer group named
            // Bearish Candlestick Tools holds all eleven of these items through its sub-group.
            CandlestickTools = new List<ItemDescriptor>
                                   {
                                       BearishEngulfingDescriptor,
                                       BullishEngulfingDescriptor,

                                       BearishShootingStarDescriptor,
                                       BullishShootingStarDescriptor,
                                       BearishDarkCloudCoverDescriptor,
                                       BullishPiercingLineDescriptor,
                                       BearishTweezerTopsDescriptor,
                                       BullishTweezerBottomsDescriptor,
                                       BearishEveningStarsDescriptor,
                                       BullishMorningStarsDescriptor,
                                       SelectAllCandlestickDescriptor
                                       };

            // Nine line tools, in the order they appear in the Line Tools sub-group.
            LineTools = new List<ItemDescriptor>
                            {
                                AddTrendLineDescriptor,
                                AddHLineDescriptor,
                                AddVLineDescriptor,
                                AddParallelLineDescriptor,
                                AddCircleDescriptor,
                                AddRectangleDescriptor,
                                AddFreeHandDrawDescriptor,
                                AddTrendAngleDescriptor,
                                AddAndrewsPitchforkDescriptor
                                };

            // Eight pattern tools, from the ABCD tool to the 12345 labels.
            PatternsTools = new List<ItemDescriptor>
                                {
                                    AbcdToolDescriptor,
                                    KingsCrownDescriptor,
                                    HeadAndShoulderDescriptor,
                                    XABCDDescriptor,
                                    TrianglePatternDescriptor,
                                    ElliottWaveDescriptor,
                                    AbcdeToolsDescriptor,
                                    T12345ToolsDescriptor
                                    };

            // Seven Fibonacci tools. The first two share one icon file.
            FiboTools = new List<ItemDescriptor>{
                                                     LorririaFiboRetracementDescriptor,
                                                     FiboRetracementDescriptor,
                                                     FiboFanDescriptor,
                                                     FiboChannelDescriptor,
                                                     FiboTimeZoneDescriptor,
                                                     FiboArcDescriptor,
                                                     FiboExpansionDescriptor,
                                                };

            // Six label tools: four directions plus Buy and Sell.
            ArrowTools = new List<ItemDescriptor>{
                                                     ArrowUpDescriptor,
                                                     ArrowDownDescriptor,
                                                     ArrowRightDescriptor,
                                                     ArrowLeftDescriptor,
                                                     ArrowBuyDescriptor,
                                                     ArrowSellDescriptor,
                                                };

            // Reset Cursor, Text and Image fill the first Left group.
            ResetTools = new List<ItemDescriptor>{
                                                     ResetCursorDescriptor,
                                                     DrawTextDescriptor,
                                                     AddImageDescriptor,
                                                };

            // Options group of the Left area, ending with the Save Chart variant that has
            // sub-items.
            OptionTools = new List<ItemDescriptor>{
                                                      ChartSettingsDescriptor,
                                                      CustomMenuProfilesDescriptor,
                                                      PrintDescriptor,
                                                      SaveChartWithSubItemsDescriptor,
                                                };

            // Indicators group of the Left area. NewsDescriptor follows these items in AllItems
            // but is not part of this list.
            Indicators = new List<ItemDescriptor>{
                                                     IndicatorManagerDescriptor,
                                                     AtsDeployDescriptor,
                                                     AlarmDescriptor,
                                                     ExportToCSVDescriptor,
                                                };

            // Styling pickers for the last Left group.
            ItemsOptions = new List<ItemDescriptor>{
                                                       ObjectTemplateDescription,
                                                       ShowPropertiesDescriptor,
                                                       LinePatternDescriptor,
                                                       ColorDescriptor,
                                                       ThicknessDescriptor,
                                                       };

            // The full catalogue registered with ChartSettingsManager and offered in the profile
            // editor. IdSaveChart is mapped to a template but is not listed here.
            AllItems = new List<ItemDescriptor>
                           {
                               SymbolDescriptor,
                               TimeFrameDescriptor,
                               ChartTypeDescriptor,
                               ZoomInDescriptor,
                               ZoomOutDescriptor,
                               ZoomUserAreaDescriptor,
                               ResetZoomDescriptor,
                               ResetScaleDescriptor,

                               CrosshairDescriptor,
                               InfoBoxDescriptor,
                               EncapsulationDailyDescriptor,
                               EncapsulationWeeklyDescriptor,
                               UpAutoABCDDescriptor,
                               AutoTrendlineUpDescriptor,
                               CandleOverlayDescriptor,

                               AutoSupportLineDescriptor,
                               AutoResistanceLineDescriptor,
                               AutoPivotLineDescriptor,

                               BearishEngulfingDescriptor,
                               BullishEngulfingDescriptor,

                               BearishShootingStarDescriptor,
                               BullishShootingStarDescriptor,
                               BearishDarkCloudCoverDescriptor,
                               BullishPiercingLineDescriptor,
                               BearishTweezerTopsDescriptor,
                               BullishTweezerBottomsDescriptor,
                               BearishEveningStarsDescriptor,
                               BullishMorningStarsDescriptor,
                               SelectAllCandlestickDescriptor,

                               MagnetToolDescriptor,
                               RemoveAllDrawingsDescriptor,
                               UndoDescriptor,
                               RedoDescriptor,

                               AddTrendLineDescriptor,
                               AddHLineDescriptor,
                               AddVLineDescriptor,
                               AddParallelLineDescriptor,
                               AddCircleDescriptor,
                               AddRectangleDescriptor,
                               AddFreeHandDrawDescriptor,
                               AbcdToolDescriptor,
                               AddTrendAngleDescriptor,
                               AddAndrewsPitchforkDescriptor,

                               KingsCrownDescriptor,
                               HeadAndShoulderDescriptor,
                               XABCDDescriptor,
                               TrianglePatternDescriptor,
                               ElliottWaveDescriptor,
                               AbcdeToolsDescriptor,
                               T12345ToolsDescriptor,

                                LorririaFiboRetracementDescriptor,
                               FiboRetracementDescriptor,
                               FiboFanDescriptor,
                               FiboChannelDescriptor,
                               FiboTimeZoneDescriptor,
                               FiboArcDescriptor,
                               FiboExpansionDescriptor,

                               ArrowUpDescriptor,
                               ArrowDownDescriptor,
                               ArrowRightDescriptor,
                               ArrowLeftDescriptor,
                               ArrowBuyDescriptor,
                               ArrowSellDescriptor,

                               ResetCursorDescriptor,
                               DrawTextDescriptor,
                               AddImageDescriptor,

                               ChartSettingsDescriptor,
                               CustomMenuProfilesDescriptor,
                               PrintDescriptor,
                               SaveChartWithSubItemsDescriptor,

                               IndicatorManagerDescriptor,
                               AtsDeployDescriptor,
                               AlarmDescriptor,
                               ExportToCSVDescriptor,
                               NewsDescriptor,

                               ObjectTemplateDescription,
                               ShowPropertiesDescriptor,
                               LinePatternDescriptor,
                               ColorDescriptor,
                               ThicknessDescriptor
                           };

            #region Property Names

            // Property names are taken from expressions instead of literals, so renaming a chart
            // property breaks the build rather than a binding at runtime.
            IsCrosshairActivePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsCrosshairActive);
            // Each call yields the property name from the lambda body, and that name becomes a
            // binding path in BindIsChecked.
            IsInfoboxActivePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsInfoBoxActive);
            IsDailyEnabledPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsDailyEnabled);
            IsWeeklyEnabledPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsWeeklyEnabled);
            MagnetToolPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.MagnetTool);
            IsChartAutoScalePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsChartAutoScale);
            IsBearishEngulfingPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBearishEngulfing);
            IsBearishShootingStarPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBearishShootingStar);
            IsBearishDarkCloudCoverPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBearishDarkCloudCover);
            IsBearishTweezerTopsPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBearishTweezerTops);
            IsBearishEveningStarsPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBearishEveningStars);
            IsBullishEngulfingPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBullishEngulfing);
            IsBullishShootingStarPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBullishShootingStar);
            IsBullishPiercingLinePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBullishPiercingLine);
            IsBullishTweezerBottomsPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBullishTweezerBottoms);
            IsBullishMorningStarsPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsBullishMorningStars);
            // The lambda names the property IsAllcandlestickSelected, so the binding path keeps
            // that exact spelling.
            IsAllCandlestickSelectedPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsAllcandlestickSelected);
            IsAutoSupportLinePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsAutoSupportLine);
            IsAutoResistanceLinePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsAutoResistanceLine);
            IsAutoPivotLinePropertyName = StaticReflection.GetMemberName<ucChart>(o => o.IsAutoPivotLine);
            // ToolAutoSelect is bound to the Reset Cursor context entry, not to an item.
            AutoSelectPropertyName = StaticReflection.GetMemberName<ucChart>(o => o.ToolAutoSelect);

            #endregion

            // The group Ids are fixed GUIDs because saved view states and stored profiles refer to
            // groups by Id. Changing one detaches any saved layout from that group.
            var symbolTools = new GroupDescriptor
                                  {
                                      Id = new Id("{00000000-0000-0000-0001-000000000000}"),
                                      Name = "Symbols",
                                  };
            // ForEach adds the same descriptor objects that the list holds, so the group and the
            // category list share instances.
            SymbolListItems.ForEach(d => symbolTools.Children.Add(d));

            var subChartViewTools = new GroupDescriptor
                                        {
                                            Id = new Id("{00000000-0000-0000-0002-000000000001}"),
                                            Name = "Chart View Tools Sub",
                                            IconUri = ChartToolsIcon
                                        };
            // The only sub-group left out of DefaultProfileViewState, so it keeps the wrap state
            // that a new GroupViewModel starts with.
            ChartViewTools.ForEach(d => subChartViewTools.Children.Add(d));

            var subAutoTools = new GroupDescriptor
                                   {
                                       Id = new Id("{00000000-0000-0000-0007-000000000001}"),
                                       Name = "Smart Tools Sub",
                                       ToolTip = "Smart Tools",
                                       IconUri = AutoToolsIcon
                                   };
            // Every sub-group except Chart View Tools Sub carries a ToolTip. The Symbols group and
            // the Left groups carry none.
            AutoTools.ForEach(descriptor => subAutoTools.Children.Add(descriptor));

            var subCandlestickTools = new GroupDescriptor
                                          {
                                              Id = new Id("{00000000-0000-0000-0008-000000000001}"),
                                              Name = "Candlestick Tools Sub",
                                              ToolTip = "Candlestick Tools",
                                              IconUri = CandlestickToolsIcon
                                          };
            // Receives all eleven candlestick items.
            CandlestickTools.ForEach(descriptor => subCandlestickTools.Children.Add(descriptor));

            var subLineTools = new GroupDescriptor
                                   {
                                       Id = new Id("{00000000-0000-0000-0003-000000000001}"),
                                       Name = "Line Tools Sub",
                                       ToolTip = "Line Tools",
                                       IconUri = LineToolsIcon
                                   };
            LineTools.ForEach(d => subLineTools.Children.Add(d));

            var subPatterns = new GroupDescriptor
                                  {
                                      Id = new Id("{00000000-0000-0000-0004-000000000001}"),
                                      Name = "Patterns Sub",
                                      IconUri = PatternToolsIcon,
                                      ToolTip = "Patterns"
                                  };
            PatternsTools.ForEach(descriptor => subPatterns.Children.Add(descriptor));

            var subFiboTools = new GroupDescriptor
                                   {
                                       Id = new Id("{00000000-0000-0000-0005-000000000001}"),
                                       Name = "Fibo Tools Sub",
                                       ToolTip = "Fibo Tools",
                                       IconUri = FiboToolsIcon
                                   };
            FiboTools.ForEach(descriptor => subFiboTools.Children.Add(descriptor));

            var subArrowTools = new GroupDescriptor
                                    {
                                        Id = new Id("{00000000-0000-0000-0006-000000000001}"),
                                        Name = "Labels Sub",
                                        ToolTip = "Labels",
                                        IconUri = ArrowToolsIcon
                                    };
            ArrowTools.ForEach(descriptor => subArrowTools.Children.Add(descriptor));

            // Shares the name "Symbols" with symbolTools but has a distinct Id, and Id is what
            // state lookups use.
            var resetTools = new GroupDescriptor
                                 {
                                     Id = new Id("{11111111-0000-0000-0001-000000000000}"),
                                     Name = "Symbols",
                                 };
            // Left area groups hold items directly, so CreateViewModels adds their items without
            // an Is Wrapped entry.
            ResetTools.ForEach(descriptor => resetTools.Children.Add(descriptor));

            var optionsTools = new GroupDescriptor
                                   {
                                       Id = new Id("{11111111-0000-0000-0002-000000000000}"),
                                       Name = "Options",
                                   };
            OptionTools.ForEach(descriptor => optionsTools.Children.Add(descriptor));

            var indicatorTools = new GroupDescriptor
                                     {
                                         Id = new Id("{11111111-0000-0000-0003-000000000000}"),
                                         Name = "Indicators",
                                     };
            Indicators.ForEach(descriptor => indicatorTools.Children.Add(descriptor));

            var itemsOptions = new GroupDescriptor
                                   {
                                       Id = new Id("{11111111-0000-0000-0004-000000000000}"),
                                       Name = "Items Options",
                                   };
            ItemsOptions.ForEach(descriptor => itemsOptions.Children.Add(descriptor));

            // The built-in profile cannot be modified. Its user layout is stored in
            // ChartSettingsManager.DefaultProfileState rather than on the profile.
            DefaultProfile = new CommandProfile
            {
                Name = "Default",
                IsModifiable = false,
            };
            // The top area nests each sub-group inside an outer group, which makes the sub-groups
            // wrappable in CreateViewModels. Groups in the left area hold items directly.
            DefaultProfile.Tree.Add(new AreaDescriptor
                                        {
                                            Name = TopMenu,
                                            Groups =
                                                {
                                                    symbolTools,
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0002-000000000000}"),
                                                            Name = "Chart View Tools",
                                                            Children = { subChartViewTools }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0007-000000000000}"),
                                                            Name = "Smart Tools",
                                                            Children = { subAutoTools }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0008-000000000000}"),
                                                            Name = "Bearish Candlestick Tools",
                                                            Children = { subCandlestickTools }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0003-000000000000}"),
                                                            Name = "Line Tools",
                                                            Children = { subLineTools }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0004-000000000000}"),
                                                            Name = "Patterns",
                                                            Children = { subPatterns }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0005-000000000000}"),
                                                            Name = "Fibo Tools",
                                                            Children = { subFiboTools }
                                                        },
                                                    new GroupDescriptor
                                                        {
                                                            Id = new Id("{00000000-0000-0000-0006-000000000000}"),
                                                            Name = "Labels",
                                                            Children = { subArrowTools }
                                                        },
                                                },
                                        });
            // The Left area is added second. ApplyTree matches areas by name, so the order of
            // these two areas has no effect on the result.
            DefaultProfile.Tree.Add(new AreaDescriptor
                                        {
                                            Name = LeftMenu,
                                            Groups =
                                                {
                                                    resetTools,
                                                    optionsTools,
                                                    indicatorTools,
                                                    itemsOptions
                                                }
                                        });

            // By default all sub-groups except Chart View Tools start wrapped. This state is used
            // when no layout has been saved for the built-in profile.
            DefaultProfileViewState = new ProfileViewState
                                      {
                                          GroupViewsState = new SerializableDictionary<Id, GroupViewState>
                                              {
                                                { subLineTools.Id, new GroupViewState{IsWrapped = true}  },
                                                { subPatterns.Id, new GroupViewState {IsWrapped = true } },
                                                { subFiboTools.Id, new GroupViewState{IsWrapped = true} },
                                                { subArrowTools.Id, new GroupViewState{IsWrapped = true} },
                                                { subAutoTools.Id, new GroupViewState{IsWrapped = true} },
                                                { subCandlestickTools.Id, new GroupViewState{IsWrapped = true} },
                                              },
                                      };
            // Because the static profile keeps this object as its ViewState, LoadLayoutCommand's
            // CanExecute sees a non-null state for the built-in profile.
            // LoadViewStateConsideringDefault reads DefaultProfileViewState directly instead.
            DefaultProfile.ViewState = DefaultProfileViewState;
            // Registers the two area names the profile editor can place groups in. They must match
            // TopMenu and LeftMenu, which ApplyTree compares against.
            ChartSettingsManager.Positions.Add(TopMenu);
            ChartSettingsManager.Positions.Add(LeftMenu);
            // Runs once per AppDomain as part of the static constructor, before any instance
            // exists. ShowCommandsExecute later passes ChartSettingsManager.Items to the editor as
            // AvailableCommands.
            AllItems.ForEach(ChartSettingsManager.AddItem);
        }

        /// <summary>
        /// Creates the toolbar collections and commands for one chart. The settings manager is
        /// assigned last, which works because the command delegates read it only when they run. The
        /// menus stay empty until OnLoaded applies a profile.
        /// </summary>
        public ChartCustomMenuVM(ucChart viewModel)
        {
            // Stored first, because the command delegates and ApplyCommandBinding read it.
            _viewModel = viewModel;
            // Both collections start empty. ApplyTree fills them after OnLoaded picks a profile.
            TopMenuItems = new ObservableCollection<GroupViewModel>();
            LeftMenuItems = new ObservableCollection<GroupViewModel>();
            // New ViewCommand objects. Their IsViewAttached gates the Save and Load Layout
            // commands until a view attaches.
            SaveLayoutViewCommand = new ViewCommand();
            LoadLayoutViewCommand = new ViewCommand();
            // Save stores the built-in profile's layout in DefaultProfileState instead of on
            // DefaultProfile itself, because that profile is static, shared by every chart and not
            // modifiable. Any other profile keeps its layout in its own ViewState.
            SaveLayoutCommand = new DelegateCommand(
                delegate
                    {
                        // Captures the toolbar exactly as it is displayed now, including the tray
                        // arrangement that the view returns.
                        var state = SaveViewState();
                        // object.Equals handles null and then calls CommandProfile's own Equals,
                        // which is reference equality unless that type overrides it.
                        if (Equals(_selectedProfile, DefaultProfile))
                        {
                            // DefaultProfileState lives on the shared settings manager, so a
                            // layout saved from one chart becomes the built-in layout that every
                            // chart loads next.
                            _chartSettingsManager.DefaultProfileState = state;
                        }
                        else
                        {
                            // For a stored profile the state lands on the profile object, which
                            // the Save call below then persists.
                            _selectedProfile.ViewState = state;
                        }
                        // Persists all settings at once, including every other profile.
                        _chartSettingsManager.Save();
                    },
                o => SaveLayoutViewCommand.IsViewAttached
                                                    );
            // Load Layout reapplies the current profile's saved layout. For the built-in profile
            // it uses the stored state or the static default.
            LoadLayoutCommand = new DelegateCommand(
                   delegate
                   {
                       LoadViewStateConsideringDefault();

                   },
               o => _selectedProfile.ViewState != null && LoadLayoutViewCommand.IsViewAttached);
            // The profile editor is disabled inside an expert workspace, as decided by
            // CanExecuteCommand.
            ShowCommandsCommand = new DelegateCommand(ShowCommandsExecute, CanExecuteCommand);
            // Read from the global core. This is the same manager that the menu of every chart
            // uses.
            _chartSettingsManager = Core.GlobalCore.ChartSettingsManager;
        }

        /// <summary>
        /// Returns false only when the full chain from chart to parent window to MWI parent exists
        /// and that parent is an expert workspace. If any link is null, the command stays enabled.
        /// </summary>
        private bool CanExecuteCommand(object obj)
        {
            // Each && reads the next link only after the previous one proved non-null, so no link
            // is read through a null reference.
            if (_viewModel != null && _viewModel.ParentWindow != null && _viewModel.ParentWindow.MwiParent != null &&
                _viewModel.ParentWindow.MwiParent.IsExpertWorkspace)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initial layout after the first build. The built-in profile falls back to the static
        /// defaults when nothing has been saved yet. Any other profile without a saved layout keeps
        /// the freshly built arrangement.
        /// </summary>
        private void InitLoad()
        {
            // Example: once a layout for the built-in profile has been saved on any chart, every
            // chart opening with that profile gets it. Before that, DefaultProfileViewState wraps
            // six sub-groups.
            if (Equals(_selectedProfile, DefaultProfile))
            {
                LoadViewState(_chartSettingsManager.DefaultProfileState ?? DefaultProfileViewState);
            }
            else
            {
                // A stored profile without a ViewState keeps the wrap states that its new view
                // models start with, and the tray layout is left alone.
                if (_selectedProfile.ViewState != null)
                {
                    LoadViewState(_selectedProfile.ViewState);
                }
            }
        }

        /// <summary>
        /// Captures the tray layout from the view together with one state per group and sub-group,
        /// keyed by group Id.
        /// </summary>
        private ProfileViewState SaveViewState()
        {
            // This is a direct cast. If the view returns null, TraysState is null and
            // LoadViewState later skips the tray step. Any other type throws InvalidCastException.
            var state = new ProfileViewState
                            {
                                TraysState = (ToolBarTrayState)SaveLayoutViewCommand.Execute(null)
                            };

            // A new dictionary on every call, so states of groups removed from the tree are not
            // carried over.
            var groupStates = new SerializableDictionary<Id, GroupViewState>();
            // Union removes only repeated view-model instances. If the same Id appears in two
            // groups, Add throws, so group Ids must be unique across both menus.
            foreach (var gw in TopMenuItems.Union(LeftMenuItems))
            {
                // Example: with the built-in tree, the Top area gives eight groups and seven
                // sub-groups and the Left area four groups, so the state holds nineteen entries.
                groupStates.Add(gw.Id, gw.SaveViewState());
                // Only two levels are recorded: top-level groups and their direct sub-groups. That
                // is all CreateViewModels builds.
                foreach (var subGroupMenuItems in gw.Children.OfType<GroupViewModel>())
                {
                    // OfType skips ItemViewModel children, so only sub-groups are recorded at this
                    // level.
                    groupStates.Add(subGroupMenuItems.Id, subGroupMenuItems.SaveViewState());
                }
            }

            state.GroupViewsState = groupStates;
            return state;
        }

        /// <summary>
        /// Applies saved states by group Id. Groups without an entry keep their current state, and
        /// entries for groups that no longer exist are ignored.
        /// </summary>
        private void LoadViewState(ProfileViewState viewState)
        {
            // Copied into a plain Dictionary so TryGetValue can be used. The keys come from a
            // dictionary, so ToDictionary cannot meet a duplicate.
            var stateDictionary = viewState.GroupViewsState.ToDictionary(pair => pair.Key,
                                                                                              pair =>
                                                                                              pair.Value);

            // Union yields each view model once. Top groups are visited before Left groups.
            foreach (var gw in TopMenuItems.Union(LeftMenuItems))
            {
                GroupViewState state;
                // Example: DefaultProfileViewState has entries only for sub-groups, so applying it
                // changes the sub-groups while the outer groups keep their state.
                if (stateDictionary.TryGetValue(gw.Id, out state))
                {
                    gw.LoadViewState(state);
                }
                // Sub-group lookups run even when the parent had no entry, because states are
                // keyed by Id regardless of nesting.
                foreach (var subGroupMenuItems in gw.Children.OfType<GroupViewModel>())
                {
                    GroupViewState subState;
                    if (stateDictionary.TryGetValue(subGroupMenuItems.Id, out subState))
                    {
                        subGroupMenuItems.LoadViewState(subState);
                    }
                }
            }
            // The tray layout is optional. Without it, only the per-group states are applied.
            if (viewState.TraysState != null)
            {
                // Tray restoration runs after the group states, so it acts on groups that already
                // carry their loaded wrap states.
                LoadLayoutViewCommand.Execute(viewState.TraysState);
            }
        }

        /// <summary>
        /// Replaces a menu only when its area appears in the tree. Areas with other names are
        /// ignored, and a missing Top or Left area leaves that menu as it was.
        /// </summary>
        private void ApplyTree(List<AreaDescriptor> tree)
        {
            // If a tree holds two Top areas, the later one wins, because each match clears the
            // collection first. Example: areas Top, Left, Top leave TopMenuItems with only the
            // groups of the third area.
            foreach (var areaDescriptor in tree)
            {
                if (areaDescriptor.Name == TopMenu)
                {
                    // Clearing discards every old group view model, together with any state it
                    // held. That is why ShowCommandsExecute captures SaveViewState before the
                    // dialog can trigger a rebuild.
                    TopMenuItems.Clear();
                    foreach (var group in areaDescriptor.Groups)
                    {
                        // Groups are added in tree order, which is also their display order.
                        TopMenuItems.Add(CreateViewModels(group));
                    }
                }
                else if (areaDescriptor.Name == LeftMenu)
                {
                    // The Left collection is rebuilt the same way, whether or not a Top area was
                    // present.
                    LeftMenuItems.Clear();
                    foreach (var group in areaDescriptor.Groups)
                    {
                        LeftMenuItems.Add(CreateViewModels(group));
                    }
                }
            }
        }

        /// <summary>
        /// Builds one group view model. Child groups become wrappable sub-groups, and item
        /// descriptors become items. Only two levels are supported: inside a sub-group every child
        /// is cast to ItemDescriptor, so a deeper group would throw InvalidCastException.
        /// </summary>
        private GroupViewModel CreateViewModels(GroupDescriptor area)
        {
            // The outer view model. Children are added below in the order of area.Children.
            var groupViewModel = new GroupViewModel(area);

            foreach (var node in area.Children)
            {
                // Each node is either a group or an item. A group becomes a wrappable child with
                // its own context menu.
                var @group = node as GroupDescriptor;
                if (@group != null)
                {
                    // IsWrappable is set only on sub-groups, so top-level groups never get the Is
                    // Wrapped toggle.
                    var childGroupViewModel = new GroupViewModel(group)
                                                 {
                                                     IsWrappable = true
                                                 };
                    // The "Is Wrapped" context entry and the sub-group's IsWrapped are tied
                    // together by a two-way binding, so toggling either one updates the other.
                    var contextItemViewModel = new ContextItemViewModel(childGroupViewModel) { Header = "Is Wrapped", IsCheckable = true };
                    // The context entry is the binding source. UpdateSourceTrigger.PropertyChanged
                    // sends each change of IsWrapped back to IsChecked immediately.
                    Binding binding = new Binding
                                          {
                                              Source =
                                                  contextItemViewModel,
                                              Path =
                                                  new PropertyPath
                                                      (ContextItemViewModel.IsCheckedProperty.Name),
                                              Mode = BindingMode.TwoWay,
                                              UpdateSourceTrigger
                                                  =
                                                  UpdateSourceTrigger.PropertyChanged
                                          };

                        
                    // The sub-group is the binding target, which BindingOperations requires to be
                    // a DependencyObject. When the binding activates, the entry's IsChecked is
                    // copied into IsWrapped, so the sub-group starts with the entry's value until
                    // LoadViewState applies a saved state.
                    BindingOperations.SetBinding
                        (childGroupViewModel,
                         GroupViewModel.
                             IsWrappedProperty,
                         binding);
                    // The entry is placed in the sub-group's own context menu, not in the outer
                    // group's menu.
                    childGroupViewModel.ContextMenuItems.Add(contextItemViewModel);
                    groupViewModel.Children.Add(childGroupViewModel);

                    
                    // Items inside the sub-group go through the same template lookup as the
                    // top-level items handled below.
                    foreach (var descriptor in @group.Children.Cast<ItemDescriptor>())
                    {
                        ViewTemplate viewTemplate = ViewTemplate.None;
                        // Ids without an entry in IdToViewTemplate are skipped silently, so a new
                        // command needs an entry there before it will appear.
                        if (IdToViewTemplate.TryGetValue(descriptor.Id, out viewTemplate))
                        {
                            var vm = new ItemViewModel(descriptor, viewTemplate);
                            ApplyCommandBinding(vm);
                            // These items land in the sub-group, not in groupViewModel.
                            childGroupViewModel.Children.Add(vm);
                        }
                    }
                }
                else
                {
                    // Any node that is not a group must be an ItemDescriptor, otherwise the cast
                    // throws.
                    var @item = (ItemDescriptor)node;
                    {
                        // Same lookup as for the sub-group items. An Id without a template is
                        // dropped.
                        ViewTemplate viewTemplate = ViewTemplate.None;
                        if (IdToViewTemplate.TryGetValue(item.Id, out viewTemplate))
                        {
                            var vm = new ItemViewModel(item, viewTemplate);
                            ApplyCommandBinding(vm);
                            // Top-level items are added directly to the outer group, so they are
                            // never wrappable.
                            groupViewModel.Children.Add(vm);
                        }
                    }
                }
            }
            // The caller adds the result to TopMenuItems or LeftMenuItems.
            return groupViewModel;
        }

        /// <summary>
        /// Wires an item either to a chart command or to a chart property. Checkbox items get a
        /// two-way IsChecked binding to a property of the chart, named through StaticReflection.
        /// Template-driven items (Symbol, Timeframe, Chart Type, style pickers, ATS, News, save
        /// with sub-items) get the chart as DataContext so their templates can bind directly. Ids
        /// not listed here are left unbound.
        /// </summary>
        private void ApplyCommandBinding(ItemViewModel item)
        {
            // Every Id mapped in IdToViewTemplate has a case here, so each item that is built gets
            // a command, a DataContext or an IsChecked binding. A new template entry also needs a
            // case to do anything.
            switch (item.Id)
            {
                case IdSymbol:
                case IdTimeframe:
                case IdChartType:
                    item.DataContext = _viewModel;
                    break;
                case IdZoomIn:
                    // The command object is read from the chart once, when the item is built, and
                    // the item keeps that reference until ApplyTree builds a new item.
                    item.Command = _viewModel.ZoomInCommand;
                    break;
                case IdZoomOut:
                    item.Command = _viewModel.ZoomOutCommand;
                    break;
                case IdCandleOverlay:
                    item.Command = _viewModel.OverlayBarsCommand;
                    break;
                case IdZoomUserArea:
                    item.Command = _viewModel.ZoomUserAreaCommand;
                    break;
                case IdZoomReset:
                    item.Command = _viewModel.ResetZoomCommand;
                    break;
                case IdScaleReset:
                    // ScaleReset, Crosshair and InfoBox get only the binding and no DataContext.
                    // The explicit Source in BindIsChecked still connects them to this chart.
                    BindIsChecked(IsChartAutoScalePropertyName, item);
                    break;
                case IdCrosshair:
                    BindIsChecked(IsCrosshairActivePropertyName, item);
                    break;
                case IdCompare:
                    item.Command = _viewModel.CompareSymbolsCommand;
                    break;
                case IdInfoBox:
                    BindIsChecked(IsInfoboxActivePropertyName, item);
                    break;
                case IdEncapsulationDaily:
                    item.DataContext = _viewModel;
                    // Most checkbox cases set the DataContext and then bind. The two steps are
                    // independent, so their order does not matter.
                    BindIsChecked(IsDailyEnabledPropertyName, item);
                    break;
                case IdEncapsulationWeekly:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsWeeklyEnabledPropertyName, item);
                    break;
                case IdUpAutoABCD:
                    item.DataContext = _viewModel;
                    // Smart Fibonacci and Smart Trendline get both a command and the chart as
                    // DataContext.
                    item.Command = _viewModel.UpAutoAbcdToolCommand;
                    break;
                case IdAutoTrendlineUp:
                    item.DataContext = _viewModel;
                    item.Command = _viewModel.AutoTrendlineUpToolCommand;
                    break;
                case IdAutoSupportLine:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsAutoSupportLinePropertyName, item);
                    break;
                case IdAutoResistanceLine:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsAutoResistanceLinePropertyName, item);
                    break;
                case IdAutoPivotLine:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsAutoPivotLinePropertyName, item);
                    break;
                case IdBearishEngulfing:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBearishEngulfingPropertyName, item);

                    break;
                case IdBearishShootingStar:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBearishShootingStarPropertyName, item);
                    break;
                case IdBearishDarkCloudCover:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBearishDarkCloudCoverPropertyName, item);
                    break;
                case IdBearishTweezerTops:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBearishTweezerTopsPropertyName, item);
                    break;
                case IdBearishEveningStars:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBearishEveningStarsPropertyName, item);
                    break;
                case IdBullishEngulfing:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBullishEngulfingPropertyName, item);
                    break;
                case IdBullishShootingStar:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBullishShootingStarPropertyName, item);
                    break;
                case IdBullishPiercingLine:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBullishPiercingLinePropertyName, item);
                    break;
                case IdBullishTweezerBottoms:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBullishTweezerBottomsPropertyName, item);
                    break;
                case IdBullishMorningStars:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsBullishMorningStarsPropertyName, item);
                    break;
                case IdSelectAllCandlestic:
                    item.DataContext = _viewModel;
                    BindIsChecked(IsAllCandlestickSelectedPropertyName, item);
                    break;
                case IdMagnet:
                    item.DataContext = _viewModel;
                    BindIsChecked(MagnetToolPropertyName, item);
                    break;
                case IdRemoveAllDrawing:
                    item.Command = _viewModel.RemoveAllDrawingsCommand;
                    break;
                case IdUndo:
                    item.Command = _viewModel.UndoCommand;
                    break;
                case IdRedo:
                    item.Command = _viewModel.RedoCommand;
                    break;
                case IdAddTrendLine:
                    item.Command = _viewModel.AddTrendLineCommand;
                    break;
                case IdHLine:
                    item.Command = _viewModel.AddHLineCommand;
                    break;
                case IdVLine:
                    item.Command = _viewModel.AddVLineCommand;
                    break;
                case IdParallelLine:
                    item.Command = _viewModel.AddParallelLineCommand;
                    break;
                case IdCicrcle:
                    item.Command = _viewModel.AddCircleCommand;
                    break;
                case IdRectangle:
                    item.Command = _viewModel.AddRectangleCommand;
                    break;
                case IdAndrewsPitchFork:
                    item.Command = _viewModel.AddAndrewsPithforkCommand;
                    break;
                case IdFreeeHand:
                    item.Command = _viewModel.AddFreeHandDrawCommand;
                    break;
                case IdAbcdTool:
                    item.Command = _viewModel.AddAbcdToolCommand;
                    break;
                case IdTrendAngle:
                    item.Command = _viewModel.AddTrendAngleCommand;
                    break;
                case IdKingsCrown:
                    item.Command = _viewModel.AddKingsCrownCommand;
                    break;
                case IdHeadAndShoulder:
                    item.Command = _viewModel.AddHeadAndShoulderCommand;
                    break;
                case IdXabcd:
                    item.Command = _viewModel.AddXabcdCommand;
                    break;
                case IdTrianglePattern:
                    item.Command = _viewModel.AddTrianglePatternCommand;
                    break;
                case IdElliottWave:
                    item.Command = _viewModel.AddElliottWaveCommand;
                    break;
                case IdAbcdeTools:
                    item.Command = _viewModel.AddAabcdeToolsCommand;
                    break;
                case Id12345Tools:
                    item.Command = _viewModel.Add12345ToolsCommand;
                    break;
                case IdLORRIRIAFiboRetracement:
                    item.Command = _viewModel.AddLORRIRIAFiboRetracementCommand;
                    break;
                case IdFiboRetracement:
                    item.Command = _viewModel.AddFiboRetracementCommand;
                    break;
                case IdFiboFan:
                    item.Command = _viewModel.AddFiboFanCommand;
                    break;
                case IdFiboChannel:
                    item.Command = _viewModel.AddFiboChannelCommand;
                    break;
                case IdFiboTimeZone:
                    item.Command = _viewModel.AddFiboTimeZoneCommand;
                    break;
                case IdFiboArc:
                    item.Command = _viewModel.AddFiboArcCommand;
                    break;
                case IdFiboExpansion:
                    item.Command = _viewModel.AddFiboExpansionCommand;
                    break;
                case IdArrowUp:
                    item.Command = _viewModel.AddArrowUpCommand;
                    break;
                case IdArrowDown:
                    // Some arrow Ids map to chart commands with different short names: Down to
                    // AddArrowDnCommand and, below, Left to AddArrowLfCommand.
                    item.Command = _viewModel.AddArrowDnCommand;
                    break;
                case IdArrowRight:
                    item.Command = _viewModel.AddArrowRgCommand;
                    break;
                case IdArrowLeft:
                    item.Command = _viewModel.AddArrowLfCommand;
                    break;
                case IdArrowBuy:
                    item.Command = _viewModel.AddArrowBuyCommand;
                    break;
                case IdArrowSell:
                    item.Command = _viewModel.AddArrowSellCommand;
                    break;
                case IdResetCursor:
                    item.Command = _viewModel.ResetCursorCommand;
                    break;
                case IdDrawText:
                    item.Command = _viewModel.DrawTextCommand;
                    break;
                case IdImage:
                    item.Command = _viewModel.AddImageCommand;
                    break;
                case IdChartSettings:
                    item.Command = _viewModel.ChartSettingsCommand;
                    break;
                case IdCustomMenuProfiles:
                    // The profile editor command belongs to this class, not to the chart.
                    item.Command = ShowCommandsCommand;
                    break;
                case IdPrint:
                    item.Command = _viewModel.PrintCommand;
                    break;
                case IdSaveChart:
                    // Reached only when a tree contains IdSaveChart, which no default group does.
                    item.Command = _viewModel.SaveChartCommand;
                    break;
                case IdIndicatorsManager:
                    item.Command = _viewModel.IndicatorsManagerCommand;
                    break;
                case IdATSDeploy:
                    item.Command = _viewModel.ATSDeployCommand;
                    // ATS Deploy and News set both Command and DataContext, for their own
                    // templates.
                    item.DataContext = _viewModel;
                    break;
                case IdAlarm:
                    item.Command = _viewModel.AlarmCommand;
                    break;
                case IdExportToCSV:
                    item.Command = _viewModel.ExportToCSVCommand;
                    break;
                case IdNews:
                    item.Command = _viewModel.NewsCommand;
                    item.DataContext = _viewModel;
                    break;
                case IdShowProperties:
                    item.Command = _viewModel.ShowPropertiesCommand;
                    break;
                case IdLinePattern:
                case IdObjectTemplate:
                case IdColor:
                case IdThickness:
                    // The four styling pickers share one case and receive only the chart as
                    // DataContext.
                    item.DataContext = _viewModel;
                    break;
                case IdSaveChartWithSubItems:
                    // The Save Chart variant with sub-items gets no Command from this switch.
                    item.DataContext = _viewModel;
                    break;
            }

            // Context entries are matched by their own Ids: Reset Cursor carries the auto-select
            // toggle, and the profiles item carries Save and Load Layout.
            foreach (var contextItemViewModel in item.ContextMenuItems)
            {
                // Runs for every item after the Id switch. Most items have no context entries, so
                // for them the loop does nothing.
                switch (contextItemViewModel.Id)
                {
                    case IdToolsAutoSelect:
                        // Marks the entry as a toggle, then binds it two-way to ToolAutoSelect on
                        // the chart.
                        contextItemViewModel.IsCheckable = true;
                        BindIsChecked(AutoSelectPropertyName, contextItemViewModel);
                        break;

                    case IdSaveLayout:
                        // These are this instance's commands, so Save or Load Layout acts on the
                        // chart whose menu was clicked.
                        contextItemViewModel.Command = SaveLayoutCommand;
                        break;
                    case IdLoadLayout:
                        contextItemViewModel.Command = LoadLayoutCommand;
                        break;
                }
            }
        }

        /// <summary>
        /// The binding source is the chart, set explicitly, so the item's DataContext does not
        /// affect which object is bound.
        /// </summary>
        private void BindIsChecked(string propertyName, ItemViewModel item)
        {
            // No UpdateSourceTrigger is given, so the binding uses the default trigger of
            // ItemViewModel.IsCheckedProperty.
            var binding = new Binding(propertyName) { Source = _viewModel, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(item, ItemViewModel.IsCheckedProperty, binding);
        }

        private void BindIsChecked(string propertyName, ContextItemViewModel item)
        {
            // The same binding for context entries, which have their own IsCheckedProperty.
            var binding = new Binding(propertyName) { Source = _viewModel, Mode = BindingMode.TwoWay };
            BindingOperations.SetBinding(item, ContextItemViewModel.IsCheckedProperty, binding);
        }

        /// <summary>
        /// Opens the profile editor as a modal dialog. The current layout is captured before the
        /// dialog opens, because applying a profile clears and recreates the group view models that
        /// SaveViewState reads.
        /// </summary>
        private void ShowCommandsExecute(object obj)
        {
            // Header icons come first, so they lead the editor's list ahead of the item icons.
            var groupIconsUri = new List<Uri>
                                           {
                                               PatternToolsIcon,
                                               FiboToolsIcon,
                                               LineToolsIcon,
                                               ChartToolsIcon,
                                               ArrowToolsIcon
                                           };
            // Only items that have an icon contribute. Items such as Symbol, News, Color and
            // Thickness have no IconUri and are dropped here.
            List<Uri> iconUris =
                AllItems.Select(descriptor => descriptor.IconUri).Where(uri => uri != null).Select(
                    uri => (Uri)uri).ToList();
            // Union also removes repeated URIs, such as the two retracement items that share
            // FiboRetracements.svg.
            var groupIcons = groupIconsUri.Union(iconUris).ToList();

            // Captured before the dialog opens and later handed to ApplyProfile, possibly for
            // every chart.
            ProfileViewState state = SaveViewState();

            // The built-in profile is always listed first and is never part of the stored
            // profiles.
            List<CommandProfile> profiles = new List<CommandProfile>(new[] { DefaultProfile });
            // Stored profiles follow in the order the settings manager holds them.
            profiles.AddRange(_chartSettingsManager.Profiles);
            // Flags the built-in profile as default only when no stored profile claims it. Nothing
            // shown here clears the flag again once it is set.
            if (_chartSettingsManager.Profiles.All(profile => !profile.IsDefault))
            {
                // Example: with no stored profiles, All returns true for the empty sequence, so
                // the built-in profile is flagged as default.
                DefaultProfile.IsDefault = true;
            }
            // Selected is matched by name, so the dialog gets the instance that is actually in its
            // list. A null current profile is passed through unchanged as null.
            CommandsViewModel vm = new CommandsViewModel(new CommandsConfiguration
                                                             {
                                                                 Profiles
                                                                     =
                                                                     profiles,
                                                                 Selected =
                                                                     _selectedProfile == null
                                                                         ? _selectedProfile : profiles.FirstOrDefault(p => p.Name.Equals(_selectedProfile.Name)),
                                                                 AvailableCommands =
                                                                     ChartSettingsManager
                                                                     .Items.ToList(),
                                                                 GroupIcons = groupIcons
                                                             }, _chartSettingsManager);

            var view = new CommandsView { DataContext = vm };
            // ShowDialog blocks until the editor closes, so Apply and ApplyAll are read only after
            // the user has chosen.
            view.ShowDialog();

            // Apply affects only this chart. ApplyAll pushes the selected profile to every chart,
            // and each of them receives the state captured from this chart. Any other outcome
            // counts as cancel.
            if (vm.Apply)
            {
                // If the same profile is kept, ApplyProfile reapplies the captured state. If
                // another profile was chosen, that profile's own layout is used instead.
                ApplyProfile(vm.SelectedProfile, state);
            }
            else if (vm.ApplyAll)
            {
                // Each chart rebuilds through its own CommandsVM, so its command bindings point at
                // that chart and not at this one.
                foreach (var chart in Core.GlobalCore.MainWindow.AllCharts)
                {
                    // This loop includes the current chart, so ApplyProfile runs once for each
                    // chart in AllCharts.
                    chart.CommandsVM.ApplyProfile(vm.SelectedProfile, state);
                }
            }
            else
            {
                // On cancel, the stored profiles are discarded and reloaded from settings, which
                // throws away any unsaved edits made in the dialog.
                _chartSettingsManager.Profiles.Clear();
                _chartSettingsManager.LoadSettings();
                // The built-in profile is static and is not reloaded, so it keeps its instance.
                // Any other selection has to be found again among the new instances.
                if (_selectedProfile != null && !Equals(_selectedProfile, DefaultProfile))
                {
                    var selectedName = _selectedProfile.Name;
                    // Matched by name. If settings no longer hold such a profile, the old instance
                    // stays selected.
                    _selectedProfile = _chartSettingsManager.Profiles.FirstOrDefault(p => p.Name.Equals(selectedName)) ?? _selectedProfile;
                }
            }
        }

        /// <summary>
        /// Rebuilds the menus from newProfile's tree and then restores a layout. When the profile
        /// changes, its own saved state is loaded, but only if it has one. When the profile is
        /// unchanged, the state s (captured before the rebuild) is reapplied so the current
        /// arrangement survives the edit.
        /// </summary>
        public void ApplyProfile(CommandProfile newProfile, ProfileViewState s)
        {
            bool profileChanged = false;
            // Compared with Equals, so whether the same profile counts as a "change" depends on
            // CommandProfile's equality. Reference equality, for example, would treat a reloaded
            // instance with the same name as a new profile.
            if (!Equals(_selectedProfile, newProfile))
            {
                // Example: switching from a stored profile to DefaultProfile sets profileChanged,
                // so the built-in layout is loaded instead of s.
                _selectedProfile = newProfile;
                profileChanged = true;
                SelectedMenuName = _selectedProfile.Name;
                // Copied to the chart as well as kept here, so the chart can store the menu name
                // and pass it back through OnLoaded next time.
                _viewModel.SelectedMenuName = _selectedProfile.Name;
            }
            // Runs even when the profile is the same, because its tree may have been edited in the
            // dialog.
            ApplyTree(newProfile.Tree);
            if (profileChanged)
            {
                // This checks the profile's own ViewState even for the built-in profile, which the
                // static constructor set to DefaultProfileViewState. Other profiles without a
                // ViewState keep the fresh arrangement, and s is not used.
                if (_selectedProfile.ViewState != null)
                {
                    // Loads the new profile's layout from the right place, so the built-in profile
                    // takes DefaultProfileState when one has been saved.
                    LoadViewStateConsideringDefault();
                }
            }
            else
            {
                // s comes from SaveViewState before the dialog opened. Group ids that no longer
                // exist in the edited tree are simply not matched.
                LoadViewState(s);
            }
        }

        /// <summary>
        /// Picks the layout source for the current profile. A non-default profile must have a
        /// non-null ViewState at this point. LoadLayoutCommand's CanExecute and ApplyProfile both
        /// check this before calling.
        /// </summary>
        private void LoadViewStateConsideringDefault()
        {
            if (Equals(_selectedProfile, DefaultProfile))
            {
                // The static default is used only while nothing has been saved for the built-in
                // profile.
                LoadViewState(_chartSettingsManager.DefaultProfileState ?? DefaultProfileViewState);
            }
            else
            {
                // Applies the stored profile's own ViewState, including its tray layout if one was
                // saved.
                LoadViewState(_selectedProfile.ViewState);
            }
        }

        /// <summary>
        /// Set by the first OnLoaded call so that later Loaded events don't rebuild the menus or
        /// overwrite the profile the user has chosen since.
        /// </summary>
        private bool _wasLoaded;

        /// <summary>
        /// Picks the profile to show, in this order: the stored profile whose name matches, then
        /// the stored profile flagged IsDefault, then the built-in DefaultProfile. An empty or null
        /// name skips straight to the IsDefault lookup.
        /// </summary>
        public void OnLoaded(string name)
        {
            // Later Loaded events return here, so a chart that is loaded again keeps its menus and
            // its profile.
            if (_wasLoaded)
            {
                return;
            }
            _wasLoaded = true;
            // The name is kept even when no stored profile matches it, so SelectedMenuName can
            // name a profile other than the one shown.
            SelectedMenuName = name;
            // FirstOrDefault takes the earliest match, so among stored profiles with equal names
            // the first one wins. String.Equals compares ordinally and is case-sensitive.
            _selectedProfile =
                _chartSettingsManager.Profiles.FirstOrDefault(
                    profile =>
                    !string.IsNullOrEmpty(SelectedMenuName) && profile.Name.Equals(SelectedMenuName));

            if (_selectedProfile == null)
            {
                // If several stored profiles are flagged IsDefault, the first one is taken.
                _selectedProfile = _chartSettingsManager.Profiles.FirstOrDefault(profile => profile.IsDefault);
            }

            if (_selectedProfile == null)
            {
                _selectedProfile = DefaultProfile;
            }
            // The tree has to be built before InitLoad, because view state is applied to the group
            // view models that ApplyTree creates.
            ApplyTree(_selectedProfile.Tree);
            // On the first load, this applies the saved or fallback layout for the chosen profile.
            InitLoad();
        }

        /// <summary>
        /// The setter raises change notification only when a different collection instance is
        /// assigned. ApplyTree clears and refills the same instance, which the ObservableCollection
        /// reports itself.
        /// </summary>
        public ObservableCollection<GroupViewModel> TopMenuItems
        {
            get
            {
                return _topMenuItems;
            }
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check.
                if (Equals(value, _topMenuItems))
                {
                    return;
                }
                _topMenuItems = value;
                OnPropertyChanged("TopMenuItems");
            }
        }

        /// <summary>
        /// Same pattern as TopMenuItems, for the Left area.
        /// </summary>
        public ObservableCollection<GroupViewModel> LeftMenuItems
        {
            get
            {
                return _leftMenuItems;
            }
            set
            {
                if (Equals(value, _leftMenuItems))
                {
                    return;
                }
                _leftMenuItems = value;
                OnPropertyChanged("LeftMenuItems");
            }
        }

        /// <summary>
        /// Supplied by the view. Executing it returns the current ToolBarTrayState, and
        /// IsViewAttached reports whether a view is listening.
        /// </summary>
        public ViewCommand SaveLayoutViewCommand
        {
            get
            {
                return _saveLayoutViewCommand;
            }
            set
            {
                // The Save Layout CanExecute delegate reads this property each time it runs, so
                // assigning a different ViewCommand changes which view it consults.
                if (Equals(value, _saveLayoutViewCommand))
                {
                    return;
                }
                _saveLayoutViewCommand = value;
                OnPropertyChanged("SaveLayoutViewCommand");
            }
        }

        /// <summary>
        /// Executed with a ToolBarTrayState to restore the tray arrangement in the view.
        /// </summary>
        public ViewCommand LoadLayoutViewCommand
        {
            get
            {
                return _loadLayoutViewCommand;
            }
            set
            {
                // LoadViewState and the Load Layout CanExecute also read this property when they
                // run, not at construction.
                if (Equals(value, _loadLayoutViewCommand))
                {
                    return;
                }
                _loadLayoutViewCommand = value;
                OnPropertyChanged("LoadLayoutViewCommand");
            }
        }

        /// <summary>
        /// ApplyCommandBinding copies this reference into each Save Layout context entry, so a
        /// later replacement reaches only entries built after it.
        /// </summary>
        public ICommand SaveLayoutCommand
        {
            get
            {
                return _saveLayoutCommand;
            }
            set
            {
                if (Equals(value, _saveLayoutCommand))
                {
                    return;
                }
                _saveLayoutCommand = value;
                OnPropertyChanged("SaveLayoutCommand");
            }
        }

        /// <summary>
        /// Copied the same way into each Load Layout context entry. Its CanExecute also needs a
        /// current profile with a saved ViewState.
        /// </summary>
        public ICommand LoadLayoutCommand
        {
            get
            {
                return _loadLayoutCommand;
            }
            set
            {
                if (Equals(value, _loadLayoutCommand))
                {
                    return;
                }
                _loadLayoutCommand = value;
                OnPropertyChanged("LoadLayoutCommand");
            }
        }

        /// <summary>
        /// Also handed to the Custom Menu Profiles item. CanExecuteCommand disables it inside an
        /// expert workspace.
        /// </summary>
        public ICommand ShowCommandsCommand
        {
            get
            {
                return _showCommandsCommand;
            }
            set
            {
                if (Equals(value, _showCommandsCommand))
                {
                    return;
                }
                _showCommandsCommand = value;
                OnPropertyChanged("ShowCommandsCommand");
            }
        }
    }
}
