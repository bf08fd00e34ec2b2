using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE;
using Moq;
using NUnit.Framework;
using TradingAPI.MT4Server;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The alerts as the global alert manager runs them: symbol alerts fed by a symbol source, and
    /// object alerts judged against a line. Each scenario runs in its own application domain: once
    /// the program's assembly is loaded, Mono's WCF configuration can no longer list the loaded
    /// types (the program's WPF ones don't load), which breaks the feed tests that run after.
    /// Mono can't load Core either, so the alerts are made as DataContractSerializer makes them
    /// from a saved file: without a constructor, then Initialize.
    /// </summary>
    [TestFixture]
    public class AlertsTests
    {
        static string Run(CrossAppDomainDelegate scenario)
        {
            AppDomain domain = AppDomain.CreateDomain("Alerts", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(scenario);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Test]
        public void PriceAlert_FiresOnTheQuoteThatCrossesTheLevelAndNotBefore()
        {
            Assert.AreEqual("after 1.1995, 1.198: none; fired at 1.2005", Run(AlertScenarios.PriceCrossing));
        }

        [Test]
        public void ChannelAlerts_FireOnEnteringAndOnLeaving_OnlyAfterBeingOnTheOtherSide()
        {
            // A start inside does not count as entering, a start outside not as leaving, and a
            // price on a bound is inside.
            Assert.AreEqual("entered at 1.2; left at 2.1", Run(AlertScenarios.ChannelEnteringAndLeaving));
        }

        [Test]
        public void EnteringChannelChecker_ArmsOutsideOnlyAndTreatsABoundAsInside()
        {
            Assert.AreEqual("after inside and bound: none; fired at 1; after Stop: 1", Run(AlertScenarios.EnteringChecker));
        }

        [Test]
        public void ObjectAlert_FiresWhenThePriceCrossesTheDrawnLineUpwards()
        {
            Assert.AreEqual("before: none; fired at 1.205 on line 1.2", Run(AlertScenarios.ObjectLineCrossing));
        }

        [Test]
        public void Alert_SavedAndLoadedBack_KeepsItsSettingsAndGetsANewId()
        {
            Assert.AreEqual("Above 1.3 EURUSD 1.3 running More trader@example.com stopped new id", Run(AlertScenarios.SaveAndLoad));
        }

        [Test]
        public void AlertTradingAction_OrderGoesToTheChosenAccountWithItsStopFromTheQuote()
        {
            // 2301 is the default account; the alert trades on the shipped 5001.
            Assert.AreEqual("Buy 0.1 EURUSD on 5001, stop 20 pips below the fill", Run(AlertScenarios.TradingAction));
        }
    }

    /// <summary>
    /// The scenarios, run in the alerts' own domain; each leaves its outcome as the domain's
    /// "result".
    /// </summary>
    static class AlertScenarios
    {
        static void Result(string value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }

        static Type AlertType(string name)
        {
            return typeof(ISymbolSource).Assembly.GetType("LORRIRIA.Chart.Alerts." + name, true);
        }

        static string Fired(List<double> fired)
        {
            return fired.Count == 0 ? "none" : string.Join(", ", fired.Select(price => price.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// An initialised alert of the named type; its fired prices are added to the list.
        /// </summary>
        static object NewAlert(string name, List<double> fired)
        {
            Type type = AlertType(name);
            dynamic alert = FormatterServices.GetUninitializedObject(type);
            alert.Initialize();
            alert.AlertFired += new EventHandler((sender, e) => fired.Add(((dynamic)sender).TriggeredPrice));
            return alert;
        }

        /// <summary>
        /// Starts a symbol alert on EURUSD with fixed values, the last quote being the given price;
        /// returns the alert's symbol source. Signatures here name no type of the program's
        /// assemblies: NUnit reads the attributes of every method, which would load them.
        /// </summary>
        static object StartSymbolAlert(object alert, double lastPrice, double value2, double? value3)
        {
            var source = new Mock<ISymbolSource>();
            // Read once, at the start.
            source.SetupGet(s => s.LastValue).Returns(lastPrice);
            dynamic symbolAlert = alert;
            symbolAlert.IsSymbolAlert = true;
            symbolAlert.Symbol = "EURUSD";
            symbolAlert.SymbolSource = (dynamic)source.Object;
            symbolAlert.IsFixedValue2 = true;
            symbolAlert.FixedValue2 = value2;
            symbolAlert.IsFixedValue3 = value3.HasValue;
            symbolAlert.FixedValue3 = value3;
            if (!symbolAlert.Start())
                throw new InvalidOperationException("the alert did not start");
            return source;
        }

        /// <summary>
        /// Raises the symbol source's DataChanged with each price. The lambda takes an object: one
        /// naming the program's type would load it while NUnit discovers the tests.
        /// </summary>
        static void Quote(object source, params double[] prices)
        {
            foreach (double price in prices)
                ((Mock<ISymbolSource>)source).Raise((Action<object>)(s => ((dynamic)s).DataChanged += (EventHandler<DataChangedEventArgs>)null), new DataChangedEventArgs { Value = price });
        }

        public static void PriceCrossing()
        {
            var fired = new List<double>();
            object alert = NewAlert("IndicatorAlerts.CrossingUpIndicatorAlert", fired);

            object source = StartSymbolAlert(alert, 1.1990, 1.2000, null);
            Quote(source, 1.1995, 1.1980);
            string before = Fired(fired);
            Quote(source, 1.2005);
            Result("after 1.1995, 1.198: " + before + "; fired at " + Fired(fired));
        }

        public static void ChannelEnteringAndLeaving()
        {
            var entered = new List<double>();
            var left = new List<double>();
            object entering = NewAlert("EnteringChannelIndicatorAlert", entered);
            object exiting = NewAlert("IndicatorAlerts.ExitingChannelIndicatorAlert", left);

            // The bounds may be given either way round.
            Quote(StartSymbolAlert(entering, 1.5, 2.0, 1.0), 1.8, 2.5, 1.2);
            Quote(StartSymbolAlert(exiting, 0.5, 1.0, 2.0), 0.7, 1.0, 1.5, 2.0, 2.1);
            Result("entered at " + Fired(entered) + "; left at " + Fired(left));
        }

        public static void EnteringChecker()
        {
            var fired = new List<double>();
            var checker = new EnteringChanelConditionChecker(fired.Add);

            checker.Start(null, 1.0, 2.0);
            checker.OnNewPrice(1.5, 1.0, 2.0);
            checker.OnNewPrice(1.0, 1.0, 2.0);
            string before = Fired(fired);
            checker.OnNewPrice(0.9, 1.0, 2.0);
            checker.OnNewPrice(0.95, null, 2.0);
            checker.OnNewPrice(1.0, 1.0, 2.0);
            string firedAt = Fired(fired);
            checker.Stop();
            checker.OnNewPrice(1.5, 1.0, 2.0);
            Result("after inside and bound: " + before + "; fired at " + firedAt + "; after Stop: " + fired.Count);
        }

        public static void ObjectLineCrossing()
        {
            var fired = new List<double>();
            dynamic alert = NewAlert("ObjectAlerts.CrossesUpObjectAlert", fired);

            // The line's value at the tick's bar, the previous price and the price.
            MethodInfo onNewValue = ((object)alert).GetType().GetMethod("OnNewValue", BindingFlags.Instance | BindingFlags.NonPublic);
            onNewValue.Invoke(alert, new object[] { 1.2, null, 1.21, null });
            onNewValue.Invoke(alert, new object[] { 1.2, 1.21, 1.19, null });
            onNewValue.Invoke(alert, new object[] { 1.2, 1.19, 1.195, null });
            string before = Fired(fired);
            onNewValue.Invoke(alert, new object[] { 1.2, 1.195, 1.205, null });
            Result("before: " + before + "; fired at " + Fired(fired) + " on line " + ((double)alert.TriggerPrice).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// An alert's order action: the add-alert window stores the order and the
        /// chosen accounts on the alert, and when it fires Core.ProcessAlertTradingAction copies the
        /// order for each account, gives an "[Auto]" symbol the chart's ("EUR/USD"), makes it ready
        /// with ATSSystem.PreProcessAtsOrder, maps it to the account's symbol and has the broker
        /// place it. Mono loads neither Core (its main window is a WPF ribbon window) nor
        /// AddAlertBaseViewModel (its fields are WPF Visibility values), so this starts from the
        /// order as Core hands it on for the shipped MT4 account (the MT4 server knows "EURUSD"),
        /// a market buy with a stop 20 pips away: the preprocessing turns the stop into a price from
        /// the broker's quote, and the broker places the order on that account.
        /// </summary>
        public static void TradingAction()
        {
            TradeServer.QuoteInterval = TimeSpan.FromHours(1);
            TradeServer.AddAccount("127.0.0.1", 2301, "demo2301", "Default Trader", 10000, 100);
            var broker = new Broker.Broker();
            var accounts = new[] { "2301", "5001" }.Select(user => new AccountParams { Name = user, BrokerName = "MT4 Stand-in", ServerName = "MT4 Stand-in Server", User = user, Password = "demo" + user, Host = "127.0.0.1", Port = 443 }).ToList();
            accounts.ForEach(account => broker.Login(account));
            broker.SetDefaultConnection(accounts[0]);

            var order = new AtsOrder { BrokerID = accounts[1].AccountID, Symbol = "EUR/USD", Type = EOrderType.Market, Side = EOrderSide.Buy, Size = 0.1, SL = 20, SlPriceUnit = EPriceUnit.Pips };
            if (!ATSSystem.PreProcessAtsOrder(broker, order, false))
                throw new InvalidOperationException("no quote");
            order.Symbol = accounts[1].AccountInfo.AllowedSymbols.First(s => s.AreSymbolsEqual(order.Symbol));
            var placed = broker.PlaceOrder(order);
            if (!placed.State)
                throw new InvalidOperationException(placed.Msg);
            var held = broker.GetOrders(o => o.Ticket == placed.Obj.Ticket).Single();
            Result(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} on {3}, stop {4} pips below the fill", held.Side, held.Size, held.Symbol, held.BrokerID, Math.Round((held.OpenPrice - held.SL) / 0.0001, 1)));
            broker.Logout();
        }

        public static void SaveAndLoad()
        {
            Type type = AlertType("PriceMoreIndicatorAlert");
            Type seriesAlert = AlertType("SeriesAlert");

            dynamic alert = FormatterServices.GetUninitializedObject(type);
            alert.Initialize();
            alert.Name = "Above 1.3";
            alert.Symbol = "EURUSD";
            alert.IsSymbolAlert = true;
            alert.IsFixedValue2 = true;
            alert.FixedValue2 = 1.3;
            alert.Emails = (dynamic)new EmailCollection { "trader@example.com" };
            alert.WasRunning = true;
            string id = alert.ID;

            // AlertManager.SaveAlert and LoadAlerts write and read the list this way (into Core's
            // settings folder, which Mono can't reach).
            var saved = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(seriesAlert));
            saved.Add(alert);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".alt");
            var knownTypes = AlertManager.KnownAlerts;
            MethodInfo[] methods = typeof(LORRIRIA.Helper.SerializerHelper).GetMethods();
            methods.Single(m => m.Name == "ContractSerialize" && m.GetParameters()[0].ParameterType == typeof(string))
                .MakeGenericMethod(typeof(IList<>).MakeGenericType(seriesAlert)).Invoke(null, new object[] { path, saved, knownTypes });
            var loaded = (Array)methods.Single(m => m.Name == "ContractDeserialize" && m.GetParameters()[0].ParameterType == typeof(string))
                .MakeGenericMethod(seriesAlert.MakeArrayType()).Invoke(null, new object[] { path, knownTypes });
            File.Delete(path);

            dynamic back = loaded.GetValue(0);
            Result(string.Join(" ", back.Name, back.Symbol, ((double)back.FixedValue2).ToString(CultureInfo.InvariantCulture), back.WasRunning ? "running" : "not running",
                ((object)back.Condition).ToString(), string.Join(",", ((IEnumerable)back.Emails).Cast<string>()),
                back.IsStopped ? "stopped" : "started", back.ID == id ? "same id" : "new id") + (loaded.Length == 1 ? "" : " and more"));
        }
    }
}
