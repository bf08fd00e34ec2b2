/*
 * Maintains two symbol watch lists, MarketRateList and AdvancedRateList, each stored as an XML
 * list of strings in its own .wtch file under the settings folder. Every reset replaces a list's
 * contents and raises its change event with that same list object. It then saves the file at once
 * and shows a message box if the save fails. Loading from disk goes through the same reset
 * methods, so it also raises the events and rewrites the files. When the broker connects, the
 * advanced list is matched against the broker's allowed symbols and reset to the matches or to a
 * fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.SettingsManagers
{
	public class MarketRatesManager : ISettingsManager
	{
		internal readonly string WatchListFileName = "MarketWatchList";
		internal readonly string AdvancedListFileName = "AdvancedWatchList";
		internal static readonly string WatchListExtension = ".wtch";

		private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string _settingsDir;
		private readonly Core _core;
		/// <summary>
		/// Starts empty and is filled only through ResetMarketRatesWatch.
		/// </summary>
		public List<string> MarketRateList { get; private set; }
		/// <summary>
		/// Starts as a copy of the forex defaults, so clearing it never changes
		/// _defaultForexBrokerSymbols.
		/// </summary>
		public List<string> AdvancedRateList { get; private set; }
		private readonly List<string> _defaultForexBrokerSymbols =
			new List<string> { "EURUSD", "USDJPY", "GBPUSD", "USDCHF", "AUDUSD", "USDCAD", "NZDUSD", "EURJPY", "GBPJPY", "AUDJPY", "CHFJPY", "EURAUD", "EURCHF", "EURCAD", "EURGBP", "AUDCAD", "CADJPY", "GBPCHF", "GBPAUD", "NZDJPY" };
		private readonly List<string> _defaultStockBrokerSymbols =
			new List<string> { "FB","GOOGL","AAPL","YHOO", "SPY"};
		public static List<string> DefaultWorkspaceSymbols = new List<string>()
		{
			"FB", "GOOGL", "AAPL", "YHOO", "SPY",
			"EUR/USD", "USD/JPY",
			"GBP/USD", "USD/CHF",
			"USOil", "USDOLLAR",
			"XAU/USD", "XAG/USD",
			"XPT/USD"
		};

		public event EventHandler<EventArgs<List<string>>> MarketWatchListChanged;
		public event EventHandler<EventArgs<List<string>>> AdvancedWatchListChanged;

		public MarketRatesManager(string settingsDir, Core core)
		{
			_core = core;
			_settingsDir = settingsDir;
			MarketRateList = new List<string>();
			AdvancedRateList = _defaultForexBrokerSymbols.ToList();
			// Needs core.Broker to be set when the manager is built, because the handler is
			// attached here.
			_core.Broker.BrokerConnected += BrokerOnBrokerConnected;
		}

		private void BrokerOnBrokerConnected(object sender, EventArgs e)
		{
			// Acts only when the current broker reports that it is connected.
			if (_core.Broker.CurrentBroker.IsConnected)
			{
				var newWatch = AdvancedRateList.ToList();
				var newResult = new List<string>();
				// For each saved symbol, keeps the first allowed symbol that
				// CurrencyHelper.AreSymbolsEqual matches, in the broker's own spelling. If two
				// saved entries map to the same allowed symbol, it is added once.
				foreach (var symbol in newWatch)
				{
					var s = _core.Broker.CurrentBroker.AllowedSymbols.FirstOrDefault(
						p => CurrencyHelper.AreSymbolsEqual(symbol, p));
					if (s != null && !newResult.Contains(s))
						newResult.Add(s);
				}
				// If nothing matched, a non-stock broker gets its allowed symbols capped at 30, so
				// 45 allowed symbols give the first 30. A stock broker gets the five default stock
				// symbols.
				if (newResult.Count == 0)
				{
					if (!_core.Broker.IsStock)
					{
						newResult.AddRange(_core.Broker.CurrentBroker.AllowedSymbols.Count <= 30
						                   	? _core.Broker.CurrentBroker.AllowedSymbols
						                   	: _core.Broker.CurrentBroker.AllowedSymbols.Take(30));
					}
					else
					{
						newResult.AddRange(_defaultStockBrokerSymbols);
					}
				}
				ResetAdvancedRatesWatch(newResult);
			}
		}

		void ISettingsManager.LoadSettings()
		{
			LoadWatchList();
		}

		/// <summary>
		/// Empty because each reset already saves its list.
		/// </summary>
		void ISettingsManager.SaveSettings()
		{
		}

		public void ResetMarketRatesWatch(IEnumerable<string> newSymbolsList)
		{
			MarketRateList.Clear();
			MarketRateList.AddRange(newSymbolsList);
			// Handlers receive the live MarketRateList, not a copy, so they see any later change
			// to it.
			if (MarketWatchListChanged != null)
				MarketWatchListChanged(this, new EventArgs<List<string>>(MarketRateList));

			// A failed save is reported to the user with the error text carried by the Result.
			Result result = SaveWatchList();
			if (!result)
			{
				MessageBox.Show(result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		public void ResetAdvancedRatesWatch(IEnumerable<string> newSymbolsList)
		{
			AdvancedRateList.Clear();
			AdvancedRateList.AddRange(newSymbolsList);
			if (AdvancedWatchListChanged != null)
				AdvancedWatchListChanged(this, new EventArgs<List<string>>(AdvancedRateList));

			Result result = SaveAdvancedWatchList();
			if (!result)
			{
				MessageBox.Show(result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private Result SaveWatchList()
		{
			try
			{
				// The file name is the list name plus the shared extension, e.g.
				// MarketWatchList.wtch.
				var filePath = System.IO.Path.Combine(_settingsDir, WatchListFileName + WatchListExtension);
				Core.XmlSerialize(typeof(List<string>), filePath, MarketRateList);
			}
			catch (Exception x)
			{
				Logger.Error("Save Market watch list: failed to save: " + x);
				return Result.False("Failed to save Market rates watch list.");
			}
			return Result.True;
		}

		private Result SaveAdvancedWatchList()
		{
			try
			{
				var filePath = System.IO.Path.Combine(_settingsDir, AdvancedListFileName + WatchListExtension);
				Core.XmlSerialize(typeof(List<string>), filePath, AdvancedRateList);
			}
			catch (Exception x)
			{
				Logger.Error("Save Market watch list: failed to save: " + x);
				return Result.False("Failed to save Market rates watch list.");
			}
			return Result.True;
		}

		/// <summary>
		/// A missing file leaves its list unchanged, and a file that does not deserialize to a
		/// List&lt;string&gt; is skipped. An exception from either read stops the rest, is logged
		/// and returns a failed Result.
		/// </summary>
		private Result LoadWatchList()
		{
			try
			{
				var marketFilePath = System.IO.Path.Combine(_settingsDir, WatchListFileName + WatchListExtension);
				var advancedFilePath = System.IO.Path.Combine(_settingsDir, AdvancedListFileName + WatchListExtension);
				if (System.IO.File.Exists(marketFilePath))
				{
					var mResult = Core.XmlDeserialize(typeof(List<string>), marketFilePath) as List<string>;
					if (mResult != null)
						ResetMarketRatesWatch(mResult);
				}
				if (System.IO.File.Exists(advancedFilePath))
				{
					var aResult = Core.XmlDeserialize(typeof(List<string>), advancedFilePath) as List<string>;
					if (aResult != null)
						ResetAdvancedRatesWatch(aResult);
				}
			}
			catch (Exception x)
			{
				Logger.Error("Save Market watch list: failed to save: " + x);
				return Result.False("Failed to save Market rates watch list.");
			}
			return Result.True;
		}
	}
}
