using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using JetBrains.Annotations;

using LORRIRIA.Interfaces;

using NLog;

namespace LORRIRIA.Broker
{
	/// <summary>
	/// Менеджер для управления множественными целями
	/// для сканирования потока котировок используем событие IBrokerContainer.SymbolUpdateNeeded
	/// </summary>
	public class MultyTargetsManager : IMultyTargetsManager
	{
		private readonly IBrokerContainer _broker;
		private bool _busy;
		private readonly Dictionary<Order, TargetDescription> _orderToTarget = new Dictionary<Order, TargetDescription>();
		public readonly Dictionary<Order, TrailingDescription> _orderToTrailing = new Dictionary<Order, TrailingDescription>();

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="broker">IBrokerContainer</param>
		public MultyTargetsManager(IBrokerContainer broker)
		{
			_broker = broker;
			_broker.SymbolUpdateNeeded += OnSymbolUpdateNeeded;
			_broker.OrderUpdate += OnOrderUpdateNeeded;
			_broker.BrokerChanged += OnBrokerChanged;
		}

		/// <summary>
		/// Обработчик обновления ордера на удаление ордера
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnOrderUpdateNeeded(object sender, OrderUpdateEventArgs e)
		{
			// A cancel, close, delete or modify drops both the target and the trailing entry.
			// Orders are matched by broker ID and ticket, not by reference, since the event
			// carries its own order object.
			if (e.Action == EUpdateAction.Closed || e.Action == EUpdateAction.Deleted ||
				e.Action == EUpdateAction.PendingOrderModified)
			{
				lock (_orderToTarget)
				{
					var order = _orderToTarget.Keys.FirstOrDefault(a => a.BrokerID.Equals(e.Order.BrokerID) && a.Ticket.Equals(e.Order.Ticket));
					if (order == null)
						return;

					_orderToTarget.Remove(order);
					_orderToTrailing.Remove(order);
				}
			}
			if (e.Action == EUpdateAction.Activated)
			{
				lock (_orderToTarget)
				{
					var order = _orderToTarget.Keys.FirstOrDefault(a => a.BrokerID.Equals(e.Order.BrokerID) && a.Ticket.Equals(e.Order.Ticket));
					if (order == null)
						return;

					// Once a pending order fills it is treated as Market, so later quotes price it
					// at the closing side.
					order.Type = EOrderType.Market;
				}
			}
		}

		/// <summary>
		/// On broker change only the target map is cleared; trailing entries stay.
		/// </summary>
		private void OnBrokerChanged(object sender, EventArgs e)
		{
			CleanUp();
		}

		/// <summary>
		/// Обработчик обновления котировок
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs e)
		{
			if (_busy)
				return;

			// Quotes for a symbol with no registered order on the current broker return here
			// before any list is built.
			lock (_orderToTarget)
				if (!_orderToTarget.Keys.Any(a => a.BrokerID.Equals(_broker.CurrentBroker.ID) && a.Symbol.Equals(e.Symbol)))
					return;

			List<Order> orders = null;
			var trailings = new Dictionary<Order, TrailingDescription>();

			lock (_orderToTarget)
				orders = _orderToTarget.Keys.Where(a => a.BrokerID.Equals(_broker.CurrentBroker.ID) && a.Symbol.Equals(e.Symbol)).ToList();

			if (orders.Count == 0)
				return;
			_busy = true;

			foreach (var order in orders)
			{
				// Market orders are priced at the side they would close on (Bid for a buy),
				// pending orders at the side they would open on (Ask for a buy).
				if (order.Type == EOrderType.Market)
					order.CurrentPrice = order.Side == EOrderSide.Buy ? e.Bid:e.Ask;
				else
					order.CurrentPrice = order.Side == EOrderSide.Buy ? e.Ask:e.Bid;

				lock (_orderToTarget)
				{// обновляем traling price
					// An order removed after the snapshot was taken is skipped.
					if (_orderToTrailing.ContainsKey(order) && _orderToTarget.ContainsKey(order))
					{
						_orderToTrailing[order].CurrentPrice = order.CurrentPrice;
						trailings.Add(order, _orderToTrailing[order]);

						// The trailing distance is measured once, on the first quote after
						// registration; NaN marks it as not yet measured. Example: a buy priced at
						// 1.2050 with SL 1.2000 gives SLTrailingDif 0.0050.
						if (Double.IsNaN(_orderToTrailing[order].SLTrailingDif))
							_orderToTrailing[order].SLTrailingDif = Math.Abs(order.CurrentPrice - (double)_orderToTarget[order].SL);

						if (Double.IsNaN(_orderToTrailing[order].TPTrailingDif))
							_orderToTrailing[order].TPTrailingDif = Math.Abs(order.CurrentPrice - (double)_orderToTarget[order].TP);
					}
				}
			}

			// Trailing updates and the target checks run on the thread pool, off the quote thread;
			// quotes that arrive meanwhile are dropped. The dictionary is built fresh for each quote,
			// so the worker has its own key set.
			ThreadPool.QueueUserWorkItem(a =>
			{
				try
				{
					UpdateTrailing(trailings);
					UpdateTrailing(orders);
				}
				finally
				{
					_busy = false;
				}
			});
		}

