using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace LORRIRIA.Chart.NeuralNetwork
{
    /// <summary>
    /// Trains one neural network per chosen series of a chart, off the UI thread, and adds its
    /// forecast to the chart as a line named after the series plus ForecastSuffix: the value at
    /// each bar is what the network, fed the bars up to it, expects for the next bar, so the last
    /// bar shows the forecast for the bar to come.
    /// </summary>
    public class AsyncNeuralNetwork
    {
        public const string ForecastSuffix = " NN Forecast";

        /// <summary>
        /// Past values each forecast is made from.
        /// </summary>
        public const int Window = 10;

        private const int HiddenNeurons = 8;
        private const int Epochs = 100;

        private readonly IChart _chart;
        private readonly TaskScheduler _scheduler;
        private readonly CancellationToken _token;

        /// <param name="chart">The chart whose series are forecast and that shows the results.</param>
        /// <param name="scheduler">Scheduler of the chart's thread; progress and results are handed over on it.</param>
        /// <param name="token">Stops the training when cancelled; nothing is drawn then.</param>
        public AsyncNeuralNetwork(IChart chart, TaskScheduler scheduler, CancellationToken token)
        {
            _chart = chart;
            _scheduler = scheduler;
            _token = token;
        }

        /// <summary>
        /// Raised on the chart's thread with the number of training steps in all and the number
        /// done; the two are equal once every series is processed.
        /// </summary>
        public event Action<object, int, int> ProgressCallback;

        /// <summary>
        /// Starts the work and returns at once. Must be called on the chart's thread, which reads
        /// the series values here.
        /// </summary>
        public Task ProcessAsync(List<string> seriesNames)
        {
            var inputs = seriesNames.Select(name => new SeriesInput(name, _chart.GetSeriesByName(name))).ToList();
            var points = inputs.Count * Epochs;

            return Task.Factory.StartNew(() =>
                {
                    var done = 0;
                    foreach (var input in inputs)
                    {
                        if (input.Values.Count > Window)
                        {
                            var network = new NeuralNetworkForecaster(Window, HiddenNeurons);
                            var start = done;
                            network.Train(input.Values, Epochs, epoch =>
                                {
                                    Report(points, start + epoch);
                                    return !_token.IsCancellationRequested;
                                });
                            if (_token.IsCancellationRequested)
                                return;

                            var forecast = new List<double?>();
                            for (var i = 0; i < input.Values.Count; i++)
                            {
                                forecast.Add(i >= Window - 1 ? network.PredictNext(input.Values, i) : (double?)null);
                            }
                            Task.Factory.StartNew(() => Draw(input, forecast), CancellationToken.None, TaskCreationOptions.None, _scheduler);
                        }
                        done += Epochs;
                        Report(points, done);
                    }
                }, _token);
        }

        private void Report(int points, int point)
        {
            Task.Factory.StartNew(() =>
                {
                    var handler = ProgressCallback;
                    if (handler != null)
                        handler(this, points, point);
                }, CancellationToken.None, TaskCreationOptions.None, _scheduler);
        }

        private void Draw(SeriesInput input, List<double?> forecast)
        {
            var name = input.Name + ForecastSuffix;
            _chart.RemoveSeries(name);
            var series = _chart.AddSeries(name, input.PanelIndex);
            if (series == null)
                return;
            _chart.SeriesColor(name, Colors.Orange);
            for (var i = 0; i < forecast.Count; i++)
            {
                _chart.EditValueByRecord(name, input.Records[i], forecast[i]);
            }
            _chart.Update();
        }

        /// <summary>
        /// The series' values without its empty records, and the record each value came from.
        /// </summary>
        private class SeriesInput
        {
            public SeriesInput(string name, ModulusFE.Series series)
            {
                Name = name;
                Values = new List<double>();
                Records = new List<int>();
                if (series == null)
                    return;
                PanelIndex = series.Panel != null ? series.Panel.Index : 0;
                var record = 0;
                foreach (var value in series.AllValues)
                {
                    if (value.HasValue)
                    {
                        Values.Add(value.Value);
                        Records.Add(record);
                    }
                    record++;
                }
            }

            public string Name { get; private set; }
            public int PanelIndex { get; private set; }
            public List<double> Values { get; private set; }
            public List<int> Records { get; private set; }
        }
    }
}
