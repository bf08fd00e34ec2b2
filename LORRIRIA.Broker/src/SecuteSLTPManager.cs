/*
 * Watches a quote feed and closes positions whose stop-loss or take-profit level the latest bid or
 * ask has reached. Start attaches OnQuote to the feed and Stop detaches it, and a started flag
 * makes repeated calls to either one do nothing. On each quote, the current broker's orders with a
 * nonzero SL or TP are passed to CloseIfNeeded. Any hit is closed on a thread-pool thread, which
 * then raises JournalEvent with the outcome.
 */
using System;
using JetBrains.Annotations;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.Broker
{
  public class SecuteSLTPManager : ISecuteSLTPManager
  {
    private readonly IDataFeed _dataFeed;
    private readonly IBrokerContainer _broker;
    public event EventHandler<BrokerJournalEventArgs> JournalEvent;
    private bool _isManagerStarted;

    public SecuteSLTPManager([CanBeNull] IDataFeed dataFeed, IBrokerContainer broker)
    {
      _dataFeed = dataFeed;
      _broker = broker;
    }


    public bool IsManagerStarted
    {
      get { return _isManagerStarted; }
    }

    private void SetIsManagerStarted(bool isManagerStarted)
    {
      _isManagerStarted = isManagerStarted;
    }
    public void Start()
    {
      if(IsManagerStarted)
        return;
      SetIsManagerStarted(true);
      // The started flag is set even without a feed, so Stop still resets it; a null feed just
      // means no quotes ever arrive.
      if (_dataFeed == null) return;
      _dataFeed.OnQuote += OnQuote;
    }

    public void Stop()
    {
      if(!IsManagerStarted)
        return;
      SetIsManagerStarted(false);
      if (_dataFeed == null) return;
      _dataFeed.OnQuote -= OnQuote;
    }

    private void OnQuote(object sender, QuoteEventArgs e)
    {
      var orders = _broker.CurrentBroker.GetOrders(order => order.SL != 0 || order.TP != 0);
      if (!orders.HasData()) return;
      foreach (var order in orders)
      {
        CloseIfNeeded(order, e.Quota.BidPrice, e.Quota.AskPrice);
      }
    }

    /// <summary>
    /// Buy positions are judged on the bid and sell positions on the ask. Example: a buy with SL
    /// 1.1000 closes once the bid is 1.0995, and a sell with TP 1.2000 closes once the ask is
    /// 1.1990. SL is tested first, so at most one close is queued per order per quote.
    /// </summary>
    private void CloseIfNeeded(Order order, double bid, double ask)
    {
      if (order.Side == EOrderSide.Buy)
      {
        if ((decimal)order.SL != 0 && order.SL >= bid)
        {
          CloseAsync(order);
          return;
        }
        if ((decimal)order.TP != 0 && order.TP <= bid)
        {
          CloseAsync(order);
          return;
        }
      }
      else
      {
        if ((decimal)order.SL != 0 && order.SL <= ask)
        {
          CloseAsync(order);
          return;
        }
        if ((decimal)order.TP != 0 && order.TP >= ask)
        {
          CloseAsync(order);
        }
      }
    }

    private void CloseAsync(Order order)
    {
      // The close runs off the quote thread, so JournalEvent handlers are invoked on a thread-pool
      // thread.
      System.Threading.ThreadPool.QueueUserWorkItem(o =>
                                                      {
                                                        if(_broker.CurrentBroker.ClosePosition(order.Ticket))
                                                          OnJournalEvent(string.Format("Close {0} order of {1} volume by {2}$ price", order.Side, order.Size,
                                                                      (decimal)order.SL != 0 && order.SLTriggered ? (double)order.SL : order.TP));
                                                        else
                                                          OnJournalEvent("Failure while closing by sl/tp");
                                                      });
    }
    
    private void OnJournalEvent(string message)
    {
      // Copying the delegate first means a handler removed between the null check and the call
      // cannot cause a null invocation.
      var handler = JournalEvent;
      if (handler != null)
      {
        handler(this, new BrokerJournalEventArgs(message, null));
      }
    }
  }
}
