/*
 * Keeps named OCO groups of placed orders for the current broker and, when one member is activated
 * or closed, drops that group and deletes its other members. CreateOCO builds a group only after
 * CheckTickets confirms each ticket is a placed order at the broker. OnOrderUpdate then follows
 * the broker's order updates, and a broker change clears every group through CleanUp. Changes to
 * the group list lock _locker, and each change raises GroupsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using JetBrains.Annotations;

using LORRIRIA.Interfaces;

using NLog;

namespace LORRIRIA.Broker
{
	/// <summary>
	/// ОСО ордера менеджер
	/// </summary>
	[UsedImplicitly]
	public class OCOManager : IOCOManager
	{
		/// <summary>
		/// Синхронизация
		/// </summary>
		private readonly object _locker = new object();
		/// <summary>
		/// Коллекция  ОСО Групп
		/// </summary>
		private readonly ObservableCollection<OCOGroup> _groups = new ObservableCollection<OCOGroup>();

		private readonly IBrokerContainer _broker;

		public event EventHandler GroupsChanged;

		public OCOManager(IBrokerContainer broker)
		{
			_broker = broker;
			_broker.OrderUpdate += OnOrderUpdate;
			_broker.BrokerChanged += OnBrokerChanged;
		}

		[UsedImplicitly]
		public ReadOnlyObservableCollection<OCOGroup> Groups
		{
			get
			{
				// While disconnected, callers get an empty view; otherwise the view wraps _groups
				// itself, so it shows later additions and removals.
				if (_broker == null || !_broker.CurrentBroker.IsConnected)
					return new ReadOnlyObservableCollection<OCOGroup>(new ObservableCollection<OCOGroup>());

				return new ReadOnlyObservableCollection<OCOGroup>(_groups);
			}
		}

		/// <summary>
		/// Создание OCO группы
		/// </summary>
		/// <param name="title"> Название группы</param>
		/// <param name="orders">Список ордеров в группе</param>
		/// <returns>Идентификатор созданной группы</returns>
		[UsedImplicitly]
		public string CreateOCO([NotNull] string title, [NotNull] List<Order> orders)
		{
			if (_broker == null || !_broker.CurrentBroker.IsConnected)
				return string.Empty;

			var ocoOrders = orders.ToList();
			// A group needs at least two orders, each with a positive ticket that is currently
			// placed at the broker; on failure the empty string is returned instead of an ID.
			if (ocoOrders.Count < 2 || !CheckTickets(ocoOrders.Select(a => a.Ticket).ToList()))
				return string.Empty;

			lock(_locker)
			{
				// формирование имени группы
				var names = orders.Select(a => a.BrokerID).Distinct();
				// For example, orders from accounts "A" and "B" with title "x" give "OCO A-B-x".
				var str = string.Format("OCO {0}-{1}", string.Join("-", names), title);

				if (_groups.Any(a => a.Description.Equals(str, StringComparison.InvariantCulture)))
				{
					// On a clash, suffixes are tried from the unchanged base: "OCO A-x" taken
					// gives "OCO A-x-1", then "OCO A-x-2", and so on until the name is free.
					var num = 1;
					var name = str;
					do
						str = name + "-" + num++;
					while (_groups.Any(a => a.Description.Equals(str, StringComparison.InvariantCulture)));
				}

				var group = new OCOGroup(str, title, ocoOrders);
				_groups.Add(group);

				OnGroupsChanged();

				return group.ID;
			}
		}

		/// <summary>
		/// Удаление OCO группы
		/// </summary>
		/// <param name="id">Идентификатор удаляемой группы</param>
		/// <returns>Результат</returns>
		[UsedImplicitly]
		public bool RemoveGroup([NotNull] string id)
		{
			if (_broker == null || !_broker.CurrentBroker.IsConnected)
				return false;

			lock(_locker)
			{
				// IDs are compared with default string equality, so the match is exact and
				// case-sensitive.
				var group = _groups.FirstOrDefault(a => a.ID.Equals(id));
				if (group == null)
					return false;

				_groups.Remove(group);

				OnGroupsChanged();

				return true;
			}
		}

		/// <summary>
		/// Удаление ордера из OCO группы
		/// </summary>
		/// <param name="id">Идентификатор группы, в которой нужно удалить ордер</param>
		/// <param name="ticket">Тикет удаляемого ордера</param>
		/// <returns>Результат</returns>
		[UsedImplicitly]
		public bool RemoveOrderFromGroup([NotNull] string id, int ticket)
		{
			if (_broker == null || !_broker.CurrentBroker.IsConnected)
				return false;

			lock(_locker)
			{
				var group = _groups.FirstOrDefault(a => a.ID.Equals(id));
				if (group == null)
					return false;

				var order = group.Orders.FirstOrDefault(a => a.Ticket == ticket);
				if (order == null)
					return false;

				group.Orders.Remove(order);

				OnGroupsChanged();

				return true;
			}
		}

		/// <summary>
		/// Получить список OCO ордеров
		/// </summary>
		/// <returns></returns>
		[UsedImplicitly]
		public List<Order> GetAvailableOrders()
		{
			var orders = _broker.CurrentBroker.GetOrders(a => a.State == EOrderState.Placed);
			List<int> groupOrders;
			// Tickets of all grouped orders are copied under the lock, so the filter below runs
			// without holding it and an order already in a group is not offered again.
			lock(_locker)
				groupOrders = _groups.ToList().SelectMany(a => a.Orders).Select(a => a.Ticket).ToList();
			return orders.Where(a => !groupOrders.Contains(a.Ticket)).ToList();
		}

		/// <summary>
		/// Удаление групп по идентификатору аккаунта
		/// </summary>
		/// <param name="accountID"></param>
		[UsedImplicitly]
		public void RemoveGroupsByAccount([NotNull] string accountID)
		{
			lock(_locker)
			{
				// ToList takes a snapshot so groups can be removed while iterating. A group goes
				// if any one of its orders belongs to the account, and GroupsChanged fires even
				// when nothing matched.
				foreach (var group in _groups.ToList().Where(a => a.Orders.Any(b => b.BrokerID.Equals(accountID))))
					_groups.Remove(group);
			}

			OnGroupsChanged();
		}

		/// <summary>
		/// Проверка наличия ордеров OCO от конкретного аккаунта
		/// </summary>
		/// <param name="accountID"></param>
		/// <returns></returns>
		[UsedImplicitly]
		public bool CheckGroupByAccount([NotNull] string accountID)
		{
			lock(_locker)
			{
				return _groups.Any(a => a.Orders.Any(b => b.BrokerID.Equals(accountID)));
			}
		}

		/// <summary>
		/// Проверка наличия ОСО групп
		/// </summary>
		/// <returns></returns>
		[UsedImplicitly]
		public bool CheckGroups()
		{
			lock(_locker)
			{
				return _groups.Any();
			}
		}

		public void CleanUp()
		{
			lock(_locker)
				_groups.Clear();

			OnGroupsChanged();
		}

		/// <summary>
		/// Проверка корректности тикетов
		/// </summary>
		/// <param name="tickets"></param>
		/// <returns></returns>
		private bool CheckTickets([NotNull] List<int> tickets)
		{
			if (tickets.Any(a => a <= 0) || _broker == null || !_broker.CurrentBroker.IsConnected)
				return false;

			var all = _broker.CurrentBroker.GetOrders(a => a.State == EOrderState.Placed).Select(a => a.Ticket).ToList();

			// True only when every requested ticket is found among the broker's placed orders.
			return !tickets.Any(a => !all.Contains(a));
		}

		private void OnOrderUpdate(object sender, OrderUpdateEventArgs e)
		{
			lock(_locker)
			{
				// обновляем состояние групп ордеров
				if (e.Action != EUpdateAction.Activated && e.Action != EUpdateAction.Closed && e.Action != EUpdateAction.PendingOrderModified)
					return;

				var order = e.Order;
				// Both ticket and broker ID must match, so equal tickets from different accounts
				// are not confused.
				var group = _groups.FirstOrDefault(a => a.Orders.Any(a1 => a1.Ticket == order.Ticket && a1.BrokerID.Equals(order.BrokerID, StringComparison.InvariantCulture)));
				if (group == null)
					return;

				if (e.Action == EUpdateAction.Activated || e.Action == EUpdateAction.Closed)
				{// закрываем группу, если один из ордеров открыт
					// The group is dropped and the triggering order taken out of its list first,
					// so the deletion below touches only the remaining siblings.
					_groups.Remove(group);

					var open = group.Orders.ToList().FirstOrDefault(a => a.Ticket == order.Ticket);
					group.Orders.Remove(open);

					OnGroupsChanged();

					// Deletion runs on the thread pool outside the lock and uses whichever broker
					// is current when the work item runs.
					ThreadPool.QueueUserWorkItem(a => {
						foreach (var o in group.Orders.ToList())
							_broker.CurrentBroker.DeleteOrder(o);
					});
					return;
				}

				// обновляем параметры ордеров
				var updated = group.Orders.ToList().FirstOrDefault(a => a.Ticket == order.Ticket);
				if (updated != null && e.Action == EUpdateAction.PendingOrderModified)
				{
					// New rate, stop loss, take profit and expiration are copied into the group's
					// own order object, so the group reflects the modified pending order.
					updated.Rate = e.Order.Rate;

					updated.SL = e.Order.SL;
					updated.TP = e.Order.TP;

					updated.Expiration = e.Order.Expiration;

					OnGroupsChanged();
				}
			}
		}

		private void OnBrokerChanged(object sender, EventArgs e)
		{
			CleanUp();
		}

		protected virtual void OnGroupsChanged()
		{
			// Reading the delegate into a local first keeps the null check and the call on the
			// same value if a handler unsubscribes in between.
			var handler = GroupsChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
