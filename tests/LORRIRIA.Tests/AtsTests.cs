using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using LORRIRIA.Interfaces;
using LORRIRIA.TradeScript;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The trading script engine on bars made here, and, through the program's own classes, a
    /// system built from wizard conditions running on a chart's bars and a backtest over the
    /// sample bars. The program's classes run in their own application domain (see AlertsTests).
    /// The stock scanner's items are not reached: their script runs only on the bars of their
    /// BarBuilder, which asks Core's data manager, and Mono doesn't load Core.
    /// </summary>
    [TestFixture]
    public class AtsTests
    {
        static List<DataRecord> Records(params double[] closes)
        {
            return closes.Select((c, i) => new DataRecord
            {
                DateTime = new DateTime(2020, 1, 1).AddHours(i), Open = c, High = c + 0.5, Low = c - 0.5, Close = c, Volume = 100
            }).ToList();
        }

        /// <summary>The script's answer on each record, run on the records up to it.</summary>
        static string[] RunOnEachBar(string script, List<DataRecord> records)
        {
            return records.Select((r, i) => new Script { m_records = records.Take(i + 1).ToList() }.RunScript(script, false)).ToArray();
        }

        [Test]
        public void Crossover_GivesAlertOnTheBarWhereItHappensAndNotBefore()
        {
            // The close crosses above its 3-bar average on bar 5 (1, 1, 1, 1, 1, then 3 > 1.67).
            var results = RunOnEachBar("CROSSOVER(CLOSE, SMA(CLOSE, 3)) AND VOLUME > 0", Records(1, 1, 1, 1, 1, 3, 4, 5));

            CollectionAssert.AreEqual(new[] { Script.NotEnoughData, Script.NotEnoughData, Script.NotEnoughData, "", "", "ALERT", "", "" }, results);
        }

        [Test]
        public void Validator_ReportsASyntaxErrorWithItsPlace_AndTrimsTheScript()
        {
            string bad = "CLOSE > OPEN AND\nCLOSE > SMA(CLOSE, 14\n";
            string good = "  CROSSOVER(CLOSE, EMA(CLOSE, 9)) OR CandlestickPattern() = DOJI  ";

            var badResult = new Validator().ExtendValidate(ref bad);
            var goodResult = new Validator().ExtendValidate(ref good);
            var unknown = "RSI(CLOSE, SIMPLE) > 50";

            Assert.IsFalse(badResult.IsValid);
            Assert.AreEqual("Expected ')' but found end of script at line 2, column 22", badResult.FullErrorMessage);
            Assert.IsTrue(goodResult.IsValid, goodResult.FullErrorMessage);
            Assert.AreEqual("CROSSOVER(CLOSE, EMA(CLOSE, 9)) OR CandlestickPattern() = DOJI", good);
            Assert.AreEqual("Argument 2 of RSI must be a number at line 1, column 12", new Validator().ExtendValidate(ref unknown).FullErrorMessage);
        }

        [Test]
        public void Script_ReadsExponentNumbers_AndAnswersARunFaultAsAnError()
        {
            // A wizard's fixed value of 0.00001 is written as 1E-05; a period of 0 passes the
            // checks but can't be run.
            Assert.AreEqual("ALERT", new Script { m_records = Records(1) }.RunScript("CLOSE > 1E-05 AND CLOSE < 2.5e+0", false));
            StringAssert.StartsWith("Error: ", new Script { m_records = Records(1, 2, 3) }.RunScript("SMA(CLOSE, 0) > 1", false));
        }

        [Test]
        public void ChartIndicatorLines_HeikinAshiTrueRangeSumAndPivot_MatchValuesWorkedByHand()
        {
            // Heikin-Ashi on closes 10, 12, 14 (open = close): the first bar is the record (open 10),
            // then open = (10 + 10) / 2 = 10 and close = (12 + 12.5 + 11.5 + 12) / 4 = 12, then
            // open = (10 + 12) / 2 = 11.
            CollectionAssert.AreEqual(new[] { "", "", "ALERT" }, RunOnEachBar("HEIKENASHIOPEN() = 11", Records(10, 12, 14)));

            // Closes 10, 11, 10.5, 12 (high/low +-0.5): true ranges from bar 1 are 11.5 - 10 = 1.5,
            // 11 - 10 = 1 and 12.5 - 10.5 = 2; Wilder's 2-bar average starts at 1.25 on bar 2 and
            // goes half way to 2, 1.625, on bar 3; the sum is twice that, 2.5 then 3.25.
            CollectionAssert.AreEqual(new[] { Script.NotEnoughData, Script.NotEnoughData, "", "ALERT" },
                RunOnEachBar("TRSUM(2) = 3.25", Records(10, 11, 10.5, 12)));

            // Hourly bars from midnight; the day rolls over at 17:00, so bars 0 to 16 are one day:
            // high 12.5 (bar 5), low 9.5, last close 11. From bar 17: P = (12.5 + 9.5 + 11) / 3 = 11,
            // R1 = 2 * 11 - 9.5 = 12.5, S1 = 2 * 11 - 12.5 = 9.5.
            var closes = Enumerable.Repeat(10.0, 18).ToArray();
            closes[5] = 12;
            closes[16] = 11;
            var results = RunOnEachBar("PIVOT() = 11 AND PIVOTR1(0) = 12.5 AND PIVOTS1() = 9.5", Records(closes));
            Assert.AreEqual(Script.NotEnoughData, results[16]);
            Assert.AreEqual("ALERT", results[17]);
        }

        [Test]
        public void WizardIndicatorItems_ValidateAndRunAsTheWizardWritesThem()
        {
            // Each item's script as IndicatorTS writes it (e.g. "ParabolicSAR(,0.02,0.2)",
            // "MoneyFlowIndex(,VOLUME,2)"), compared with itself, validates and runs to a value.
            Assert.AreEqual("ok ok ok ok ok", Run(AtsScenarios.WizardIndicatorItems));
        }

        [Test]
        public void ScannerTaskRunner_RunsTheNextActionAfterOneThatThrew()
        {
            Assert.AreEqual("second ran", Run(AtsScenarios.ScannerRunnerAfterAFailedAction));
        }

        static string Run(CrossAppDomainDelegate scenario)
        {
            AppDomain domain = AppDomain.CreateDomain("Ats", null, AppDomain.CurrentDomain.SetupInformation);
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
        public void SystemFromWizardConditions_RaisesEachAlertOnTheBarItFires()
        {
            // The close crosses above 1.1025 on bar 3 and back below 1.1015 on bar 6; a bar is
            // judged once the next one has started.
            Assert.AreEqual("CROSSOVER(CLOSE, 1.1025) | CROSSOVER(1.1015, CLOSE); bar 3: Buy, Auto; bar 6: Close, Auto",
                Run(AtsScenarios.WizardSystemOnChartBars));
        }

        [Test]
        public void Backtest_OverTheSampleBars_GivesTheTradesItsRulesImply()
        {
            Assert.AreEqual("as the rules imply", Run(AtsScenarios.BacktestOverSampleBars));
        }
    }

    /// <summary>
    /// Scenarios run in their own domain; each leaves its outcome as "result". They reach the
    /// program's classes by name only.
    /// </summary>
    static class AtsScenarios
    {
        const string Eur = "EUR/USD";

        static void Result(string value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }

        /// <summary>The program's types by name; a missing one throws.</summary>
        static Type[] Types(params string[] names)
        {
            var program = Assembly.Load("LORRIRIA");
            return names.Select(n => program.GetType("LORRIRIA." + n, true)).ToArray();
        }

        static dynamic New(Type type, params object[] args)
        {
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        static dynamic Enum(Type[] types, string name, string value)
        {
            return System.Enum.Parse(types[0].Assembly.GetType("LORRIRIA." + name), value);
        }

        /// <summary>Adds a handler to an event whatever its EventHandler&lt;T&gt; type.</summary>
        static void On(object target, string eventName, Action<dynamic> handler)
        {
            var info = target.GetType().GetEvent(eventName);
            var sender = Expression.Parameter(typeof(object));
            var args = Expression.Parameter(info.EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType);
            var call = Expression.Invoke(Expression.Constant(handler), Expression.Convert(args, typeof(object)));
            info.AddEventHandler(target, Expression.Lambda(info.EventHandlerType, call, sender, args).Compile());
        }

        static List<BarData> SampleBars(string symbol)
        {
            Func<string, double> number = s => double.Parse(s, CultureInfo.InvariantCulture);
            return File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketData", "bars.csv")).Skip(1)
                .Select(line => line.Split(',')).Where(row => row[0] == symbol)
                .Select(row => new BarData
                {
                    Date = DateTime.ParseExact(row[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    Open = number(row[2]), High = number(row[3]), Low = number(row[4]), Close = number(row[5]), Volume = number(row[6])
                }).ToList();
        }

        /// <summary>A chart's bars as a trading system reads them.</summary>
        class BarsProvider : IAlertDataProvider
        {
            public BarsProvider(string symbol)
            {
                Bars = new RangeObservableCollection<BarData>();
                SourceSelection = new ChartSelection { Symbol = symbol };
            }

            public RangeObservableCollection<BarData> Bars { get; set; }
            public ChartSelection SourceSelection { get; private set; }
            public DateTime LastQuoteTime { get { return Bars.Last().Date; } }
            public double LastQuotePrice { get { return Bars.Last().Close; } }
            public event EventHandler OnSourceElementChanged;
            public event EventHandler OnSourceDisconnected;
        }

        static dynamic Alert(Type[] t, string name, string script, dynamic action)
        {
            dynamic alert = New(t[1]);
            alert.AlertName = name;
            alert.Script = script;
            alert.TradingAction = action;
            return alert;
        }

        /// <summary>
        /// Indicator items as the wizard makes them: an indicator's parameters from the chart
        /// library's list (the period set to 2, as its editor would), the script from IndicatorTS,
        /// validated as the system's view validates a script (TSHelper.ValidateScript) and run over
        /// four bars. The wizard is a WPF control and IndicatorTS's constructors make a series list
        /// of WPF colours, neither of which Mono loads: the items are made here as the wizard's
        /// GetIndicators makes them.
        /// </summary>
        public static void WizardIndicatorItems()
        {
            var t = Types("Classes.IndicatorTS", "Classes.IndicatorParameterEx", "Auto_Trading_System.TSHelper");
            var records = new[] { 10, 11, 10.5, 12 }.Select((c, i) => new DataRecord
            {
                DateTime = new DateTime(2020, 1, 1).AddHours(i), Open = c, High = c + 0.5, Low = c - 0.5, Close = c, Volume = 100
            }).ToList();
            var items = new[]
            {
                Tuple.Create(ModulusFE.IndicatorType.ParabolicSAR, ""),
                Tuple.Create(ModulusFE.IndicatorType.MoneyFlowIndex, ""),
                Tuple.Create(ModulusFE.IndicatorType.RelativeStrengthIndex, ""),
                Tuple.Create(ModulusFE.IndicatorType.OnBalanceVolume, ""),
                Tuple.Create(ModulusFE.IndicatorType.MovingAverageEnvelope, "Up")
            };
            var results = new List<string>();
            foreach (var item in items)
            {
                var parameters = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t[1]));
                foreach (var p in ModulusFE.StockChartX_IndicatorsParameters.GetIndicatorParameters(item.Item1))
                {
                    dynamic parameter = New(t[1]);
                    parameter.Name = p.Name;
                    parameter.ParameterType = p.ParameterType;
                    parameter.ValueType = p.ValueType;
                    parameter.DefaultValue = p.Name == "Periods" ? 2 : p.DefaultValue;
                    parameters.Add(parameter);
                }
                dynamic indicator = FormatterServices.GetUninitializedObject(t[0]);
                indicator.Type = item.Item1;
                indicator.SerieName = item.Item2;
                indicator.Params = (dynamic)parameters;
                string script = indicator.ToString();
                var args = new object[] { script + " = " + script };
                var error = (string)t[2].GetMethod("ValidateScript").Invoke(null, args);
                var verdict = new Script { m_records = records }.RunScript((string)args[0], false);
                results.Add(error == "" && verdict == Script.Alert ? "ok" : script + " gave '" + error + verdict + "'");
            }
            Result(string.Join(" ", results));
        }

        /// <summary>
        /// A scanner item's runner (ScannerItemVM runs each scan through it): an action that throws,
        /// then another. The item itself builds its bars through Core, which Mono doesn't load.
        /// </summary>
        public static void ScannerRunnerAfterAFailedAction()
        {
            dynamic runner = New(Types("StockScanner.ContinuousTaskRunner")[0]);
            var ran = new ManualResetEventSlim();
            runner.Run((Action)(() => { throw new InvalidOperationException("scan failed"); }));
            runner.Run((Action)ran.Set);
            Result(ran.Wait(5000) ? "second ran" : "second never ran");
        }

        /// <summary>
        /// Wizard rows make the two scripts; the system runs on a chart's bars as with automatic
        /// execution and raises each alert with its execution type. Taking the alert's action is
        /// Core.TsOnOnAlert's, and Mono doesn't load Core (its main window is WPF): no broker is
        /// reached, so none is given (the backtest takes the actions).
        /// </summary>
        public static void WizardSystemOnChartBars()
        {
            var t = Types("Auto_Trading_System.ATSSystem", "Auto_Trading_System.AutoTradingAlert", "Auto_Trading_System.SimpleScriptRow",
                "Classes.CandleTS", "Classes.FixedValueTS");
            object crossover = Enum(t, "Classes.EConditionTypes", "Intersects"), end = Enum(t, "Classes.ENextActionTypes", "Non");
            string up = ((string)New(t[2], New(t[3], "CLOSE"), New(t[4], 1.1025), crossover, end).GetScript()).Trim();
            string down = ((string)New(t[2], New(t[4], 1.1015), New(t[3], "CLOSE"), crossover, end).GetScript()).Trim();

            dynamic system = New(t[0]);
            system.Name = "Wizard";
            system.AlertsList.Add(Alert(t, "Buy", up, null));
            system.AlertsList.Add(Alert(t, "Close", down, null));
            var log = new List<string> { up + " | " + down };
            var bar = 0;
            On((object)system, "OnAlert", e => log.Add(string.Format("bar {0}: {1}, {2}", bar - 1, e.AutoTradingAlert.AlertName, e.ExecutionType)));

            var provider = new BarsProvider(Eur);
            system.StartSystem(provider, null);
            var closes = new[] { 1.1000, 1.1010, 1.1020, 1.1030, 1.1040, 1.1030, 1.1010, 1.1000 };
            for (; bar < closes.Length; bar++)
                provider.Bars.Add(new BarData { Date = new DateTime(2026, 1, 5, 8, 0, 0).AddHours(bar), Open = closes[bar], High = closes[bar], Low = closes[bar], Close = closes[bar] });
            system.StopSystem();
            Result(string.Join("; ", log));
        }

        /// <summary>
        /// Buys one lot when the close crosses above its 10-bar average and closes the buys when it
        /// crosses back below, fed bar by bar to the simulated broker as BackTestViewModel feeds it;
        /// the trades and the balance are checked against the same rule worked out here.
        /// BackTestViewModel itself (its history requests, the symbols' pip and lot sizes from the
        /// broker and the result window it fills) goes through Core, which Mono doesn't load.
        /// </summary>
        public static void BacktestOverSampleBars()
        {
            var t = Types("Auto_Trading_System.ATSSystem", "Auto_Trading_System.AutoTradingAlert", "Auto_Trading_System.AtsOrder",
                "Auto_Trading_System.OpenOrderAction", "Auto_Trading_System.ClosePositionAction", "BackTest.SimulatedBroker");
            var bars = SampleBars(Eur);
            dynamic order = New(t[2]);
            order.Symbol = Eur;
            order.Type = EOrderType.Market;
            order.Size = 1.0;
            dynamic open = New(t[3]);
            open.Order = order;
            dynamic close = New(t[4]);
            close.AllBuys = true;
            dynamic system = New(t[0]);
            system.Name = "Average cross";
            system.EntryFrequency = Enum(t, "Auto_Trading_System.EntryFrequency", "One");
            system.AlertsList.Add(Alert(t, "Buy", "CROSSOVER(CLOSE, SMA(CLOSE, 10))", open));
            system.AlertsList.Add(Alert(t, "Close", "CROSSOVER(SMA(CLOSE, 10), CLOSE)", close));

            dynamic broker = New(t[5]);
            broker.Balance = 10000.0;
            broker.Symbol2PipSize = new Dictionary<string, double> { { Eur, 0.00001 } };
            broker.Symbol2LotSize = new Dictionary<string, double> { { Eur, 100000 } };
            broker.HistoryBars = new Dictionary<string, List<BarData>> { { Eur, bars } };
            var provider = new BarsProvider(Eur);
            system.StartBacktestSystem(provider, broker);
            foreach (var bar in bars)
            {
                broker.UpdateTick4Symbol(Eur, bar.Date, bar.Close, bar.Close, bar.Low, bar.High, true);
                provider.Bars.Add(bar);
            }
            system.StopSystem();

            // The rule worked out here: flat, a cross above the average opens at that close; long, a
            // cross below closes at that close.
            var c = bars.Select(b => b.Close).ToArray();
            var sma = c.Select((v, i) => i < 9 ? (double?)null : c.Skip(i - 9).Take(10).Average()).ToArray();
            var trades = new List<double[]>();
            double? entry = null;
            for (int i = 10; i < c.Length; i++)
            {
                if (entry == null && c[i - 1] <= sma[i - 1] && c[i] > sma[i])
                    entry = c[i];
                else if (entry != null && sma[i - 1] <= c[i - 1] && sma[i] > c[i])
                {
                    trades.Add(new[] { entry.Value, c[i] });
                    entry = null;
                }
            }
            Func<double, string> f = v => Math.Round(v, 2).ToString(CultureInfo.InvariantCulture);
            string expected = string.Format("trades {0} [{1}], open {2}, balance {3}", trades.Count, string.Join(" ", trades.Select(p => p[0] + ">" + p[1])),
                entry == null ? 0 : 1, f(10000 + trades.Sum(p => (p[1] - p[0]) * 100000)));

            var closed = ((IEnumerable<dynamic>)broker.ClosedOrders).ToList();
            string actual = string.Format("trades {0} [{1}], open {2}, balance {3}", closed.Count, string.Join(" ", closed.Select(o => o.OpenPrice + ">" + o.ClosePrice)),
                broker.OpenedOrders.Count, f(broker.Balance));
            Result(trades.Count > 0 && actual == expected ? "as the rules imply" : actual + " | expected " + expected);
        }
    }

    /// <summary>
    /// A basket as a trading system's action: the system opens a market order at the basket's
    /// amount for each symbol of the basket, on its side. The basket window (ucBasketOrders, a WPF
    /// control) and Core's saving and loading of baskets can't be loaded under Mono; the system
    /// runs as BackTestViewModel runs it, on the simulated broker, which has each symbol's tick
    /// before the bar is added.
    /// </summary>
    [TestFixture]
    public class BasketOrderTests
    {
        class BarsOnChart : IAlertDataProvider
        {
            public RangeObservableCollection<BarData> Bars { get; set; }
            public ChartSelection SourceSelection { get; set; }
            public DateTime LastQuoteTime { get { return Bars.Last().Date; } }
            public double LastQuotePrice { get { return Bars.Last().Close; } }
            public event EventHandler OnSourceElementChanged;
            public event EventHandler OnSourceDisconnected;
        }

        [Test]
        public void BasketAction_OpensAMarketOrderForEachSymbolOnItsSide()
        {
            var basket = new Windows.BasketOrder { Name = "Dollar", Amount = 0.3 };
            basket.Buy.AddRange(new[] { "EUR/USD", "GBP/USD" });
            basket.Sell.Add("AUD/USD");
            var system = new Auto_Trading_System.ATSSystem { Name = "Basket" };
            system.AlertsList.Add(new Auto_Trading_System.AutoTradingAlert
            {
                AlertName = "Now", Script = "CLOSE > 1", TradingAction = new Auto_Trading_System.BasketOrderAction { BasketOrder = basket }
            });
            var symbols = new[] { "EUR/USD", "GBP/USD", "AUD/USD" };
            var broker = new BackTest.SimulatedBroker
            {
                Symbol2PipSize = symbols.ToDictionary(s => s, s => 0.0001), Symbol2LotSize = symbols.ToDictionary(s => s, s => 100000.0)
            };
            var chart = new BarsOnChart { Bars = new RangeObservableCollection<BarData>(), SourceSelection = new ChartSelection { Symbol = "EUR/USD" } };
            system.StartBacktestSystem(chart, broker);

            var date = new DateTime(2026, 1, 5, 8, 0, 0);
            broker.UpdateTick4Symbol("EUR/USD", date, 1.1, 1.1002, 1.0995, 1.1005);
            broker.UpdateTick4Symbol("GBP/USD", date, 1.3, 1.3003, 1.2995, 1.3005);
            broker.UpdateTick4Symbol("AUD/USD", date, 0.7, 0.7002, 0.6995, 0.7005);
            chart.Bars.Add(new BarData { Date = date, Open = 1.1, High = 1.1005, Low = 1.0995, Close = 1.1 });
            system.StopSystem();

            var opened = new List<string>();
            foreach (var order in broker.OpenedOrders)
                opened.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} at {3}", order.Side, order.Size, order.Symbol, order.OpenPrice));
            CollectionAssert.AreEqual(new[] { "Buy 0.3 EUR/USD at 1.1002", "Buy 0.3 GBP/USD at 1.3003", "Sell 0.3 AUD/USD at 0.7" }, opened);
        }
    }
}
