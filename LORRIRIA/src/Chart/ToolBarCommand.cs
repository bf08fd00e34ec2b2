/*
 * Declares one shared set of WPF routed UI commands for the chart toolbar and context actions:
 * alerts, drawing tools, Fibonacci tools, zoom and scale, arrows, removal, export, printing and
 * saving. Each command is a static instance created once with a display text, a name and ucChart
 * as its owner type. Controls that raise a command and the CommandBinding that handles it match on
 * this same object, so both sides must use these fields.
 */
using System.Windows.Input;

namespace LORRIRIA.Chart
{
	/// <summary>
	/// Holds state only in static readonly fields, which are set once during type initialization
	/// and never reassigned, so every chart instance shares the same command objects.
	/// </summary>
	public  static class ToolBarCommand
	{
		/// <summary>
		/// The constructor takes the display text, the command name and the owner type. In every
		/// field here the name repeats the field's own name, and that pattern should be kept when a
		/// command is added or renamed. None of these commands is given an InputGestureCollection,
		/// so none carries a built-in key gesture.
		/// </summary>
		public static readonly RoutedUICommand CmdNewAlert = new RoutedUICommand("Alerts", "CmdNewAlert", typeof(ucChart));
		public static readonly RoutedUICommand CmdNewAlertsAvalible = new RoutedUICommand("Avaliable Alerts", "CmdNewAlertsAvalible", typeof(ucChart));
		public static readonly RoutedUICommand CmdChartSettings = new RoutedUICommand("Chart Settings", "CmdChartSettings", typeof(ucChart));
		public static readonly RoutedUICommand CmdIndicatorsManager = new RoutedUICommand("Indicators Manager", "CmdIndicatorsManager", typeof(ucChart));
		public static readonly RoutedUICommand CmdRemoveAllDrawings = new RoutedUICommand("Remove All Drawings", "CmdRemoveAllDrawings", typeof(ucChart));
		/// <summary>
		/// Routed commands are matched by object identity, not by text. Building a second
		/// RoutedUICommand named "CmdMagnetTool" would not trigger bindings made for this field.
		/// </summary>
		public static readonly RoutedUICommand CmdMagnetTool = new RoutedUICommand("Magnet Tool", "CmdMagnetTool", typeof(ucChart));
		public static readonly RoutedUICommand CmdDrawText = new RoutedUICommand("Draw Text", "CmdDrawText", typeof(ucChart));
		public static readonly RoutedUICommand CmdPointer = new RoutedUICommand("Pointer", "CmdPointer", typeof(ucChart));
		public static readonly RoutedUICommand CmdInformationBox = new RoutedUICommand("Info Box", "CmdInformationBox", typeof(ucChart));
		public static readonly RoutedUICommand CmdPrint = new RoutedUICommand("Print", "CmdPrint", typeof(ucChart));
		public static readonly RoutedUICommand CmdAutoTrading = new RoutedUICommand("Auto Trading", "CmdAutoTrading", typeof(ucChart));
		public static readonly RoutedUICommand CmdAlarm = new RoutedUICommand("Alarm", "CmdAlarm", typeof(ucChart));
		/// <summary>
		/// The display text here is two words while the field name is one, because the Text shown
		/// to users and the Name are independent strings.
		/// </summary>
		public static readonly RoutedUICommand CmdCrossHair = new RoutedUICommand("Cross Hair", "CmdCrossHair", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFillColor = new RoutedUICommand("Fill Color ", "CmdAddFillColor", typeof(ucChart));
		/// <summary>
		/// Changing the first argument only changes the text users see; it has no effect on how the
		/// command is found or bound.
		/// </summary>
		public static readonly RoutedUICommand CmdAddTrendLine = new RoutedUICommand("Add Trand Line", "CmdAddTrendLine", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddHLine = new RoutedUICommand("Add Horizontal Line", "CmdAddHLine", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddVLine = new RoutedUICommand("Add Vertical Line", "CmdAddVLine", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddParallelLine = new RoutedUICommand("Add Parallel Lines", "CmdAddParallelLine", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFreeHandDraw = new RoutedUICommand("Add Free Hand Draw", "CmdAddFreeHandDraw", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddCircle = new RoutedUICommand("Add Circle", "CmdAddCircle", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddCustomDraw = new RoutedUICommand("Add Custom Draw", "CmdAddCustomDraw", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddRectangle = new RoutedUICommand("Add Rectangle", "CmdAddRectangle", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboRetracement = new RoutedUICommand("Add Fibo Retracement", "CmdAddFiboRetracement", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboFan = new RoutedUICommand("Add Fibo Fan", "CmdAddFiboFan", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboChannel = new RoutedUICommand("Add Fibo Channel", "CmdAddFiboChannel", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboTimeZone = new RoutedUICommand("Add Fibo Time Zone", "CmdAddFiboTimeZone", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboArc = new RoutedUICommand("Add Fibo Arcs", "CmdAddFiboArc", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddFiboExpansion = new RoutedUICommand("Add Fibo Expansion", "CmdAddFiboExpansion", typeof(ucChart));
		/// <summary>
		/// The four zoom commands and the scale reset that follows are separate command objects. A
		/// handler bound to one of them does not respond to the others.
		/// </summary>
		public static readonly RoutedUICommand CmdZoomIn = new RoutedUICommand("Zoom In", "CmdZoomIn", typeof(ucChart));
		public static readonly RoutedUICommand CmdZoomOut = new RoutedUICommand("Zoom Out", "CmdZoomOut", typeof(ucChart));
		public static readonly RoutedUICommand CmdResetZoom = new RoutedUICommand("Reset Zoom", "CmdResetZoom", typeof(ucChart));
		public static readonly RoutedUICommand CmdZoomUserArea = new RoutedUICommand("Zoom User Area", "CmdZoomUserArea", typeof(ucChart));
		public static readonly RoutedUICommand CmdResetScale = new RoutedUICommand("Reset Scale", "CmdResetScale", typeof(ucChart));
		/// <summary>
		/// The seven arrow commands differ only in text and name, so each needs its own binding if
		/// it is to be handled.
		/// </summary>
		public static readonly RoutedUICommand CmdAddArrowUp = new RoutedUICommand("Add Arrow Up", "CmdAddArrowUp", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowDn = new RoutedUICommand("Add Arrow Down", "CmdAddArrowDn", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowLf = new RoutedUICommand("Add Arrow Left", "CmdAddArrowLf", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowRg = new RoutedUICommand("Add Arrow Right", "CmdAddArrowRg", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowBuy = new RoutedUICommand("Add Arrow Buy", "CmdAddArrowBuy", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowSell = new RoutedUICommand("Add Arrow Sell", "CmdAddArrowSell", typeof(ucChart));
		public static readonly RoutedUICommand CmdAddArrowHold = new RoutedUICommand("Add Arrow Hold", "CmdAddArrowHold", typeof(ucChart));
		/// <summary>
		/// The text "Remove Drawings" differs from the name's wording, so a search by either string
		/// alone finds only one of them.
		/// </summary>
		public static readonly RoutedUICommand CmdDeleteKey = new RoutedUICommand("Remove Drawings", "CmdDeleteKey", typeof(ucChart));
		public static readonly RoutedUICommand CmdResetCursor = new RoutedUICommand("Reset Cursor", "CmdResetCursor", typeof(ucChart));
		public static readonly RoutedUICommand CmdExportToCSV = new RoutedUICommand("Export to CSV", "CmdExportToCSV", typeof(ucChart));
		/// <summary>
		/// The displayed text "Close = Open Next" shares no words with the name CmdGapNoGap, so
		/// look up this command by its field when tracing its use.
		/// </summary>
		public static readonly RoutedUICommand CmdGapNoGap = new RoutedUICommand("Close = Open Next", "CmdGapNoGap", typeof(ucChart));
		/// <summary>
		/// The three removal commands from here on each cover one group of tools, while
		/// CmdRemoveAllDrawings above covers every drawing with a single command.
		/// </summary>
		public static readonly RoutedUICommand CmdRemoveLines = new RoutedUICommand("Remove all Line tools", "CmdRemoveLines", typeof(ucChart));
		public static readonly RoutedUICommand CmdRemoveFibo = new RoutedUICommand("Remove all Fibo tools", "CmdRemoveFibo", typeof(ucChart));
		public static readonly RoutedUICommand CmdRemoveArrows = new RoutedUICommand("Remove all Arrow tools", "CmdRemoveArrows", typeof(ucChart));
		/// <summary>
		/// The text reads "Selected Symbol" while the name says Select, so the displayed label and
		/// the identifier differ in wording.
		/// </summary>
		public static readonly RoutedUICommand CmdSelectSymbol = new RoutedUICommand("Selected Symbol", "CmdSelectSymbol", typeof(ucChart));
		public static readonly RoutedUICommand CmdSaveChart = new RoutedUICommand("Save Chart", "CmdSaveChart", typeof(ucChart));
		/// <summary>
		/// This is the last command in the set. A new command added after it is used only where
		/// some control or binding refers to its field.
		/// </summary>
		public static readonly RoutedUICommand CmdMessages = new RoutedUICommand("Messages", "CmdMessages", typeof(ucChart));
		
	}
}
