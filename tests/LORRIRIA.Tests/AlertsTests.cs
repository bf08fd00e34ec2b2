using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Interfaces;
using ModulusFE;
using Moq;
using NUnit.Framework;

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
        public void AlertTradingAction_OpensTheOrderOnTheChosenAccountAndClosesItsBuys()
        {
            // The alert trades on account 2302 only; 2301, the default, keeps the buy placed on it.
            Assert.AreEqual("placed: Buy 0.1 EUR/USD on 2302; after closing: Buy on 2301", Run(AlertScenarios.TradingAction));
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
        /// Starts a symbol alert on EURUSD with fixed values, the last quote being the given price.
        /// Signatures here name no type of the program's assemblies: NUnit reads the attributes of
        /// every method, which would load them.
        /// </summary>
        static void StartSymbolAlert(object alert, double lastPrice, double value2, double? value3)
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
        }

        /// <summary>
        /// Hands each price to the alert as its symbol source's DataChanged does.
        /// </summary>
        static void Quote(object alert, params double[] prices)
        {
            MethodInfo onDataChanged = AlertType("SeriesAlert").GetMethod("SymbolSeriesOnDataChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (double price in prices)
                onDataChanged.Invoke(alert, new object[] { null, new DataChangedEventArgs { Value = price } });
        }

        public static void PriceCrossing()
        {
            var fired = new List<double>();
            object alert = NewAlert("IndicatorAlerts.CrossingUpIndicatorAlert", fired);

            StartSymbolAlert(alert, 1.1990, 1.2000, null);
            Quote(alert, 1.1995, 1.1980);
            string before = Fired(fired);
            Quote(alert, 1.2005);
            Result("after 1.1995, 1.198: " + before + "; fired at " + Fired(fired));
        }

        public static void ChannelEnteringAndLeaving()
        {
            var entered = new List<double>();
            var left = new List<double>();
            object entering = NewAlert("EnteringChannelIndicatorAlert", entered);
            object exiting = NewAlert("IndicatorAlerts.ExitingChannelIndicatorAlert", left);

            // The bounds may be given either way round.
            StartSymbolAlert(entering, 1.5, 2.0, 1.0);
            Quote(entering, 1.8, 2.5, 1.2);
            StartSymbolAlert(exiting, 0.5, 1.0, 2.0);
            Quote(exiting, 0.7, 1.0, 1.5, 2.0, 2.1);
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
        /// A price alert, made as the alert manager's dialog makes it (a series alert on a symbol),
        /// fires with the trading action set in its window: Core.ProcessAlertTradingAction places
        /// the action's order on each of the alert's accounts, and a close-positions action closes
        /// that account's buys. Mono loads neither Core (its MainWindow is a WPF ribbon window) nor
        /// the add-alert view model (its fields are WPF Visibility values), so the action and
        /// accounts are stored on the alert as ProcessOk stores them, and Core's steps are taken
        /// here through the classes it calls; the windows and AlertWindowHelper are WPF too.
        /// </summary>
        public static void TradingAction()
        {
            const string eur = "EUR/USD";
            var quote = new QuoteData { Symbol = eur, BidPrice = 1.1, AskPrice = 1.1005, PipSize = 0.0001, Date = DateTime.UtcNow, FeedName = "Test" };
            var feed = new Mock<IDataFeed>();
            feed.Setup(f => f.AllowedSymbols).Returns(new ReadOnlyCollection<Symbol>(new List<Symbol> { new Symbol { Name = eur } }));
            feed.Setup(f => f.GetPipSize(It.IsAny<string>())).Returns(0.0001);
            feed.Setup(f => f.GetLastPrice(It.IsAny<string>())).Returns(quote);
            var broker = new Broker.Broker();
            broker.SetFeeds(feed.Object, null);
            var accounts = new[] { "2301", "2302" }.Select(user => new AccountParams { Name = user, BrokerName = Broker.Broker.FOREX_DEMO_BROKER, User = user, Balance = 100000, ServerName = "Demo server", IsDemo = true }).ToList();
            accounts.ForEach(account => broker.Login(account));
            broker.SetDefaultConnection(accounts[0]);
            feed.Raise(f => f.OnQuote += null, new LORRIRIA.Interfaces.QuoteEventArgs(quote));
            broker.PlaceOrder(new Order { BrokerID = "-1", Symbol = eur, Side = EOrderSide.Buy, Type = EOrderType.Market, Size = 0.1 });

            dynamic alert = FormatterServices.GetUninitializedObject(AlertType("PriceMoreIndicatorAlert"));
            alert.Initialize();
            alert.IsSymbolAlert = true;
            alert.Symbol = eur;
            // The order as wndAtsNewPosition gives it, "[Auto]" standing for the alert's symbol.
            var action = new OpenOrderAction { Order = new AtsOrder { Symbol = "[Auto]", Type = EOrderType.Market, Side = EOrderSide.Buy, Size = 0.1 } };
            alert.TradingAction = action.Clone();
            alert.Ids = new List<string> { accounts[1].AccountID };

            foreach (string id in alert.Ids)
            {
                var order = (AtsOrder)((OpenOrderAction)alert.TradingAction).Order.Clone();
                order.BrokerID = id;
                // On no chart, a series alert's own symbol.
                order.Symbol = alert.Symbol;
                if (ATSSystem.PreProcessAtsOrder(broker, order, false))
                    broker.PlaceOrder(order);
            }
            string placed = string.Join(", ", broker.GetOrders(o => o.BrokerID == accounts[1].AccountID)
                .Select(o => string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} on {3}", o.Side, o.Size, o.Symbol, o.BrokerID)));

            var close = new ClosePositionAction { AllBuys = true };
            foreach (string id in alert.Ids)
                foreach (var order in broker.GetOrders(o => o.Symbol == eur && o.Side == (close.AllBuys ? EOrderSide.Buy : EOrderSide.Sell) && o.BrokerID == id))
                    broker.CloseOrder(order);
            Result("placed: " + placed + "; after closing: " + string.Join(", ", broker.GetOrders(o => true).Select(o => o.Side + " on " + o.BrokerID)));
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

            // AlertManager.SaveAlert and LoadAlerts write and read the list this way.
            var saved = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(seriesAlert));
            saved.Add(alert);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".alt");
            var knownTypes = new[] { type, typeof(EmailCollection) };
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
