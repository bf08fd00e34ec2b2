/*
 * Turns the inputs of a finished backtest into bindable view models for a results screen:
 * statistics, account details, pending and open trades, closed-trade history, per-symbol
 * summaries, trade statistics, rolling periods and profit, balance and equity chart series. All of
 * the work runs in the constructor, which fills each collection in turn from the input's order
 * lists, account info and last ticks. The private static helpers compute pips, averages, best and
 * worst trades and period figures from lists of closed orders. Everything after the per-symbol
 * summary runs only when there is at least one closed order. The constructor also changes the
 * input: it sorts the caller's closed-order list by close time and rounds the equity-progress
 * values in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.BackTest;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Classes.Backtest
{
	/// <summary>
	/// Raises PropertyChanged whenever one of its view-model or collection properties is replaced.
	/// Items added to the ObservableCollections are reported by the collections themselves.
	/// </summary>
	public class BacktestResultViewModel : INotifyPropertyChanged
	{
		#region Members

		private StatsViewModel _stats;
		private GeneralViewModel _general;
		private ObservableCollection<HistoryViewModel> _history;
		private ObservableCollection<OpenOrdersViewModel> _openOrders;
		private ObservableCollection<OpenTradesViewModel> _openTrades;
		private ObservableCollection<PeriodsViewModel> _periods;
		private RiskOfRuinViewModel _riskOfRuin;
		private List<SummaryViewModel> _summary;
		private TradesViewModel _trades;
		private ObservableCollection<AmountPerDate> _profit;
		private ObservableCollection<AmountPerDate> _balance;
		private ObservableCollection<AmountPerDate> _equity;

		#endregion

		#region Properties

		/// <summary>
		/// Every setter skips the assignment and the notification when the new value equals the
		/// current one, so re-assigning the same instance raises no event.
		/// </summary>
		public ObservableCollection<AmountPerDate> Equity { get { return _equity; } set { if (Equals(value, _equity)) return; _equity = value; OnPropertyChanged("Equity"); } }

		public ObservableCollection<AmountPerDate> Profit { get { return _profit; } set { if (Equals(value, _profit)) return; _profit = value; OnPropertyChanged("Profit"); } }

		public ObservableCollection<AmountPerDate> Balance { get { return _balance; } set { if (Equals(value, _balance)) return; _balance = value; OnPropertyChanged("Balance"); } }

		private ChartTradesViewModel _chartTradesViewModel;
		public ChartTradesViewModel ChartTradesViewModel { get { return _chartTradesViewModel; } set { if (Equals(value, _chartTradesViewModel)) return; _chartTradesViewModel = value; OnPropertyChanged("ChartTradesViewModel"); } }

		public StatsViewModel Stats { get { return _stats; } set { if (Equals(value, _stats)) return; _stats = value; OnPropertyChanged("Stats"); } }

		public GeneralViewModel General { get { return _general; } set { if (Equals(value, _general)) return; _general = value; OnPropertyChanged("General"); } }

		public ObservableCollection<HistoryViewModel> History { get { return _history; } set { if (Equals(value, _history)) return; _history = value; OnPropertyChanged("History"); } }

		public ObservableCollection<OpenOrdersViewModel> OpenOrders { get { return _openOrders; } set { if (Equals(value, _openOrders)) return; _openOrders = value; OnPropertyChanged("OpenOrders"); } }

		public ObservableCollection<OpenTradesViewModel> OpenTrades { get { return _openTrades; } set { if (Equals(value, _openTrades)) return; _openTrades = value; OnPropertyChanged("OpenTrades"); } }

		public ObservableCollection<PeriodsViewModel> Periods { get { return _periods; } set { if (Equals(value, _periods)) return; _periods = value; OnPropertyChanged("Periods"); } }

		public RiskOfRuinViewModel RiskOfRuin { get { return _riskOfRuin; } set { if (Equals(value, _riskOfRuin)) return; _riskOfRuin = value; OnPropertyChanged("RiskOfRuin"); } }

		public List<SummaryViewModel> Summary { get { return _summary; } set { if (Equals(value, _summary)) return; _summary = value; OnPropertyChanged("Summary"); } }

		public TradesViewModel Trades { get { return _trades; } set { if (Equals(value, _trades)) return; _trades = value; OnPropertyChanged("Trades"); } }

		#endregion

		public BacktestResultViewModel(BacktestResultInputParams input)
		{
			Stats = new StatsViewModel();
			General = new GeneralViewModel();
			History = new ObservableCollection<HistoryViewModel>();
			OpenOrders = new ObservableCollection<OpenOrdersViewModel>();
			OpenTrades = new ObservableCollection<OpenTradesViewModel>();
			Periods = new ObservableCollection<PeriodsViewModel>();
			Balance = new ObservableCollection<AmountPerDate>();
			Equity = new ObservableCollection<AmountPerDate>();
			Profit = new ObservableCollection<AmountPerDate>();
			RiskOfRuin = new RiskOfRuinViewModel();
			Summary = new List<SummaryViewModel>();
			Trades = new TradesViewModel();

			// The chart receives every open and closed order, plus only the main symbol paired
			// with its indicator states.
			var chartInput = new ChartTradesInputParams
				{
					OpenOrders = input.OpenOrders,
					CloseOrders = input.CloseOrders,
					Symbol2Bars = input.Symbol2Bars,
					MainSymbol2Indicators = new KeyValuePair<string, List<IndicatorState>>(input.Symbol, input.Indicators),
					Symbol2PipSize = input.Symbol2PipSize
				};

			ChartTradesViewModel = new ChartTradesViewModel(chartInput, input.Symbol);


			double profitPerShare = input.CloseOrders.Sum(p => p.Profit);

			Stats.Symbol = input.Symbol;
			Stats.Interval = input.Interval;
			Stats.Periodicity = input.Periodicity;
			Stats.Amount = input.Amount;
			Stats.System = input.TradingSystemName;
			// Gain is closed profit as a percentage of the initial deposit; for example, 250
			// profit on a 10000 deposit gives 2.5.
			Stats.Gain = profitPerShare / input.Info.Deposit * 100;
			Stats.Balance = input.Info.Balance;
			Stats.Profit = profitPerShare;
			// Floating result of the still-open orders net of commission and swap, added to the
			// balance; for example, open profits of 40 with 5 in costs on a 10000 balance give
			// equity 10035.
			double equity = input.OpenOrders.Sum(p => (p.Profit - p.Commission - p.Swap));
			Stats.Equity = Math.Round(equity + input.Info.Balance, 2);
			General.Broker = input.Info.BrokerName;
			General.Leverage = input.Info.Leverage;
			General.Deposit = input.Info.Deposit;

			#region Pending orders

			foreach(var openOrder in input.PendingOrders)
			{
				OpenOrders.Add(new OpenOrdersViewModel
					{
						Action = GetActionName(openOrder.Type, openOrder.Side),
						Comment = openOrder.Comment,
						Lots = openOrder.Size,
						OpenDate = openOrder.OpenTime,
						OpenPrice = Math.Round(openOrder.OpenPrice, 5),
						SL = Math.Round(openOrder.SL, 5),
						TP = Math.Round(openOrder.TP, 5),
						Symbol = openOrder.Symbol
					});
			}

			#endregion

			#region Open orders

			foreach(var openOrder in input.OpenOrders)
			{
				// Every open order's symbol must be a key both here and in Symbol2PipSize, since
				// the indexers are used directly.
				var symbolLastTicks = input.Symbol2LastTicks[openOrder.Symbol];
				var tickBasedClosePrice = DemoTradingHelper.GetTickBasedClosePrice(openOrder.Side, symbolLastTicks.Bid, symbolLastTicks.Ask);
				var pipsPerShare = DemoTradingHelper.ProfitPerShare2PipsPerShare(DemoTradingHelper.CalculateProfitPerShare(openOrder.Side, openOrder.OpenPrice, symbolLastTicks.Bid, symbolLastTicks.Ask), input.Symbol2PipSize[openOrder.Symbol]);
				// Divided by 10 and rounded to one decimal, the same scaling that GetTotalPips
				// applies to closed orders, so open and closed pip figures are comparable.
				pipsPerShare /= 10;
				pipsPerShare = Math.Round(pipsPerShare, 1);
				OpenTrades.Add(new OpenTradesViewModel
					{
						Action = GetActionName(openOrder.Type, openOrder.Side),
						Comment = openOrder.Comment,
						Lots = openOrder.Size,
						OpenDate = openOrder.OpenTime,
						OpenPrice = Math.Round(openOrder.OpenPrice, 5),
						LastPrice = tickBasedClosePrice,
						SL = Math.Round(openOrder.SL, 5),
						TP = Math.Round(openOrder.TP, 5),
						Swap = openOrder.Swap,
						Commission = openOrder.Commission,
						Symbol = openOrder.Symbol,
						PipsProfit = pipsPerShare,
						NetProfit = Math.Round(openOrder.Profit, 5),
						GrossProfit = Math.Round(openOrder.Profit, 5),
						Gain = Math.Round(openOrder.Profit / input.Info.Deposit * 100, 2)
					});
			}
			#endregion

			#region Close orders

			foreach(var closeOrder in input.CloseOrders)
			{
				History.Add(new HistoryViewModel
					{
						Action = GetActionName(closeOrder.Type, closeOrder.Side),
						Comment = closeOrder.Comment,
						Lots = closeOrder.Size,
						OpenDate = closeOrder.OpenTime,
						OpenPrice = Math.Round(closeOrder.OpenPrice, 5),
						SL = Math.Round(closeOrder.SL, 5),
						TP = Math.Round(closeOrder.TP, 5),
						Symbol = closeOrder.Symbol,
						Commission = closeOrder.Commission,
						PipsProfit = GetTotalPips(closeOrder),
						NetProfit = Math.Round(closeOrder.Profit, 5),
						Gain = Math.Round(closeOrder.Profit / input.Info.Deposit * 100, 2),
						CloseDate = closeOrder.CloseTime,
						ClosePrice = Math.Round(closeOrder.ClosePrice, 5),
						Duration = string.Empty
					});
			}

			// The summary is built before the early return, so the per-symbol rows appear even
			// though the trade statistics below may be skipped.
			Summary.AddRange(GetSummary(input.CloseOrders));

			#endregion

			// With no closed orders, the trade statistics, periods and all three chart series stay
			// empty and Stats.Highest is never set. This guard also keeps GetBestNetTrade and
			// GetWorstNetTrade from indexing an empty list.
			if (input.CloseOrders.Count == 0) return;

			int longsWon = LongsWon(input.CloseOrders);
			int shortWon = ShortssWon(input.CloseOrders);
			int overalLongTrades = input.CloseOrders.Count(p => p.Side == EOrderSide.Buy);
			int overalShortTrades = input.CloseOrders.Count(p => p.Side == EOrderSide.Sell);
			int wonTradesSum = input.CloseOrders.Count(o => o.Profit > 0);
			var bestTrade = GetBestNetTrade(input.CloseOrders);
			var worstTrade = GetWorstNetTrade(input.CloseOrders);
			// The "lot" best and worst entries are the same orders as the net best and worst, so
			// their dates and pips describe those trades.
			var bestLotTrade = bestTrade;
			var worstLotTrade = worstTrade;

			Trades.Trades = input.CloseOrders.Count;
			Trades.Profitability = new ProfitabilityViewModel
				{
					Trades = input.CloseOrders.Count,
					Won = wonTradesSum
				};
			// Total pips come from the per-symbol summary rows rather than a second pass over the
			// orders.
			Trades.Pips = Summary.Sum(o => o.TotalPips);
			Trades.AvarageWin = GetAvarageWin(input.CloseOrders);
			Trades.AvarageWinPips = GetAvarageWinPips(input.CloseOrders);
			Trades.AvarageLoss = GetAvarageLoss(input.CloseOrders);
			Trades.AvarageLossPips = GetAvarageLossPips(input.CloseOrders);
			Trades.Lots = Math.Round(input.CloseOrders.Sum(o => o.Size), 2);
			Trades.Commissions = input.CloseOrders.Sum(o => o.Commission);
			// Won percentages are computed only when at least one trade made a profit; for
			// example, 3 winning longs of 4 give 75. A side with no trades reports 0 instead of
			// dividing by zero.
			if (wonTradesSum > 0)
			{
				if (overalLongTrades > 0)
					Trades.LongsWonPercent = Math.Round((double)longsWon / overalLongTrades * 100, 2);
				else
					Trades.LongsWonPercent = 0;
				if (overalShortTrades > 0)
					Trades.ShortsWonPercent = Math.Round((double)shortWon / overalShortTrades * 100, 2);
				else
					Trades.ShortsWonPercent = 0;
			}
			else
			{
				Trades.LongsWonPercent = 0;
				Trades.ShortsWonPercent = 0;
			}

			// Shown as "won/total", for example "3/4".
			Trades.LongsWon = string.Format("{0}/{1}", longsWon, overalLongTrades);
			Trades.ShortsWon = string.Format("{0}/{1}", shortWon, overalShortTrades);
			Trades.BestTrade = Math.Round(bestTrade.Profit, 5);
			// Dates are formatted as a short month and day, such as "Mar 7", in the current
			// culture.
			Trades.BestTradeDate = bestTrade.CloseTime.ToString("MMM d");
			Trades.BestTradePips = GetTotalPips(bestLotTrade);
			Trades.BestLotTradeDate = bestLotTrade.CloseTime.ToString("MMM d");
			Trades.WorstTrade = Math.Round(worstTrade.Profit, 5);
			Trades.WorstTradeDate = worstTrade.CloseTime.ToString("MMM d");
			Trades.WorstTradePips = GetTotalPips(worstLotTrade);
			Trades.WorstLotTradeDate = worstLotTrade.CloseTime.ToString("MMM d");
			Trades.AvgTradeLength = GetAvgTradeLength(input.CloseOrders);

			#region Periods

			foreach(var period in GetPeriods(input.CloseOrders, input.Info))
			{
				Periods.Add(period);
			}

			#endregion

			#region Profit chart

			double profitPerDay = 0;
			// Sorting changes the caller's list in place, which the cumulative profit series needs
			// so that it runs in time order.
			input.CloseOrders.Sort((a, b) => a.CloseTime.CompareTo(b.CloseTime));
			// Sampling keeps roughly 20 points. For example, 45 orders give a step of 3, so
			// indexes 0, 3, …, 42 plus the last index 44 are plotted, while every order still adds
			// to the running total.
			int stepFactor = (input.CloseOrders.Count / 20) + 1;
			if (stepFactor == 0) stepFactor = 1;
			for(int i = 0; i < input.CloseOrders.Count; i++)
			{
				var order = input.CloseOrders[i];
				profitPerDay += order.Profit;
				if (i % stepFactor == 0 || input.CloseOrders.Count - 1 == i)
					Profit.Add(new AmountPerDate(order.CloseTime, Math.Round(profitPerDay, 5)));
			}
			#endregion

			// Reconstructs the starting balance by removing all closed profit from the final
			// balance; for example, a final balance of 10500 with 500 closed profit starts at
			// 10000.
			double balance = input.Info.Balance - input.CloseOrders.Sum(p => p.Profit);
			// This is the same object as the first progress entry, so the rounding applied at
			// index 0 also shows in the chart point added here.
			var firstBalance = input.Info.EquityProgress.FirstOrDefault();
			bool flag = true;
			// Unlike the profit chart, this step has no +1; for example, 50 progress points give a
			// step of 2, and fewer than 20 points give a step of 1.
			stepFactor = input.Info.EquityProgress.Count / 20;
			if (stepFactor == 0) stepFactor = 1;

			if (firstBalance != null)
			{
				Equity.Add(firstBalance);
				Balance.Add(new AmountPerDate(firstBalance.Date, Math.Round(balance, 5)));
			}

			// The running maximum starts at the reconstructed starting balance and is written back
			// into the shared account info.
			input.Info.HighestBalance = balance;

			for(int i = 0; i < input.Info.EquityProgress.Count; i++)
			{
				var item = input.Info.EquityProgress[i];
				// Rounds the stored progress value itself, not a copy.
				item.Value = Math.Round(item.Value, 5);
				// Matches orders only on exact DateTime equality with the progress point's date;
				// every matching order's profit is then added to the running balance.
				var connectedOrders = input.CloseOrders.Where(p => p.CloseTime.Equals(item.Date)).ToList();
				if (connectedOrders.Count > 0)
				{
					foreach(var connectedOrder in connectedOrders)
					{
						balance += connectedOrder.Profit;
					}
					// Points where orders closed are plotted only on sampling steps or at the last
					// index.
					if (i % stepFactor == 0 || input.Info.EquityProgress.Count - 1 == i)
					{
						Equity.Add(item);
						Balance.Add(new AmountPerDate(item.Date, Math.Round(balance, 5)));
					}
				}
				else
				{
					// flag drops to false only when this value differs from the previous point
					// without a closing order. At index 0 the point is the same object as
					// firstBalance, so it is not plotted a second time.
					if (flag && firstBalance.Value != item.Value)
					{
						flag = false;
					}
					// && binds tighter than ||, so the last point is always plotted, while others
					// need both a changed value and a sampling index.
					if (!flag && i % stepFactor == 0 || input.Info.EquityProgress.Count - 1 == i)
					{
						Balance.Add(new AmountPerDate(item.Date, Math.Round(balance, 5)));
						Equity.Add(item);
					}
					// The highest balance is compared only on points where no order closed.
					if (input.Info.HighestBalance < balance)
						input.Info.HighestBalance = balance;
					// This point becomes the reference for the next change check, and flag is
					// reset for the next iteration.
					firstBalance = item;
					flag = true;
				}
			}
			Stats.Highest = input.Info.HighestBalance;
		}

		#region Private methods

		#region Close orders

		/// <summary>
		/// Builds labels such as "Buy limit" or "Sell stop". For other order types only the side is
		/// written, with its trailing space, and an unrecognised side and type give an empty
		/// string.
		/// </summary>
		private static string GetActionName(EOrderType type, EOrderSide side)
		{
			var actionName = new StringBuilder();
			if (side == EOrderSide.Buy)
				actionName.Append("Buy ");
			else if (side == EOrderSide.Sell)
				actionName.Append("Sell ");

			if (type == EOrderType.Limit)
				actionName.Append("limit");
			else if (type == EOrderType.Stop)
				actionName.Append("stop");

			return actionName.ToString();
		}

		/// <summary>
		/// Produces one row per distinct symbol text, splitting that symbol's orders into longs and
		/// shorts to total their trades, profit, wins and pips.
		/// </summary>
		private static List<SummaryViewModel> GetSummary(List<AtsOrder> orders)
		{
			var summaryList = new List<SummaryViewModel>();
			foreach(var symbol in orders.GroupBy(o => o.Symbol).Select(o => o.First().Symbol))
			{
				var longOrders = orders.Where(o => o.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase) && o.Side == EOrderSide.Buy).ToList();
				var shortOrders = orders.Where(o => o.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase) && o.Side == EOrderSide.Sell).ToList();

				double longsProfit = longOrders.Sum(o => o.Profit);
				double shortsProfit = shortOrders.Sum(o => o.Profit);

				int totalCount = shortOrders.Count + longOrders.Count;
				int wonCount = shortOrders.Count(o => o.Profit > 0) + longOrders.Count(o => o.Profit > 0);
				int lostCount = totalCount - wonCount;
				// For example, 3 wins out of 8 orders give 37.5, and the lost percentage is its
				// complement, 62.5.
				double percentWon = Math.Round((double)wonCount / totalCount * 100, 2);
				double percentLost = 100 - percentWon;

				var longsPipsProfit = GetTotalPips(longOrders);
				var shortsPipsProfit = GetTotalPips(shortOrders);

				var summary = new SummaryViewModel
					{
						Currency = symbol,
						LongTrades = longOrders.Count,
						ShortTrades = shortOrders.Count,
						LongProfit = Math.Round(longsProfit, 5),
						ShortProfit = Math.Round(shortsProfit, 5),
						TotalTrades = longOrders.Count + shortOrders.Count,
						TotalProfit = Math.Round(longsProfit + shortsProfit, 5),
						Lost = lostCount,
						Won = wonCount,
						LostPercent = percentLost,
						WonPercent = percentWon,
						LongPips = longsPipsProfit,
						ShortPips = shortsPipsProfit,
						TotalPips = longsPipsProfit + shortsPipsProfit
					};
				summaryList.Add(summary);
			}

			return summaryList;
		}

		/// <summary>
		/// Sums the per-order values, each already rounded to one decimal, then rounds the total
		/// again.
		/// </summary>
		private static double GetTotalPips(List<AtsOrder> orders)
		{
			double pips = 0;
			foreach(var order in orders)
			{
				pips += GetTotalPips(order);
			}
			return Math.Round(pips, 1);
		}

		private static double GetTotalPips(AtsOrder order)
		{
			// The move is signed so that a favourable move is positive for both sides. For
			// example, a buy from 1.1000 to 1.1050 with pip size 0.0001 gives 50 / 10 = 5.0.
			double priceMove = order.ClosePrice - order.OpenPrice;
			if (order.Side == EOrderSide.Sell)
				priceMove = order.OpenPrice - order.ClosePrice;

			// An order without a positive pip size contributes 0 pips instead of dividing by zero
			// or a negative size.
			if (order.PipSize > 0)
				return Math.Round((priceMove / order.PipSize / 10), 1);

			return 0;
		}

		private static double GetAvarageWin(List<AtsOrder> orders)
		{
			double win = orders.Where(o => o.Profit > 0).Sum(o => o.Profit);
			int winCount = orders.Count(o => o.Profit > 0);
			if (winCount == 0) return 0;
			return Math.Round(win / winCount, 5);
		}

		/// <summary>
		/// Averages only losing trades, so the result is negative or 0; for example, losses of -30
		/// and -10 give -20.
		/// </summary>
		private static double GetAvarageLoss(List<AtsOrder> orders)
		{
			double win = orders.Where(o => o.Profit < 0).Sum(o => o.Profit);
			int winCount = orders.Count(o => o.Profit < 0);
			if (winCount == 0) return 0;
			return Math.Round(win / winCount, 5);
		}

		private static double GetAvarageWinPips(List<AtsOrder> orders)
		{
			var list = orders.Where(o => o.Profit > 0).ToList();
			if (list.Count == 0) return 0;
			return Math.Round(GetTotalPips(list) / list.Count, 5);
		}

		private static double GetAvarageLossPips(List<AtsOrder> orders)
		{
			var list = orders.Where(o => o.Profit < 0).ToList();
			if (list.Count == 0) return 0;

			return Math.Round(GetTotalPips(list) / list.Count, 5);
		}

		/// <summary>
		/// Excludes orders whose open or close time is DateTime.MinValue or MaxValue, then averages
		/// the durations in hours. For example, an average of 1.5 hours gives "1h, 30m", and 30
		/// hours gives "1d, 6h, 0m".
		/// </summary>
		private string GetAvgTradeLength(List<AtsOrder> list)
		{
			list = list.Where(p => p.OpenTime != DateTime.MinValue && p.OpenTime != DateTime.MaxValue && p.CloseTime != DateTime.MinValue && p.CloseTime != DateTime.MaxValue).ToList();
			if (list.Count == 0) return string.Empty;
			var avgDuration = TimeSpan.FromHours(list.Sum(p => (p.CloseTime - p.OpenTime).TotalHours) / list.Count);

			if (avgDuration.TotalDays < 1d)
				return string.Format("{0}h, {1}m", (int)avgDuration.TotalHours, avgDuration.Minutes);
			return string.Format("{0}d, {1}h, {2}m", (int)avgDuration.TotalDays, avgDuration.Hours, avgDuration.Minutes);
		}

		private static int LongsWon(List<AtsOrder> orders)
		{
			return orders.Count(p => p.Profit > 0 && p.Side == EOrderSide.Buy);
		}

		private static int ShortssWon(List<AtsOrder> orders)
		{
			return orders.Count(p => p.Profit > 0 && p.Side == EOrderSide.Sell);
		}

		/// <summary>
		/// The strict comparison keeps the earliest order among equal profits. The list must not be
		/// empty, because index 0 seeds the search.
		/// </summary>
		private static AtsOrder GetBestNetTrade(List<AtsOrder> orders)
		{
			var bestTrade = orders[0];
			foreach(var order in orders)
			{
				if (bestTrade.Profit < order.Profit)
				{
					bestTrade = order;
				}
			}
			return bestTrade;
		}

		private static AtsOrder GetWorstNetTrade(List<AtsOrder> orders)
		{
			var worstTrade = orders[0];
			foreach(var order in orders)
			{
				if (worstTrade.Profit > order.Profit)
				{
					worstTrade = order;
				}
			}
			return worstTrade;
		}
		#endregion

		#region Periods

		/// <summary>
		/// The windows are rolling and measured back from DateTime.Now, not from the backtest's
		/// dates: the last 24 hours, 7 days, month and year. Each smaller list is filtered from the
		/// larger one, and the labels are attached after each period is built.
		/// </summary>
		private static List<PeriodsViewModel> GetPeriods(List<AtsOrder> orders, AccountInfo accountInfo)
		{
			List<PeriodsViewModel> result = new List<PeriodsViewModel>();
			var yearOrders = orders.Where(p => p.CloseTime >= DateTime.Now.AddYears(-1)).ToList();
			var monthOrders = yearOrders.Where(p => p.CloseTime >= DateTime.Now.AddMonths(-1)).ToList();
			var weekOrders = monthOrders.Where(p => p.CloseTime >= DateTime.Now.AddDays(-7)).ToList();
			var todayOrders = weekOrders.Where(p => p.CloseTime >= DateTime.Now.AddDays(-1)).ToList();
			var todayPeriod = GetPeriod(todayOrders, accountInfo);
			todayPeriod.Period = "Today";
			result.Add(todayPeriod);
			var weekPeriod = GetPeriod(weekOrders, accountInfo);
			weekPeriod.Period = "This Week";
			result.Add(weekPeriod);
			var monthPeriod = GetPeriod(monthOrders, accountInfo);
			monthPeriod.Period = "This Month";
			result.Add(monthPeriod);
			var yearPeriod = GetPeriod(yearOrders, accountInfo);
			yearPeriod.Period = "This Year";
			result.Add(yearPeriod);
			return result;
		}

		/// <summary>
		/// The win rate is set only when the period has orders; otherwise it keeps its default
		/// value.
		/// </summary>
		private static PeriodsViewModel GetPeriod(List<AtsOrder> orders, AccountInfo accountInfo)
		{
			var period = new PeriodsViewModel();
			double profit = orders.Sum(p => p.Profit);
			period.Profit = Math.Round(profit, 5);
			period.Pips = GetTotalPips(orders);
			if (orders.Count > 0)
				period.Win = Math.Round((double)orders.Count(p => p.Profit > 0) / orders.Count * 100, 2);
			period.Trades = orders.Count;
			period.Lots = orders.Sum(p => p.Size);
			var dec = 5;
			// The decimal places grow from 5 up to at most 15 until a nonzero profit no longer
			// rounds to a zero gain. For example, 0.0001 profit on 10000 is 0.000001 percent,
			// which is 0 at 5 digits and first shows at 6.
			do
			{
				period.Gain = Math.Round(profit / accountInfo.Deposit * 100, dec++);
			} while (period.Gain == 0 && profit != 0 && dec <= 15);
			return period;
		}
		#endregion

		#endregion

		#region INotifyPropertyChanged impl

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the delegate first means a subscriber removed between the null check and the
			// call cannot cause a null invocation.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
