/*
 * NUnit tests that run against a live server. SetUp logs in with resolved credentials on port 443
 * and waits up to 5 seconds for OnConnect, and TearDown disconnects. One test asks for 100 daily
 * bars of the first listed symbol and expects an OnQuoteHistory event with that many bars within
 * 10 seconds. The other asks for history of a resolved symbol name and expects no event and no
 * exception in that time.
 */
using System;
using System.Linq;
using System.Threading;
using LORRIRIA.Interfaces;
using NUnit.Framework;
using TradingAPI.MT4Server;

namespace LORRIRIA.Broker {
  [TestFixture]
  public class MT4BrokerClientTests {
    public MT4BrokerClientTests() {
    }

    [SetUp]
    public void Login() {
      m_broker = new MT4BrokerClient(StringResolver.ResolveString(-1512644261), StringResolver.ResolveString(-1512644275), StringResolver.ResolveString(-1512644417), 443);

      var waiter = new AutoResetEvent(false);
      // Attached before Connect so an OnConnect raised during the call is not missed.
      m_broker.OnConnect += delegate { waiter.Set(); };
      m_broker.Connect();
      Assert.IsTrue(waiter.WaitOne(TimeSpan.FromSeconds(5)));
    }

    [TearDown]
    public void Logout() {
      m_broker.Disconnect();
      m_broker = null;
    }

    [Test]
    public void History() {
      QuoteHistoryEventArgs? loadedHistory = null;
      var waiter = new AutoResetEvent(false);

      // Connect runs again after SetUp, which builds a fresh order client.
      m_broker.Connect();
      Assert.IsTrue(m_broker.Connected);

      m_broker.OnQuoteHistory += delegate(object sender, QuoteHistoryEventArgs e) {
        loadedHistory = e;
        waiter.Set();
      };
      string symbol = m_broker.Symbols.First();
      short count = 100;

      m_broker.DownloadDayQuoteHistory(symbol, count);
      Assert.IsTrue(waiter.WaitOne(TimeSpan.FromSeconds(10)));
      // Passes only if the server returns exactly count bars.
      Assert.AreEqual(count, loadedHistory.Value.Bars.Length);
    }

    [Test]
    public void DownloadQuoteHistory_InvalidRequest_DontRiseExceptionAndDontRiseEvent() {
      QuoteHistoryEventArgs quote;
      var waiter = new AutoResetEvent(false);

      m_broker.OnQuoteHistory += delegate(object sender, QuoteHistoryEventArgs e) {
        quote = e;
        waiter.Set();
      };

      m_broker.DownloadDayQuoteHistory(StringResolver.ResolveString(-1512644462), 700);
      // No event within 10 seconds is the pass condition, so a passing run always waits the full
      // time.
      Assert.IsFalse(waiter.WaitOne(TimeSpan.FromSeconds(10)));
    }

    private IBrokerClient m_broker;
  }
}
