/*
 * Feed for one symbol at a time, started and stopped, exposing its latest value.
 */
using System;
using ModulusFE;

namespace LORRIRIA.Chart.Alerts
{
    public interface ISymbolSource
    {
        double? LastValue { get; }

        event EventHandler<DataChangedEventArgs> DataChanged;

        void Start(string symbol);
        void Stop();
    }
}
