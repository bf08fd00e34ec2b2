/*
 * Builds a bar series for one symbol. Start requests history and registers as a quote subscriber.
 * The history callback loads the bars, publishes them and subscribes the symbol. Each matching
 * quote then either updates the last bar or appends a new one. Every change raises BarsUpdate with
 * a read-only wrapper over the live list, trimmed below MaxBars. Stop unsubscribes and clears the
 * symbol, so later quotes are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.StockScanner
{
	public class BarBuilder : IQuoteSubscriber
	{
		public event EventHandler<BarUpdateEventArgs> BarsUpdate;

		private readonly List<BarData> _bars = new List<BarData>();
		private readonly object _lockObj = new object();
		private CancellationToken _token;
		private ChartSelection _selection;
		private const int MaxBars = 10000;

		/// <summary>
		/// Passed by ref to GlobalHelper.IsNextBar, and its value after that call becomes the Date
		/// of any new bar.
		/// </summary>
		private DateTime _lastBarTime = DateTime.MinValue;

		public int BarsAmount
		{
			get { return _bars.Count; }
		}

		public void Start(ChartSelection selection, CancellationToken token)
		{
			lock (_lockObj)
			{
				_selection = selection;
				_token = token;

				// get bars
				Request request = new Request();
				request.Id = Guid.NewGuid();
				request.Selection = selection;
				request.Callback = OnHistoryCallback;
				Core.GlobalCore.DataManager.AddSubscriber(this);
				Core.GlobalCore.DataManager.GetHistory(request, false);
			}
		}

		public void Stop()
		{
			lock (_lockObj)
			{
				Core.GlobalCore.DataManager.RemoveSubscriber(this);

				if (_selection != null)
				{
					Core.GlobalCore.DataManager.Unsubscribe(_selection.Symbol);
				}

				if (_selection != null)
				{
					// Clearing Symbol makes OnQuote return early for any quote that arrives later.
					_selection.Symbol = null;
				}

				_token = new CancellationToken(false);
			}
		}

		private void OnHistoryCallback(Request request, List<BarData> bars)
		{
			if (_token.IsCancellationRequested)
				return;

			// History replaces any bars already held rather than merging with them.
			_bars.Clear();
			_bars.AddRange(bars);

			DateTime lastQuoteDate = DateTime.MinValue;
			double lastQuote = double.NaN;
			if (bars.Count > 0)
			{
				_lastBarTime = bars.Last().Date;
			}

			BarData lastBar = _bars.LastOrDefault();
			if (lastBar != null)
			{
				lastQuoteDate = lastBar.Date;
				lastQuote = lastBar.Close;
			}

			EnsureBarsMaxSize();
			OnRecordUpdate(new BarUpdateEventArgs { Bars = _bars.AsReadOnly(), LastQuoteDate = lastQuoteDate, Last = lastQuote, IsNewBar = true, IsQuoteUpdate = false });

			// Live quotes are subscribed only after the history has been loaded and published.
			Core.GlobalCore.DataManager.Subscribe(_selection.Symbol);
		}

		public bool IsSymbolWatching(string symbol)
		{
			// After Stop, Symbol is null, so this returns false.
			return symbol.Equals(_selection.Symbol);
		}

		public void OnQuote(QuoteData quote)
		{
			if (_token.IsCancellationRequested)
				return;

			if (_selection == null || _selection.Symbol == null)
				return;

			if (!_selection.Symbol.Equals(quote.Symbol))
				return;

			bool isMainSymbol = Core.GlobalCore.DataManager.MainSymbols.Any(p => p.Name.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase));
			BarState barState = GlobalHelper.IsNextBar(quote.Date, _selection.Periodicity, _selection.Interval, ref _lastBarTime, isMainSymbol);

			// A Current quote that arrives before any bars exist adds no bar, but it is still
			// raised as an update below.
			if (barState == BarState.Current && _bars.Count > 0)
			{
				_bars.Last().UpdateBar(quote.Price, quote.TradedVolume);
			}
			else if (barState == BarState.Next)
			{
				// A new bar opens at the previous close. For example, a previous close of 10.5 and
				// a quote of 10.7 give Open 10.5 with High, Low and Close at 10.7.
				double open = quote.Price;
				if (_bars.Count != 0)
					open = _bars.Last().Close;

				_bars.Add(new BarData { Date = _lastBarTime, Open = open, High = quote.Price, Low = quote.Price, Close = quote.Price, Volume = quote.TradedVolume });
			}

			EnsureBarsMaxSize();
			OnRecordUpdate(new BarUpdateEventArgs { Bars = _bars.AsReadOnly(), LastQuoteDate = quote.Date, Last = quote.Price, IsNewBar = barState == BarState.Next, IsQuoteUpdate = true });
		}

		protected virtual void OnRecordUpdate(BarUpdateEventArgs e)
		{
			var handler = BarsUpdate;
			if (handler != null)
				handler(this, e);
		}

		private void EnsureBarsMaxSize()
		{
			// Removes from the front until Count is below MaxBars, so at most 9999 bars remain.
			// For example, 10000 bars lose their oldest entry.
			while (_bars.Count >= MaxBars)
			{
				_bars.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Payload of BarsUpdate. IsQuoteUpdate is false only for the history load, and IsNewBar is
	/// true there and whenever a quote appended a bar.
	/// </summary>
	public class BarUpdateEventArgs : EventArgs
	{
		public ReadOnlyCollection<BarData> Bars { get; set; }
		public DateTime LastQuoteDate { get; set; }
		public double Last { get; set; }
		public bool IsNewBar { get; set; }
		public bool IsQuoteUpdate { get; set; }
	}
}
