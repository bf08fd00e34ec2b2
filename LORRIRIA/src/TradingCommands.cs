/*
 * Declares the application's routed UI commands as shared static instances, with MainWindow as
 * their owner type. A RoutedUICommand holds no behaviour of its own. What happens on execution
 * depends on the CommandBinding the routed event reaches. Because each command is a single
 * readonly instance, bindings and command sources must refer to these exact fields.
 */
using System.Windows;
using System.Windows.Input;

namespace LORRIRIA
{
  public static class TradingCommands
  {
    #region Position Managment Commands

    /// <summary>
    /// The first argument is the display text, which menus can show. The second is the command's
    /// name, and each name here matches its field name.
    /// </summary>
    public static readonly RoutedUICommand CmdMarketBuy = new RoutedUICommand("Buy by Market", "CmdMarketBuy", typeof(MainWindow));
    public static readonly RoutedUICommand CmdMarketSell = new RoutedUICommand("Sell by Market", "CmdMarketSell", typeof(MainWindow));

    /// <summary>
    /// The four pending commands cover each combination of side (buy or sell) and order type (limit
    /// or stop).
    /// </summary>
    public static readonly RoutedUICommand CmdPendingBuyLimit = new RoutedUICommand("Pending Buy with Limit", "CmdPendingBuyLimit", typeof(MainWindow));
    public static readonly RoutedUICommand CmdPendingSellLimit = new RoutedUICommand("Pending Sell with Limit", "CmdPendingSellLimit", typeof(MainWindow));
    public static readonly RoutedUICommand CmdPendingBuyStop = new RoutedUICommand("Pending Buy with Stop", "CmdPendingBuyStop", typeof(MainWindow));
    public static readonly RoutedUICommand CmdPendingSellStop = new RoutedUICommand("Pending Sell with Stop", "CmdPendingSellStop", typeof(MainWindow));

    /// <summary>
    /// Basket and close-position commands are grouped with the market commands as position actions.
    /// </summary>
    public static readonly RoutedUICommand CmdBasketOrder = new RoutedUICommand("Basket Order", "CmdBasketOrder", typeof(MainWindow));
    public static readonly RoutedUICommand CmdClosePosition = new RoutedUICommand("Close Positions", "CmdClosePosition", typeof(MainWindow));

    /// <summary>
    /// These commands carry view titles such as Pending Orders and Order History, rather than order
    /// actions.
    /// </summary>
    public static readonly RoutedUICommand CmdPendingOrders = new RoutedUICommand("Pending Orders", "CmdPendingOrders", typeof(MainWindow));
    public static readonly RoutedUICommand CmdOpenOrders = new RoutedUICommand("Open Orders", "CmdOpenOrders", typeof(MainWindow));
    public static readonly RoutedUICommand CmdOrders = new RoutedUICommand("Orders", "CmdOrders", typeof(MainWindow));
    public static readonly RoutedUICommand CmdOrderHistory = new RoutedUICommand("Order History", "CmdOrderHistory", typeof(MainWindow));

    /// <summary>
    /// This pair's display text uses the name as written, with separate commands for active items
    /// and history.
    /// </summary>
    public static readonly RoutedUICommand CmdPFOrders = new RoutedUICommand("Power Fundy Active", "CmdPFOrders", typeof(MainWindow));
    public static readonly RoutedUICommand CmdPFHistory = new RoutedUICommand("Power Fundy History", "CmdPFHistory", typeof(MainWindow));
    #endregion

    #region Tools Commands
    /// <summary>
    /// The A and S suffixes pair with the Advanced and Simple display texts.
    /// </summary>
    public static readonly RoutedUICommand CmdRatesA = new RoutedUICommand("Advanced Market Rates", "CmdRatesA", typeof(MainWindow));
    public static readonly RoutedUICommand CmdRatesS = new RoutedUICommand("Simple Market Rates", "CmdRatesS", typeof(MainWindow));

    public static readonly RoutedUICommand CmdEcalendarGeneral = new RoutedUICommand("Simple Market Rates", "CmdEcalendarGeneral", typeof(MainWindow));
    /// <summary>
    /// The display text here describes a toggle for economic event markers. The command itself
    /// keeps no on or off state.
    /// </summary>
    public static readonly RoutedUICommand CmdShowEconomicEventsMarkers = new RoutedUICommand("Show economic events markers", "CmdShowEconomicEventsMarkers", typeof(MainWindow));

    public static readonly RoutedUICommand CmdAccountInfo = new RoutedUICommand("Account Info", "CmdAccountInfo", typeof(MainWindow));
    #endregion

    #region Others Commands
    /// <summary>
    /// Auto trading and backtest commands are grouped under Others, separate from the trading and
    /// tools groups.
    /// </summary>
    public static readonly RoutedUICommand CmdATS = new RoutedUICommand("Auto Trading System", "CmdATS", typeof(MainWindow));
    public static readonly RoutedUICommand CmdBacktest = new RoutedUICommand("Backtest", "CmdBacktest", typeof(MainWindow));
    #endregion

    #region Help Commands
    /// <summary>
    /// The help group is a set of plain commands whose display texts name support, manuals,
    /// tutorials, feature requests and bug reports.
    /// </summary>
    public static readonly RoutedUICommand CmdSupport = new RoutedUICommand("Support", "CmdSupport", typeof(MainWindow));
    public static readonly RoutedUICommand CmdManuals = new RoutedUICommand("Manuals", "CmdManuals", typeof(MainWindow));
    public static readonly RoutedUICommand CmdTutorialsTechnicalTrading = new RoutedUICommand("Technical Trading", "CmdTutorialsTechnicalTrading", typeof(MainWindow));
    public static readonly RoutedUICommand CmdChartingProgramManual = new RoutedUICommand("Ultimate Charting Manual", "CmdChartingProgramManual", typeof(MainWindow));
    public static readonly RoutedUICommand CmdFeatureRequest = new RoutedUICommand("Feature Request", "CmdFeatureRequest", typeof(MainWindow));
    public static readonly RoutedUICommand CmdBugReport = new RoutedUICommand("Bug Report", "CmdBugReport", typeof(MainWindow));

    #endregion
  }
}
