using System;
using System.Linq;
using ModulusFE;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Symbol values for alerts on a chart: the chart's close series, reported as it changes. The
    /// symbol given to Start is the chart's own, so it is not used.
    /// </summary>
    public class SeriesSymbolSource : ISymbolSource
    {
        private readonly Series _series;
        private bool _isStarted;

        public SeriesSymbolSource(Series series)
        {
            _series = series;
        }

        public double? LastValue
        {
            get { return _series != null ? _series.AllValues.LastOrDefault() : null; }
        }

        public event EventHandler<DataChangedEventArgs> DataChanged;

        public void Start(string symbol)
        {
            if (_isStarted || _series == null)
                return;

            _series.DataChanged += SeriesOnDataChanged;
            _isStarted = true;
        }

        public void Stop()
        {
            if (!_isStarted)
                return;

            _series.DataChanged -= SeriesOnDataChanged;
            _isStarted = false;
        }

        private void SeriesOnDataChanged(object sender, DataChangedEventArgs e)
        {
            var handler = DataChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
