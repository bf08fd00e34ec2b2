/*
 * Defines the contract for pushing bar lists to subscribers that are registered for a chart
 * selection, and a callback shape that pairs a request with its bars.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public delegate void HistoryCallback(Request request, List<BarData> bars);

    public interface IBarsSubscriber
    {
        void OnBars(ReadOnlyCollection<BarData> bars, bool? wasBarAdded);
    }

    public interface IBarsSource
    {
        void Subscribe(IBarsSubscriber subscriber, ChartSelection selection);
        void Unsubscribe(IBarsSubscriber subscriber);
    }
}
