using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LORRIRIA.Chart;
using LORRIRIA.Chart.NeuralNetwork;
using LORRIRIA.CompareSymbolsManager;
using LORRIRIA.Interfaces;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    /// <summary>
    /// The chart's logic that Mono can load: the chart control, its drawings, templates and
    /// overlay boxes hold WPF colours and brushes, so the chart is tested through the parts beside
    /// them (saved indicator parameters, the template's reload rule, compare alignment, the neural
    /// network's engine). Undo and redo are not reached: the chart's undo entries hold a drawing's
    /// WPF brush.
    /// </summary>
    [TestFixture]
    public class ChartTests
    {
        [Test]
        public void SavedIndicatorParameters_ReadBackWithTheirTypes()
        {
            var saved = new XmlParameters();
            saved.OnSerializing(new List<object> { 14, 2.5, ".Close", ModulusFE.IndicatorType.Volume, null });

            var serializer = new XmlSerializer(typeof(XmlParameters));
            var writer = new StringWriter();
            serializer.Serialize(writer, saved);
            var opened = ((XmlParameters)serializer.Deserialize(new StringReader(writer.ToString()))).OnDeserialized();

            CollectionAssert.AreEqual(new object[] { 14, 2.5, ".Close", ModulusFE.IndicatorType.Volume, null }, opened);
            Assert.AreEqual(typeof(int), opened[0].GetType());
        }

        [Test]
        public void AppliedTemplate_ReloadsTheChartOnlyForTheSettingsOfItsChartType()
        {
            var current = new PriceStyleSettings();
            var template = current.Clone();
            template.MPDSettings.ATRLength = 20;

            Assert.AreEqual(14, current.MPDSettings.ATRLength, "the template's settings are a copy");
            Assert.IsFalse(template.AreCurrentApplicableSettingsChanged(current, EChartType.MPD), "ATR length is unused by fixed bricks");

            template.MPDSettings.BoxSize = 20;
            Assert.IsTrue(template.AreCurrentApplicableSettingsChanged(current, EChartType.MPD));
            Assert.IsFalse(template.AreCurrentApplicableSettingsChanged(current, EChartType.Candle));

            template.SSLSettings.NumberOfLines = 4;
            Assert.IsTrue(template.AreCurrentApplicableSettingsChanged(current, EChartType.SSL));
        }

        [Test]
        public void ComparedSymbol_IsAlignedToTheMainDatesAndStartsAtTheMainFirstClose()
        {
            var start = new DateTime(2020, 1, 6, 10, 0, 0);
            var mainDates = Enumerable.Range(0, 5).Select(i => start.AddHours(i)).ToList();
            var compared = new List<BarData>
                               {
                                   new BarData { Date = start.AddHours(-1), Close = 50 },
                                   new BarData { Date = start.AddHours(1), Close = 55 },
                                   new BarData { Date = start.AddHours(3.5), Close = 60 }
                               };

            CollectionAssert.AreEqual(new double?[] { 100, 110, 110, 110, 120 }, CompareSeriesAligner.Align(mainDates, 100, compared));
            CollectionAssert.AreEqual(new double?[] { null, 100, 100, 100, 109.09 },
                                      CompareSeriesAligner.Align(mainDates, 100, compared.Skip(1).ToList()).Select(v => v.HasValue ? Math.Round(v.Value, 2) : v));
        }

        /// <summary>
        /// Trained and asked as AsyncNeuralNetwork does (window, 8 hidden neurons, 100 epochs); the
        /// chart it reads and draws on, IChart, takes WPF colours, so it is not reached.
        /// </summary>
        [Test]
        public void NeuralNetwork_PredictsTheNextValueOfASineWaveAtEachBar()
        {
            var sine = Enumerable.Range(0, 61).Select(i => Math.Sin(i * Math.PI / 10)).ToList();
            var network = new NeuralNetworkForecaster(AsyncNeuralNetwork.Window, 8);
            network.Train(sine.Take(60).ToList(), 100);

            // As the chart draws it: each bar from the window's last on gets the value expected next.
            for (var i = AsyncNeuralNetwork.Window - 1; i < 60; i++)
                Assert.AreEqual(sine[i + 1], network.PredictNext(sine, i), 0.05);
        }
    }
}
