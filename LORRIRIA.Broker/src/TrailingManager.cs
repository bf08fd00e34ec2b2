/*
 * Tracks orders with trailing stop-loss and take-profit settings and moves those levels as prices
 * change. A symbol price update snapshots the matching tracked orders, stores their latest price
 * and fills in any unset gaps between price and SL/TP. A thread-pool pass then checks them with
 * TrailingHelper and sends modified clones to the current broker. Broker order updates copy new
 * SL/TP values and rebase the gaps, closed or deleted orders are dropped, and a broker change
 * clears everything. Every dictionary access takes a lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.Broker
{
  public class TrailingManager : ITrailingManager
  {
    /// <summary>
    /// Set before a check pass is queued and cleared when the pass finishes; symbol updates that
    /// arrive in between are dropped, not queued.
    /// </summary>
    private bool _calculationIsInProgress = false;
    /// <summary>
    /// Container for tracked orders
    /// </summary>
    public readonly Dictionary<Order, TrailingDescription> _orderToTrailing = new Dictionary<Order, TrailingDescription>();

    private readonly IBrokerContainer _brokerContainer;

    public TrailingManager(IBrokerContainer broker)
    {
      _brokerContainer = broker;
      _brokerContainer.SymbolUpdateNeeded += UpdateTrailingInfo;
      _brokerContainer.OrderUpdate += OnBrokerOrderUpdate;
      _brokerContainer.BrokerChanged += OnBrokerChange;
    }

    private void OnBrokerOrderUpdate(object sender, OrderUpdateEventArgs e)
    {
      // Tracked orders are matched by ticket, so the event's order object need not be the
      // dictionary key itself.
      if(e.Action == EUpdateAction.Opened || 
         e.Action == EUpdateAction.Accepted ||
         e.Action == EUpdateAction.Changed ||
         e.Action == EUpdateAction.PendingOrderModified ||
         e.Action == EUpdateAction.Closed ||
         e.Action == EUpdateAction.Deleted)
      {
        lock (_orderToTrailing)
        {
          var order = _orderToTrailing.Keys.FirstOrDefault(o => o.Ticket == e.Order.Ticket);
          if (order == null)
            return;
          if (e.Action != EUpdateAction.Closed && e.Action != EUpdateAction.Deleted)
          {
            // A zero SL or TP from the broker switches off trailing for that side.
            if ((decimal)e.Order.SL == 0)
              _orderToTrailing[order].SLTrailingType = ETrailingType.None;
            if ((decimal)e.Order.TP == 0)
              _orderToTrailing[order].TPTrailingType = ETrailingType.None;

            // Gaps are only rebased once a price is known; until then they stay NaN and
            // UpdateTrailingInfo fills them. Example: price 1.1000 and a new SL of 1.0970 give
            // SLTrailingDif 0.0030.
            if ((decimal)order.CurrentPrice != 0)
            {
              if ((decimal)order.SL != (decimal)e.Order.SL)
              {
                order.SL = e.Order.SL;
                _orderToTrailing[order].SLTrailingDif = (double)Math.Abs((decimal)order.CurrentPrice - (decimal)order.SL);
              }
              if ((decimal)order.TP != (decimal)e.Order.TP)
              {
                order.TP = e.Order.TP;
                _orderToTrailing[order].TPTrailingDif = (double)Math.Abs((decimal)order.CurrentPrice - (decimal)order.TP);
              }
            }
          }
          else
          {
            // Closed and deleted orders are no longer tracked.
            _orderToTrailing.Remove(order);
          }
        }
      }
      if (e.Action == EUpdateAction.Activated)
      {
        lock (_orderToTrailing)
        {
          var order = _orderToTrailing.Keys.FirstOrDefault(o => o.Ticket == e.Order.Ticket);
          if (order == null)
            return;
          // A filled pending order is priced like a market order from now on, which flips the
          // quote side UpdateTrailingInfo reads.
          order.Type = EOrderType.Market;
        }
      }
    }

    private void OnBrokerChange(object sender, EventArgs e)
    {
      CleanUp();
    }

    private void UpdateTrailingInfo(object sender, SymbolUpdateNeadedEventArgs e)
    {
      if (_calculationIsInProgress) 
        return;
      List<Order> ordersToUnsubscribe = null;
      lock (_orderToTrailing)
      {
        // The snapshot is taken under the lock so that the broker calls in the later pass run
        // without holding it.
        ordersToUnsubscribe = _orderToTrailing.Keys.Where(order => order.Symbol == e.Symbol).ToList();
      }
      if (ordersToUnsubscribe.Count == 0) return;
      _calculationIsInProgress = true;
      foreach (var order in ordersToUnsubscribe)
      {
        if (order.Type == EOrderType.Market)
        {
          // Market orders take the side they would close on (buy bid, sell ask); pending orders
          // take the side they would open on (buy ask, sell bid).
          order.CurrentPrice = order.Side == EOrderSide.Buy ? e.Bid : e.Ask; // get the latest price
        }
        else
        {
          order.CurrentPrice = order.Side == EOrderSide.Buy ? e.Ask : e.Bid; // get the latest price
        }
        
        lock (_orderToTrailing)
        {
          // An order removed after the snapshot was taken is skipped.
          if (!_orderToTrailing.ContainsKey(order))
            continue;
          _orderToTrailing[order].CurrentPrice = order.CurrentPrice;
          // The first price seen fixes each gap: price 1.1000 with SL 1.0980 gives 0.0020, which
          // TrailingHelper then tries to keep.
          if (double.IsNaN(_orderToTrailing[order].SLTrailingDif))
            _orderToTrailing[order].SLTrailingDif = (double)Math.Abs((decimal)order.CurrentPrice - (decimal)order.SL);
          if (double.IsNaN(_orderToTrailing[order].TPTrailingDif))
            _orderToTrailing[order].TPTrailingDif = (double)Math.Abs((decimal)order.CurrentPrice - (decimal)order.TP);
        }
      }
      System.Threading.ThreadPool.QueueUserWorkItem(o =>
      {
        try
        {
          CheckOrdersAndUpdateIfNeeded(ordersToUnsubscribe); // check each order, modifying it, if needed
        }
        finally
        {
          // The flag is cleared in finally, so an exception in the pass does not block later
          // updates for good.
          _calculationIsInProgress = false;
        }
      });
    }

    private void CheckOrdersAndUpdateIfNeeded(List<Order> orders)
    {
      foreach (var order in orders)
      {
        TrailingDescription trailingDescription = null;
        lock (_orderToTrailing)
        {
          if (_orderToTrailing.ContainsKey(order))
            trailingDescription = _orderToTrailing[order];
        }
        // Untracked orders and orders without both gaps set are skipped, since TrailingHelper
        // would throw when casting a NaN gap to decimal.
        if (trailingDescription == null || double.IsNaN(trailingDescription.SLTrailingDif) ||
            double.IsNaN(trailingDescription.TPTrailingDif))
          continue;
        double slNew;
        if (trailingDescription.SLTrailingType != ETrailingType.None && TrailingHelper.SLTriggered(trailingDescription, order.SL, out slNew))
        {
          // Only the clone is changed. The tracked order's SL changes when the broker's update
          // reaches OnBrokerOrderUpdate, which also rebases the gap.
          var clone = order.Clone();
          clone.SL = slNew;
          _brokerContainer.CurrentBroker.ModifyOrder(clone);
        }
        double tpNew;
        if (trailingDescription.TPTrailingType != ETrailingType.None && TrailingHelper.TPTriggered(trailingDescription, order.TP, out tpNew))
        {
          var clone = order.Clone();
          clone.TP = tpNew;
          _brokerContainer.CurrentBroker.ModifyOrder(clone);
        }
      }
    }

    /// <summary>
    /// Duplicate tickets are ignored. Gaps are reset to NaN so that they come from the first price
    /// received. Proximity trailing forces a 0.1 margin, so with PipSize 0.0001 a drift of 0.0001
    /// already triggers.
    /// </summary>
    public void AddOrder(Order order, TrailingDescription target)
    {
      lock (_orderToTrailing)
      {
        var knownOrder = _orderToTrailing.Keys.ToList().FirstOrDefault(o => o.Ticket == order.Ticket);
        if (knownOrder != null) return;
        target.SLTrailingDif = double.NaN;
        target.TPTrailingDif = double.NaN;
        if (target.SLTrailingType == ETrailingType.Proximity)
          target.SLMgn = 0.1m;
        if (target.TPTrailingType == ETrailingType.Proximity)
          target.TPMgn = 0.1m;
        _orderToTrailing.Add(order, target);
      }

    }

    public void RemoveOrder(int ticket)
    {
      lock (_orderToTrailing)
      {
        var trackedOrder = _orderToTrailing.Keys.ToList().FirstOrDefault(o => o.Ticket == ticket);
        if (trackedOrder == null) return;
        _orderToTrailing.Remove(trackedOrder);
      }
    }

    /// <summary>
    /// Replaces the description as given, without the NaN reset or the margin defaults that
    /// AddOrder applies.
    /// </summary>
    public void ModifyOrder(int ticket, TrailingDescription description)
    {
      lock (_orderToTrailing)
      {
        var trackedOrder = _orderToTrailing.Keys.ToList().FirstOrDefault(o => o.Ticket == ticket);
        if (trackedOrder == null) return;
        _orderToTrailing[trackedOrder] = description;
      }
    }

    public TrailingDescription GetDescription(int ticket)
    {
      lock (_orderToTrailing)
      {
        var trackedOrder = _orderToTrailing.Keys.ToList().FirstOrDefault(o => o.Ticket == ticket);
        // Returns the tracked description itself, which later passes keep writing to, or null for
        // an unknown ticket.
        return trackedOrder == null ? null : _orderToTrailing[trackedOrder];
      }
    }

    public void CleanUp()
    {
      lock (_orderToTrailing)
      {
        _orderToTrailing.Clear();
      }
    }
  }
}
