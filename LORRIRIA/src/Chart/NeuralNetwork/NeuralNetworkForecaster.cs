using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Chart.NeuralNetwork
{
    /// <summary>
    /// A small feed-forward network (one tanh hidden layer, linear output) that learns to predict
    /// the next value of a series from the window of values before it. Values are scaled to -1..1 by
    /// the series' own range for training and scaled back for the forecasts. The weights start from
    /// a fixed seed, so the same series always gives the same forecast.
    /// </summary>
    public class NeuralNetworkForecaster
    {
        private const double LearningRate = 0.05;

        private readonly int _window;
        private readonly int _hidden;
        private readonly double[,] _inputWeights;
        private readonly double[] _hiddenBiases;
        private readonly double[] _outputWeights;
        private double _outputBias;
        private double _min;
        private double _max;

        public NeuralNetworkForecaster(int window, int hidden)
        {
            _window = window;
            _hidden = hidden;
            _inputWeights = new double[hidden, window];
            _hiddenBiases = new double[hidden];
            _outputWeights = new double[hidden];

            var random = new Random(1);
            for (var h = 0; h < hidden; h++)
            {
                for (var i = 0; i < window; i++)
                    _inputWeights[h, i] = (random.NextDouble() - 0.5) / window;
                _outputWeights[h] = (random.NextDouble() - 0.5) / hidden;
            }
        }

        /// <summary>
        /// Trains on every run of window + 1 consecutive values of the series, epochs times over.
        /// epochDone is called after each epoch with its number (1-based) and may stop the training
        /// by returning false.
        /// </summary>
        public void Train(IList<double> series, int epochs, Func<int, bool> epochDone = null)
        {
            if (series.Count <= _window)
                throw new ArgumentException("The series must be longer than the window", "series");

            _min = series.Min();
            _max = series.Max();
            var scaled = series.Select(Scale).ToArray();
            var hidden = new double[_hidden];
            for (var epoch = 1; epoch <= epochs; epoch++)
            {
                for (var start = 0; start + _window < scaled.Length; start++)
                {
                    var output = Run(scaled, start, hidden);
                    var error = output - scaled[start + _window];
                    for (var h = 0; h < _hidden; h++)
                    {
                        var hiddenError = error * _outputWeights[h] * (1 - hidden[h] * hidden[h]);
                        _outputWeights[h] -= LearningRate * error * hidden[h];
                        for (var i = 0; i < _window; i++)
                            _inputWeights[h, i] -= LearningRate * hiddenError * scaled[start + i];
                        _hiddenBiases[h] -= LearningRate * hiddenError;
                    }
                    _outputBias -= LearningRate * error;
                }
                if (epochDone != null && !epochDone(epoch))
                    return;
            }
        }

        /// <summary>
        /// The value predicted to follow the window of values that ends at index last (inclusive).
        /// </summary>
        public double PredictNext(IList<double> series, int last)
        {
            var scaled = new double[_window];
            for (var i = 0; i < _window; i++)
                scaled[i] = Scale(series[last - _window + 1 + i]);
            return Unscale(Run(scaled, 0, new double[_hidden]));
        }

        private double Run(double[] inputs, int start, double[] hidden)
        {
            var output = _outputBias;
            for (var h = 0; h < _hidden; h++)
            {
                var sum = _hiddenBiases[h];
                for (var i = 0; i < _window; i++)
                    sum += _inputWeights[h, i] * inputs[start + i];
                hidden[h] = Math.Tanh(sum);
                output += _outputWeights[h] * hidden[h];
            }
            return output;
        }

        private double Scale(double value)
        {
            return _max > _min ? 2 * (value - _min) / (_max - _min) - 1 : 0;
        }

        private double Unscale(double value)
        {
            return _max > _min ? (value + 1) / 2 * (_max - _min) + _min : _min;
        }
    }
}
