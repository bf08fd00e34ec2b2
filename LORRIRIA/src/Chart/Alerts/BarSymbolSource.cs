using System;
using System.Threading;
using LORRIRIA.Interfaces;
using LORRIRIA.StockScanner;
using ModulusFE;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Symbol values for alerts that belong to no chart: one-minute bars built from the data
    /// manager's history and live quotes. Each quote is reported; a quote that opens a bar is
    /// reported as a new bar.
    /// </summary>
    public class BarSymbolSource : ISymbolSource
    {
        private BarBuilder _builder;

        public double? LastValue { get; private set; }

        public event EventHandler<DataChangedEventArgs> DataChanged;

        public void Start(string symbol)
        {
            Stop();

            _builder = new BarBuilder();
            _builder.BarsUpdate += BuilderOnBarsUpdate;
            _builder.Start(new ChartSelection { Symbol = symbol, BarsAmount = 1, Periodicity = EPeriodicity.Minute, Interval = 1 }, CancellationToken.None);
        }

        public void Stop()
        {
            if (_builder == null)
                return;

            _builder.BarsUpdate -= BuilderOnBarsUpdate;
            _builder.Stop();
            _builder = null;
            LastValue = null;
        }

        private void BuilderOnBarsUpdate(object sender, BarUpdateEventArgs e)
        {
            if (double.IsNaN(e.Last))
                return;

            LastValue = e.Last;

            // The history that arrives first gives the starting value; it adds no bar of its own.
            OnDataChanged(new DataChangedEventArgs { Value = e.Last, IsNewBar = e.IsQuoteUpdate && e.IsNewBar });
        }

        protected virtual void OnDataChanged(DataChangedEventArgs e)
        {
            var handler = DataChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
