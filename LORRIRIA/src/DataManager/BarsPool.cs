/*
 * Shares one bar builder among all subscribers asking for the same symbol, periodicity and
 * interval. BarParamerters is the dictionary key, with value equality over those three fields.
 * BarsItem owns the builder, its cancellation source and the subscriber list, and fans each
 * builder update out to every subscriber. Subscribe creates and starts a builder on the first
 * request for a key, and Unsubscribe stops and discards it when its last subscriber leaves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.StockScanner;

namespace LORRIRIA.DataManager
{
    internal class BarsItem
    {
        public List<IBarsSubscriber> Subscribers { get; private set; }

        public BarBuilder Builder { get; private set; }

        public CancellationTokenSource CancellationTokenSource { get; private set; }

        public BarsItem()
        {
            Subscribers = new List<IBarsSubscriber>();

            CancellationTokenSource = new CancellationTokenSource();

            Builder = new BarBuilder();
            Builder.BarsUpdate += BuilderOnBarsUpdate;
        }

        /// <summary>
        /// Runs under the same lock as the list edits in Subscribe and Unsubscribe, so the list is
        /// not changed while being iterated. Each subscriber gets the same bars and new-bar flag.
        /// </summary>
        private void BuilderOnBarsUpdate(object sender, BarUpdateEventArgs e)
        {
            lock (Subscribers)
            {
                Subscribers.ForEach(subscriber => subscriber.OnBars(e.Bars, e.IsNewBar));
            }
        }

        /// <summary>
        /// Detaches the handler so a stopped builder no longer reaches this item's subscribers.
        /// </summary>
        public void Cleanup()
        {
            Builder.BarsUpdate -= BuilderOnBarsUpdate;
        }
    }

    internal class BarParamerters : System.IEquatable<BarParamerters>
    {
        public string Symbol { get; set; }
        public EPeriodicity Periodicity { get; set; }
        public int Interval { get; set; }

        public bool Equals(BarParamerters other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Symbol comparison is ordinal and case-sensitive, so "EURUSD" and "eurusd" make
            // different keys.
            return Equals(Symbol, other.Symbol) && Periodicity == other.Periodicity && Interval == other.Interval;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((BarParamerters)obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the multiplications wraps instead of throwing; a null Symbol
            // contributes 0.
            unchecked
            {
                var hashCode = (Symbol != null ? Symbol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)Periodicity;
                hashCode = (hashCode * 397) ^ Interval;
                return hashCode;
            }
        }
    }

    public class BarsPool : IBarsSource
    {
        private readonly Dictionary<BarParamerters, BarsItem> _subscribers = new Dictionary<BarParamerters, BarsItem>();

        public void Subscribe(IBarsSubscriber subscriber, ChartSelection selection)
        {
            var parameters = new BarParamerters
                {
                    Symbol = selection.Symbol,
                    Periodicity = selection.Periodicity,
                    Interval = selection.Interval
                };

            BarsItem item;
            if (!_subscribers.TryGetValue(parameters, out item))
            {
                item = new BarsItem();
                item.Builder.Start(selection, item.CancellationTokenSource.Token);

                _subscribers.Add(parameters, item);
            }

            lock (item.Subscribers)
            {
                item.Subscribers.Add(subscriber);
            }

            // When a later subscriber needs more bars than the shared builder holds, the builder
            // is restarted with that larger selection. The subscriber was added first, so it
            // receives the restarted updates.
            if (selection.BarsAmount > item.Builder.BarsAmount)
            {
                item.Builder.Start(selection, item.CancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// The default pair, with null key and value, which SingleOrDefault returns when no entry
        /// holds the subscriber.
        /// </summary>
        private static readonly KeyValuePair<BarParamerters, BarsItem> EmptyValue;

        public void Unsubscribe(IBarsSubscriber subscriber)
        {
            var item = _subscribers.SingleOrDefault(pair => pair.Value.Subscribers.Contains(subscriber));
            
            if (Equals(EmptyValue, item))
                return;

            lock (item.Value.Subscribers)
            {
                item.Value.Subscribers.Remove(subscriber);
            }

            // While other subscribers remain, the builder keeps running. Only the last removal
            // stops it, detaches it and drops the key, so the next Subscribe for these parameters
            // builds afresh.
            if (item.Value.Subscribers.Count > 0)
                return;

            item.Value.Builder.Stop();
            item.Value.Cleanup();
            _subscribers.Remove(item.Key);
        }
    }
}
