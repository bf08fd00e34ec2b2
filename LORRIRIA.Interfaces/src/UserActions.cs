/*
 * Lists the actions a user can trigger, from TrendLine as 0 to NewSellLimitOrderClick as 139.
 * Every member but the last carries three attributes: Description with display text, ActionGroup
 * with a group name, and ActionDefinition with a default modifier, key and IsEnabled flag. Groups
 * are not contiguous: Drawings, Patterns and Tools each come back in a second run near the end, so
 * a group's members must be found by their ActionGroup text, not by a range of values.
 */
using System;
using System.Windows.Input;

using JetBrains.Annotations;
using System.ComponentModel;

namespace LORRIRIA.Interfaces
{
    /// <summary>
    /// Members are numbered by position, so inserting, removing or reordering an entry shifts the
    /// number of every later action. Add new actions at the end if their numeric values must stay
    /// stable.
    /// </summary>
    [PublicAPI]
    public enum UserActions
    {
        // Drawings
        [Description("Trend line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.T, true)]
        TrendLine,
        /// <summary>
        /// Alt bindings here use T, C, R, H, V, P, F, G, A, B, K, S, X, I, W and L, plus D1, Up and
        /// Down, each once. That leaves D, E, J, M, N, O, Q, U, Y and Z free for a new Alt
        /// shortcut.
        /// </summary>
        [Description("Circle"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.C, true)]
        Circle,
        [Description("Rectangle"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.R, true)]
        Rectangle,
        [Description("Horizontal line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.H, true)]
        HLine,
        [Description("Vertical line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.V, true)]
        VLine,
        [Description("Parallel line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.P, true)]
        ParallelLine,
        [Description("Free hand draw"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.F, true)]
        FreeHandDraw,
        [Description("Trend angle"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.G, true)]
        TrendAngle,
        /// <summary>
        /// One letter can mean different actions under different modifiers: A is Andrews pitchfork
        /// with Alt, Fibo arc with Ctrl+Alt and the chart alert window with Ctrl+Shift, so matching
        /// a key press must compare the whole modifier value.
        /// </summary>
        [Description("Andrews pitchfork"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.Alt, Key.A, true)]
        AndrewsPitchfork,
        /// <summary>
        /// Entries with no default shortcut use ShortCutModifiers.None with Key.None and leave out
        /// the third argument.
        /// </summary>
        [Description("Text tool"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Text,
        /// <summary>
        /// Across the enum IsEnabled is true exactly on the entries whose Key is not Key.None, and
        /// false on all the rest.
        /// </summary>
        [Description("Image tool"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Image,

        // Patterns
        [Description("LORRIRIA ABCD tool"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.B, true)]
        ABCDTool,
        /// <summary>
        /// Patterns bindings continue the Alt letters from Drawings, so the two groups share one
        /// Alt key space.
        /// </summary>
        [Description("Kings Crown"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.K, true)]
        KingsKrown,
        [Description("Head and shoulders"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.S, true)]
        HeadAndShoulders,
        [Description("XABCD tool"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.X, true)]
        XABCD,
        [Description("Triangle pattern"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.I, true)]
        TrianglePattern,
        /// <summary>
        /// Alt+W here, Ctrl+Alt+W for the weekly encapsulation and Ctrl+Shift+W for chart settings
        /// are three separate bindings.
        /// </summary>
        [Description("Elliot wave"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.W, true)]
        ElliotWave,
        /// <summary>
        /// ABCDLabel and Label12345 take Alt+L and Alt+D1, the last two Alt bindings before the
        /// arrows.
        /// </summary>
        [Description("ABCD label"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.L, true)]
        ABCDLabel,
        /// <summary>
        /// Key.D1 is the top-row digit 1 key, not the numeric keypad key.
        /// </summary>
        [Description("12345 label"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.Alt, Key.D1, true)]
        Label12345,

        // Fibo tools
        [Description("LORRIRIA Fibo retracement"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.M, true)]
        LORRIRIAFiboRetracement,
        /// <summary>
        /// Fibo tools and Smart Tools both use Ctrl+Alt: M, B, N, C, Z, A and E here, then F, T, S,
        /// R, P, D, W and O. That makes fifteen distinct letters and leaves G, H, I, J, K, L, Q, U,
        /// V, X and Y free.
        /// </summary>
        [Description("Fibo retracement"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.B, true)]
        FiboRetracement,
        [Description("Fibo fan"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.N, true)]
        FiboFan,
        [Description("Fibo channel"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.C, true)]
        FiboChannel,
        /// <summary>
        /// Ctrl+Alt+Z sits beside Ctrl+Z for Undo; only the Alt key tells them apart.
        /// </summary>
        [Description("Fibo timezone"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.Z, true)]
        FiboTimezone,
        [Description("Fibo arc"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.A, true)]
        FiboArc,
        /// <summary>
        /// FiboExpansion at 25 is the last Fibo tool; Smart Tools run from 26 to 33.
        /// </summary>
        [Description("Fibo expansion"), ActionGroup("Fibo tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.E, true)]
        FiboExpansion,

        // Smart Tools
        [Description("Smart fibo"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.F, true)]
        SmartFibo,
        /// <summary>
        /// T is bound four times: Alt+T trend line, Ctrl+Alt+T here, Ctrl+T save template and
        /// Ctrl+Shift+T the ATS window.
        /// </summary>
        [Description("Smart trendline"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.T, true)]
        SmartTrend,
        /// <summary>
        /// S also carries four bindings: Alt+S head and shoulders, Ctrl+Alt+S smart support, Ctrl+S
        /// save chart and Ctrl+Shift+S save as workspace.
        /// </summary>
        [Description("Smart support"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.S, true)]
        SmartSupport,
        /// <summary>
        /// R likewise: Alt+R rectangle, Ctrl+Alt+R smart resistance and Ctrl+R ruler.
        /// </summary>
        [Description("Smart resistance"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.R, true)]
        SmartResistance,
        [Description("Smart pivot"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.P, true)]
        SmartPivot,
        [Description("Daily encapsulation"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.D, true)]
        DailyEncaps,
        [Description("Weekly encapsulation"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.W, true)]
        WeeklyEncaps,
        /// <summary>
        /// CandleOverlay, at 33, is the last Ctrl+Alt binding; the eleven candlestick entries after
        /// it, 34 to 44, have no default shortcut.
        /// </summary>
        [Description("Candle overlay"), ActionGroup("Smart Tools"), ActionDefinition(ShortCutModifiers.CtrlAndAlt, Key.O, true)]
        CandleOverlay,

        // Candlestick tools
        [Description("Bearish engulfing"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        BearishEngulfing,
        [Description("Bullish engulfing"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        BullishEngulfing,
        /// <summary>
        /// Bearish and bullish variants are separate members, so each has its own value and its own
        /// ActionDefinition.
        /// </summary>
        [Description("Bearish shooting star"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        BearishShootingStar,
        [Description("Bullish shooting star"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        BullishShootingStar,
        [Description("Tweezer tops"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        TweezerTops,
        [Description("Tweezer bottoms"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        TweezerBottoms,
        [Description("Evening stars"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        EveningStars,
        [Description("Morning stars"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        MorningStars,
        [Description("Piercing line"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        PiercingLine,
        [Description("Dark cloud cover"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        DarkCloudCover,
        /// <summary>
        /// SelectAllCandlesticks carries the same group text as the single patterns, so anything
        /// that collects members of Candlestick tools collects it too.
        /// </summary>
        [Description("Select All Candlesticks"), ActionGroup("Candlestick tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SelectAllCandlesticks,

        // Arrows
        [Description("Up"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.Alt, Key.Up, true)]
        ArrowUp,
        /// <summary>
        /// Only Up and Down get Alt bindings; Right, Left, Buy and Sell in this group have none.
        /// </summary>
        [Description("Down"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.Alt, Key.Down, true)]
        ArrowDown,
        [Description("Right"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ArrowRight,
        [Description("Left"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ArrowLeft,
        /// <summary>
        /// The descriptions "Buy" and "Sell" also appear under the Trading group. A Description is
        /// therefore not unique, and looking up an action by display name alone can match two
        /// members.
        /// </summary>
        [Description("Buy"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ArrowBuy,
        /// <summary>
        /// ArrowSell at 50 ends the Arrows group; Tools starts at 51 with the magnet tool.
        /// </summary>
        [Description("Sell"), ActionGroup("Arrows"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ArrowSell,

        // Tools
        [Description("Magnet tool"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.Ctrl, Key.M, true)]
        MagnetTool,
        /// <summary>
        /// Ctrl alone binds M, K, R, Z, Y, C, V, P, S, T, O and E, each once.
        /// </summary>
        [Description("Cross hair"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.Ctrl, Key.K, true)]
        CrossHair,
        [Description("Ruler"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.Ctrl, Key.R, true)]
        Ruler,
        /// <summary>
        /// Delete, F1, F3, Escape and the plus and minus keys work without a modifier. Any new
        /// modifier-free shortcut must avoid these keys.
        /// </summary>
        [Description("Delete"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.None, Key.Delete,true)]
        Delete,
        [Description("Undo"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.Ctrl, Key.Z, true)]
        Undo,
        [Description("Redo"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.Ctrl, Key.Y, true)]
        Redo,

        // Chart windows
        [Description("Indicator window"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.I, true)]
        IndicatorWindow,
        /// <summary>
        /// Ctrl+Shift binds I, T, A, W, C, F10, N, S, O, G and M across Chart windows, Charting,
        /// Workspaces and Global, each once.
        /// </summary>
        [Description("ATS window"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.T, true)]
        ATSWindow,
        [Description("Chart alert window"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.A, true)]
        ChartAlertWindow,
        /// <summary>
        /// C is bound four ways: Alt+C circle, Ctrl+Alt+C Fibo channel, Ctrl+C copy object and
        /// Ctrl+Shift+C new chart.
        /// </summary>
        [Description("Chart settings"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.W, true)]
        ChartSettings,
        [Description("Chart menu profile"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ChartMenu,
        /// <summary>
        /// A modifier of None with a real key, as with F1 here, is still an enabled shortcut; only
        /// Key.None marks an entry as having no default.
        /// </summary>
        [Description("Object properties"), ActionGroup("Chart windows"), ActionDefinition(ShortCutModifiers.None, Key.F1, true)]
        ObjectProperties,

        // Chart

        [Description("Refresh chart"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.F3, true)]
        RefreshChart,
        /// <summary>
        /// OemPlus and OemMinus are the main-keyboard plus and minus keys. The numeric keypad Add
        /// and Subtract keys are different Key values and are not bound here.
        /// </summary>
        [Description("Zoom in"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.OemPlus, true)]
        ZoomIn,
        [Description("Zoom out"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.OemMinus, true)]
        ZoomOut,
        /// <summary>
        /// UserZoom, RefreshZoom and AutoScale have no default, unlike zoom in and out just above.
        /// </summary>
        [Description("Zoom user area"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        UserZoom,
        [Description("Reset zoom"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        RefreshZoom,
        [Description("Auto scale"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AutoScale,
        [Description("Reset cursor"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.Escape, true)]
        ResetCursor,
        /// <summary>
        /// Ctrl+C and Ctrl+V are taken by copy and paste of chart objects. Ctrl+Shift+C is a
        /// separate binding for NewChart.
        /// </summary>
        [Description("Copy object"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.C, true)]
        CopyObject,
        [Description("Past object"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.V, true)]
        PastObject,
        /// <summary>
        /// P has three bindings: Alt+P parallel line, Ctrl+Alt+P smart pivot and Ctrl+P print
        /// chart.
        /// </summary>
        [Description("Print chart"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.P, true)]
        PrintChart,
        /// <summary>
        /// Ctrl+S saves the chart, while the plain workspace save has no default and Save As takes
        /// Ctrl+Shift+S.
        /// </summary>
        [Description("Save chart"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.S, true)]
        SaveChart,
        /// <summary>
        /// None of the cloud entries, for charts, templates or workspaces, has a default shortcut.
        /// </summary>
        [Description("Save chart to cloud"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveChartToCloud,
        [Description("Save template"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.T, true)]
        SaveChartTemplate,
        [Description("Save template to cloud"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveChartTemplateToCloud,
        /// <summary>
        /// Ctrl+O opens a template and Ctrl+Shift+O a workspace; the chart open entry in Charting
        /// has no default.
        /// </summary>
        [Description("Open template"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.O, true)]
        OpenChartTemplate,
        [Description("Open template from cloud"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        OpenChartTemplateFromCloud,
        /// <summary>
        /// ExportToExcel at 79 takes Ctrl+E, while Ctrl+Alt+E is the Fibo expansion.
        /// </summary>
        [Description("Export to excel"), ActionGroup("Chart"), ActionDefinition(ShortCutModifiers.Ctrl, Key.E, true)]
        ExportToExcel,

        // Charting
        [Description("New chart"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.C, true)]
        NewChart,
        [Description("Open chart"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        OpenChart,
        [Description("Open chart from cloud"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        OpenChartFromCloud,
        [Description("Template Layout"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        TemplateLayout,
        /// <summary>
        /// GlobalAlertWindow sits in Charting, not in Global, by its ActionGroup text.
        /// </summary>
        [Description("Global alert window"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        GlobalAlertWindow,
        [Description("Market wantch"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        MarketWantch,
        /// <summary>
        /// Ctrl+Shift+F10 is the only binding that pairs a function key with a modifier.
        /// </summary>
        [Description("Context menu"), ActionGroup("Charting"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.F10, true)]
        ContextMenu,

        // Trading
        [Description("Buy"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Buy,
        /// <summary>
        /// Buy is 87 and Sell 88; the whole Trading group, 87 to 100, has no default shortcut.
        /// </summary>
        [Description("Sell"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Sell,
        [Description("Basket orders"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        BasketOrders,
        [Description("Close positions"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ClosePositions,
        [Description("Entry buy limit"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        EntryBuyLimit,
        [Description("Entry buy stop"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        EntryBuyStop,
        [Description("Entry sell limit"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        EntrySellLimit,
        [Description("Entry sell stop"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        EntrySellStop,
        [Description("Simple OCO"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SimpleOCO,
        [Description("Complex OCO"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ComplexOCO,
    /// <summary>
    /// These Trading entries are indented differently from the rest, but they are still ordinary
    /// members of the same enum, and their position counts toward the numbering.
    /// </summary>
    [Description("Orders info"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
    OrdersInfo,
    [Description("Advanced window"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
    AdvancedMarketRate,
    /// <summary>
    /// AccountInfo at 99 and AccountLogin at 100 end Trading; unlike Buy and Sell, their
    /// Descriptions are unique.
    /// </summary>
    [Description("Account info"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
    AccountInfo,
    [Description("Account login"), ActionGroup("Trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
    AccountLogin,
        /// <summary>
        /// The Windows view and Auto trading groups have no section comment. They start where the
        /// ActionGroup text changes.
        /// </summary>
        [Description("Cascade"), ActionGroup("Windows view"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Cascade,
        /// <summary>
        /// Windows view holds 101 to 104 and Auto trading holds 105 and 106, all without shortcuts.
        /// </summary>
        [Description("Tile"), ActionGroup("Windows view"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Tile,
        [Description("Vertical"), ActionGroup("Windows view"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Vertical,
        [Description("Horizontal"), ActionGroup("Windows view"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Horizontal,
        /// <summary>
        /// ATSSystems is a separate member from ATSWindow, which is bound to Ctrl+Shift+T in Chart
        /// windows.
        /// </summary>
        [Description("ATS system"), ActionGroup("Auto trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ATSSystems,
        /// <summary>
        /// Backtest at 106 is the last Auto trading entry; Workspaces follow from 107.
        /// </summary>
        [Description("Backtest"), ActionGroup("Auto trading"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Backtest,

        // Workspaces
        [Description("New workspace"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.N, true)]
        AddNew,
        [Description("Save As workspace"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.S, true)]
        SaveAsWorkspace,
        [Description("Save workspace"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveWorkspace,
        [Description("Save workspace to cloud"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveWorkspaceToCloud,
        /// <summary>
        /// Workspaces binds only New, Save As and Open, all with Ctrl+Shift.
        /// </summary>
        [Description("Open workspace"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.O, true)]
        OpenWorkspace,
        [Description("Open workspace from cloud"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        OpenWorkspaceFromCloud,
        [Description("Save all workspace"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveAllWorkspace,
        /// <summary>
        /// Both save-all entries, 113 and 114, have no default shortcut.
        /// </summary>
        [Description("Save all workspace to cloud"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        SaveAllWorkspaceToCloud,
        /// <summary>
        /// This is the only entry that passes false explicitly as the third ActionDefinition
        /// argument. Every other shortcut-free entry leaves that argument out.
        /// </summary>
        [Description("Close all"), ActionGroup("Workspaces"), ActionDefinition(ShortCutModifiers.None, Key.None, false)]
        CloseAllWorkspace,

        /// <summary>
        /// The Global group has no section comment above it. It also uses Ctrl+Shift, so its keys
        /// must not clash with the Charting and Workspaces bindings that use Ctrl+Shift too.
        /// </summary>
        [Description("Global settings"), ActionGroup("Global"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.G, true)]
        GlobalSettings,
        /// <summary>
        /// Journal at 117 shows Events and Messages as its Description, so a lookup by display text
        /// must use that wording, not the member name.
        /// </summary>
        [Description("Events and Messages"), ActionGroup("Global"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        Journal,
        /// <summary>
        /// Global settings and News take Ctrl+Shift+G and Ctrl+Shift+M; Ctrl+M and Ctrl+Alt+M stay
        /// with the magnet tool and the LORRIRIA Fibo retracement.
        /// </summary>
        [Description("News"), ActionGroup("Global"), ActionDefinition(ShortCutModifiers.CtrlAndShift, Key.M, true)]
        NewsWindow,
        /// <summary>
        /// ApplicationLayout at 119 ends the Global group; everything after it continues groups
        /// that appeared earlier.
        /// </summary>
        [Description("Application layout"), ActionGroup("Global"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        ApplicationLayout,

        // Drawings
        [Description("Image from clipboard"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddImageFromClipboard,
        /// <summary>
        /// This second Drawings run, 120 to 134 from the clipboard image to the time alert, adds no
        /// shortcut. Inserting here shifts every later value, such as RemoveAllDrawings at 138.
        /// </summary>
        [Description("Half line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddHalfLine,
        [Description("Ray line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddRayLine,
        [Description("Extended line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddExtendedLine,
        [Description("Arrow line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddArrowLine,
        [Description("Arrow head"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddArrowHead,
        [Description("Star line"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddStarLine,
        [Description("Channel tool"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddChannelTool,
        [Description("Gann fan"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddGannFan,
        [Description("Gann box"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddGannBox,
        [Description("Gann grid"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddGannGrid,
        [Description("Indian fan"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddIndianFan,
        [Description("Powerfundy fan"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddPowerfundyFan,
        /// <summary>
        /// The price and time alerts belong to Drawings, apart from the chart alert window in Chart
        /// windows and the global alert window in Charting.
        /// </summary>
        [Description("Price alert"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddPriceAlert,
        [Description("Time alert"), ActionGroup("Drawings"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddTimeAlert,

        // Patterns
        [Description("Impulse tool"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddImpulseTool,
        /// <summary>
        /// The second Patterns run holds 135 to 137, none with a default shortcut.
        /// </summary>
        [Description("Reverse Elliot wave"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        AddReverseElliottWaveTool,
        /// <summary>
        /// After this come RemoveAllDrawings, back in Tools at 138, and NewSellLimitOrderClick at
        /// 139. Because NewSellLimitOrderClick has no attributes, reading its Description or
        /// ActionDefinition by reflection finds nothing.
        /// </summary>
        [Description("Historical events"), ActionGroup("Patterns"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        DrawHistoryPatternTool,

        // Tools
        [Description("Remove all drawings"), ActionGroup("Tools"), ActionDefinition(ShortCutModifiers.None, Key.None)]
        RemoveAllDrawings,

        // No attributes: it has no shortcut and stays out of the scheme.
        NewSellLimitOrderClick,

    }
}