		/// <summary>
		/// Проверка необходимости срабатывания целей из очереди
		/// </summary>
		/// <param name="a"></param>
		private void UpdateTrailing(List<Order> a)
		{
			foreach (var order in a.ToList())
			{
				lock (_orderToTarget)
				{
					if (!_orderToTarget.ContainsKey(order))
						continue;
				}

				TargetDescription target;

				lock (_orderToTarget)
				{
					target = _orderToTarget[order];
				}
				try
				{
					if (CheckTargets(target, order))
					{
						// удаляем ордера из очереди
						DeleteOrder(order);
						return;
					}
				} catch
				{ }
			}
		}

		/// <summary>
		/// Проверка срабатывания целей (Stop Loss, Take Profit) и исполнение ордера/ордеров в случае срабатывания
		/// </summary>
		/// <param name="target"></param>
		/// <param name="order"></param>
		/// <returns></returns>
		private bool CheckTargets(TargetDescription target, Order order)
		{
			if (target.Side == EOrderSide.Buy)
			{// покупка
				// For a buy the stop sits below the price and the profit above it; equality counts
				// as hit. The sell branch mirrors this.
				if (target.UseSL && target.SL >= (decimal)order.CurrentPrice)
					return true;

				if (target.UseTP && target.TP <= (decimal)order.CurrentPrice)
					return true;
			}
			else
			{// продажа
				if (target.UseSL && target.SL <= (decimal)order.CurrentPrice)
					return true;

				if (target.UseTP && target.TP >= (decimal)order.CurrentPrice)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Удаление ордера из очереди отложенных ордеров
		/// </summary>
		/// <param name="order"></param>
		private void DeleteOrder(Order order)
		{
			// исполняем ордера
			Order newORder = order.Clone();
			// The close is sent with a clone; the stored order is then removed by its ticket.
			_broker.CurrentBroker.CloseOrder(newORder);
			// удаляем ордера
			RemoveOrder(order.Ticket);
		}

		/// <summary>
		/// Проверка необходимости смены стоплоссов для одного ордера
		/// </summary>
		/// <param name="dic"></param>
		private void UpdateTrailing(Dictionary<Order, TrailingDescription> dic)
		{
			foreach (var kvp in dic)
			{
				TargetDescription target = null;
				lock (_orderToTarget)
				{
					if (_orderToTarget.ContainsKey(kvp.Key))
						target = _orderToTarget[kvp.Key];
				}

				// Both distances must be measured before any target moves; until then the entry is
				// skipped. Either value left NaN keeps the order's targets fixed.
				if (!Double.IsNaN(kvp.Value.SLTrailingDif) &&
					!Double.IsNaN(kvp.Value.TPTrailingDif) && target != null)
				{
					// стоп лосс
					double val;
					if (target.UseSL && kvp.Value.SLTrailingType != ETrailingType.None && TrailingHelper.SLTriggered(kvp.Value, (double)target.SL, out val))
						target.SL = (decimal)val;

					// тейк профит
					double tpval;
					if (target.UseTP && kvp.Value.TPTrailingType != ETrailingType.None && TrailingHelper.TPTriggered(kvp.Value, (double)target.TP, out tpval))
						target.TP = (decimal)tpval;
				}
			}
		}

		/// <summary>
		/// Регистрация отложенного ордера
		/// </summary>
		[UsedImplicitly]
		public void AddOrder([NotNull] Order order, string brokerID, TargetDescription target)
		{
			lock (_orderToTarget)
			{// добавляем только если такой ордер еще не добавлен
				// A second registration with the same ticket and broker ID is ignored; the first
				// target stays.
				if (_orderToTarget.Keys.ToList().FirstOrDefault(a => a.Ticket.Equals(order.Ticket) && a.BrokerID.Equals(order.BrokerID)) != null)
					return;

				order.PropertyChanged += OnOrderPropertyChanged;
				// The target is cloned, so later changes to the caller's object do not move stored
				// levels.
				_orderToTarget.Add(order, target.Clone());

				// A trailing entry exists only when at least one of SL or TP trails.
				if (target.SLTrailigType != ETrailingType.None || target.TPTrailigType != ETrailingType.None)
				{// если используется трейлинг стоп для стоп лосса или тейк профита - добавляем в очередь трейлингов
					
					_orderToTrailing.Add(order, new TrailingDescription{
						SLTrailingType = target.SLTrailigType,
						TPTrailingType = target.TPTrailigType,
						SLMgn = target.SLTrailigType == ETrailingType.Stop ? target.SLTrailingStop : 0.1M,
						TPMgn = target.TPTrailigType == ETrailingType.Stop ? target.TPTrailingStop : 0.1M,
						SLTrailingDif = Double.NaN,
						TPTrailingDif = Double.NaN,
						PipSize = (decimal)target.Points,
						OrderSide = order.Side
					});
				}
			}
		}

		/// <summary>
		/// удаление отложенного ордера по номеру тикета
		/// </summary>
		[UsedImplicitly]
		public void RemoveOrder(int ticket)
		{
			lock (_orderToTarget)
			{
				// Matches on ticket alone, so with equal tickets from two brokers the first entry
				// found is removed.
				var order = _orderToTarget.ToList().FirstOrDefault(a => a.Key.Ticket.Equals(ticket)).Key;
				if (order == null)
					return;
				order.PropertyChanged -= OnOrderPropertyChanged;
				_orderToTarget.Remove(order);
			}
		}

		/// <summary>
		/// удаление ордера из списка ордеров
		/// </summary>
		public void CleanUp()
		{
			lock (_orderToTarget)
				_orderToTarget.Clear();
		}

		/// <summary>
		/// получение целей по тикету ордера
		/// </summary>
		public TargetDescription GetTargets(int ticket)
		{
			lock (_orderToTarget)
			{
				// Also matches on ticket alone; returns the stored target itself, not a copy.
				var order = _orderToTarget.Keys.ToList().FirstOrDefault(a => a.Ticket.Equals(ticket));
				if (order == null)
					return null;

				return _orderToTarget[order];
			}
		}

		public TrailingDescription GetTrailing(int ticket)
		{
			lock (_orderToTrailing)
			{
				var order = _orderToTrailing.Keys.ToList().FirstOrDefault(a => a.Ticket.Equals(ticket));
				if (order == null)
					return null;

				return _orderToTrailing[order];
			}
		}

		private void OnOrderPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName.Equals("Side", StringComparison.InvariantCulture))
			{
			}
		}
	}
}
