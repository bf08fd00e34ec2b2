using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using LORRIRIA.Chart.Alerts;
using ModulusFE;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The alerts as the global alert manager runs them: symbol alerts fed by a symbol source, and
    /// object alerts judged against a line. Mono can't load Core, so the alerts are made as
    /// DataContractSerializer makes them when it loads a saved file: without a constructor, then
    /// Initialize. An alert class that is not in the build yet (it waits on Core and the other
    /// areas' types) leaves its test ignored.
    /// </summary>
    [TestFixture]
    public class AlertsTests
    {
        class SymbolSource : ISymbolSource
        {
            public double? LastValue { get; set; }

            public event EventHandler<DataChangedEventArgs> DataChanged;

            public void Start(string symbol)
            {
            }

            public void Stop()
            {
            }

            public void Quote(double price)
            {
                LastValue = price;
                DataChanged(this, new DataChangedEventArgs { Value = price });
            }
        }

        static Type AlertType(string name)
        {
            Type type = typeof(ISymbolSource).Assembly.GetType("LORRIRIA.Chart.Alerts." + name);
            if (type == null)
                Assert.Ignore(name + " is not in the build yet");
            return type;
        }

        /// <summary>
        /// An initialised alert of the named type; its fired prices are added to the list.
        /// </summary>
        static dynamic NewAlert(string name, List<double> fired)
        {
            dynamic alert = FormatterServices.GetUninitializedObject(AlertType(name));
            alert.Initialize();
            alert.AlertFired += new EventHandler((sender, e) => fired.Add(((dynamic)sender).TriggeredPrice));
            return alert;
        }

        /// <summary>
        /// A started symbol alert on EURUSD with fixed values, the last quote being the given
        /// price.
        /// </summary>
        static SymbolSource StartSymbolAlert(dynamic alert, double lastPrice, double value2, double? value3 = null)
        {
            var source = new SymbolSource { LastValue = lastPrice };
            alert.IsSymbolAlert = true;
            alert.Symbol = "EURUSD";
            alert.SymbolSource = source;
            alert.IsFixedValue2 = true;
            alert.FixedValue2 = value2;
            alert.IsFixedValue3 = value3.HasValue;
            alert.FixedValue3 = value3;
            Assert.IsTrue(alert.Start());
            return source;
        }

        [Test]
        public void PriceAlert_FiresOnTheQuoteThatCrossesTheLevelAndNotBefore()
        {
            var fired = new List<double>();
            dynamic alert = NewAlert("IndicatorAlerts.CrossingUpIndicatorAlert", fired);
            SymbolSource source = StartSymbolAlert(alert, 1.1990, 1.2000);

            source.Quote(1.1995);
            source.Quote(1.1980);
            Assert.IsEmpty(fired);

            source.Quote(1.2005);
            CollectionAssert.AreEqual(new[] { 1.2005 }, fired);
        }

        [Test]
        public void ChannelAlerts_FireOnEnteringAndOnLeaving_OnlyAfterBeingOnTheOtherSide()
        {
            var entered = new List<double>();
            dynamic entering = NewAlert("EnteringChannelIndicatorAlert", entered);
            // The bounds may be given either way round.
            SymbolSource enteringSource = StartSymbolAlert(entering, 1.5, 2.0, 1.0);
            enteringSource.Quote(1.8);
            enteringSource.Quote(2.5);
            enteringSource.Quote(1.2);
            CollectionAssert.AreEqual(new[] { 1.2 }, entered, "a start inside does not count as entering");

            var left = new List<double>();
            dynamic exiting = NewAlert("IndicatorAlerts.ExitingChannelIndicatorAlert", left);
            SymbolSource exitingSource = StartSymbolAlert(exiting, 0.5, 1.0, 2.0);
            exitingSource.Quote(0.7);
            exitingSource.Quote(1.0);
            exitingSource.Quote(1.5);
            exitingSource.Quote(2.0);
            exitingSource.Quote(2.1);
            CollectionAssert.AreEqual(new[] { 2.1 }, left, "a start outside does not count as leaving, and a bound is still inside");
        }

        [Test]
        public void EnteringChannelChecker_ArmsOutsideOnlyAndTreatsABoundAsInside()
        {
            var fired = new List<double>();
            var checker = new EnteringChanelConditionChecker(fired.Add);

            checker.Start(null, 1.0, 2.0);
            checker.OnNewPrice(1.5, 1.0, 2.0);
            checker.OnNewPrice(1.0, 1.0, 2.0);
            Assert.IsEmpty(fired, "prices inside or on a bound do not arm");

            checker.OnNewPrice(0.9, 1.0, 2.0);
            checker.OnNewPrice(0.95, null, 2.0);
            checker.OnNewPrice(1.0, 1.0, 2.0);
            CollectionAssert.AreEqual(new[] { 1.0 }, fired);

            checker.Stop();
            checker.OnNewPrice(1.5, 1.0, 2.0);
            Assert.AreEqual(1, fired.Count, "Stop disarms");
        }

        [Test]
        public void ObjectAlert_FiresWhenThePriceCrossesTheDrawnLineUpwards()
        {
            var fired = new List<double>();
            dynamic alert = NewAlert("ObjectAlerts.CrossesUpObjectAlert", fired);
            MethodInfo onNewValue = ((Type)alert.GetType()).GetMethod("OnNewValue", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<double, double?, double> tick = (line, previous, price) => onNewValue.Invoke(alert, new object[] { line, previous, price, null });

            tick(1.2, null, 1.21);
            tick(1.2, 1.21, 1.19);
            tick(1.2, 1.19, 1.195);
            Assert.IsEmpty(fired);

            tick(1.2, 1.195, 1.205);
            CollectionAssert.AreEqual(new[] { 1.205 }, fired);
            Assert.AreEqual(1.2, (double)alert.TriggerPrice, "the level is the line's value at that bar");
        }

        [Test]
        public void Alert_SavedAndLoadedBack_KeepsItsSettingsAndGetsANewId()
        {
            Type type = AlertType("PriceMoreIndicatorAlert");
            dynamic alert = FormatterServices.GetUninitializedObject(type);
            alert.Initialize();
            alert.Name = "Above 1.3";
            alert.Symbol = "EURUSD";
            alert.IsSymbolAlert = true;
            alert.IsFixedValue2 = true;
            alert.FixedValue2 = 1.3;
            alert.Emails = new EmailCollection { "trader@example.com" };
            alert.WasRunning = true;
            string id = alert.ID;

            // AlertManager.SaveAlert and LoadAlerts write and read the list this way.
            Type seriesAlert = AlertType("SeriesAlert");
            IList saved = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(seriesAlert));
            saved.Add(alert);
            string path = Path.Combine(TestContext.CurrentContext.WorkDirectory, "AlertsV2.alt");
            var knownTypes = new[] { type, typeof(EmailCollection) };
            typeof(LORRIRIA.Helper.SerializerHelper).GetMethods().Single(m => m.Name == "ContractSerialize" && m.GetParameters()[0].ParameterType == typeof(string))
                .MakeGenericMethod(typeof(IList<>).MakeGenericType(seriesAlert)).Invoke(null, new object[] { path, saved, knownTypes });
            var loaded = (Array)typeof(LORRIRIA.Helper.SerializerHelper).GetMethods().Single(m => m.Name == "ContractDeserialize" && m.GetParameters()[0].ParameterType == typeof(string))
                .MakeGenericMethod(seriesAlert.MakeArrayType()).Invoke(null, new object[] { path, knownTypes });

            Assert.AreEqual(1, loaded.Length);
            dynamic back = loaded.GetValue(0);
            Assert.AreEqual("Above 1.3", (string)back.Name);
            Assert.AreEqual("EURUSD", (string)back.Symbol);
            Assert.AreEqual(1.3, (double?)back.FixedValue2);
            Assert.IsTrue((bool)back.WasRunning);
            CollectionAssert.AreEqual(new[] { "trader@example.com" }, (IEnumerable)back.Emails);
            Assert.AreEqual("More", ((object)back.Condition).ToString(), "the condition comes back from the type");
            Assert.IsTrue((bool)back.IsStopped);
            Assert.AreNotEqual(id, (string)back.ID);
        }
    }
}
