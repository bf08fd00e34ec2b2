/*
 * Test window that drives a simulated feed. On load it creates the generator and data manager and
 * shows the time and close of the last generated bar. A one-second timer, started by one button
 * and toggled by the other, feeds four sine-wave quotes per tick at one simulated timestamp and
 * then moves that timestamp a minute ahead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Timers;

using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using Timer = System.Timers.Timer;

namespace LORRIRIA.DataManager
{
    public partial class wndSimulatedDataFeed
    {
        internal SimulatedDataManger SimulatedDataManger;
        internal QuoteGenerator QuoteGenerator;
        private double _increment = 0.0001;
        private Timer _tmr;
        private DateTime _lastTime;
        private double _lastValue;
        double _periodValue;
        private const int period = 40;

        public wndSimulatedDataFeed()
        {
            InitializeComponent();
        }

        private void WndSimulatedDataFeed_OnLoaded(object sender, RoutedEventArgs e)
        {
            QuoteGenerator = new QuoteGenerator();
            SimulatedDataManger = new SimulatedDataManger(QuoteGenerator);
            dtpTime.Value =_lastTime = QuoteGenerator.Bars.Last().Date;
            nudPrice.Value = _lastValue = QuoteGenerator.Bars.Last().Close;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the quotes and every
            // NewQuote handler run off the UI thread.
            _tmr = new Timer()
            {
                Interval = TimeSpan.FromSeconds(1).TotalMilliseconds,
                AutoReset = true
            };
            _tmr.Elapsed += TmrOnElapsed;
        }

        private void TmrOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            for (int i = 0; i < 4; i++)
            {
                // some wave to test indicators
                _periodValue += .1;
                // Each quote moves the price by 0.001 times the sine of a phase that grows by 0.1
                // per quote. At phase 0.1 the step is about +0.0001, and a full wave takes about
                // 63 quotes, or roughly 16 ticks.
                _lastValue += _increment * Math.Sin(_periodValue)*10;

                var quote = new QuoteData { Symbol = "EUR/USD", Date = _lastTime, AskPrice = _lastValue, BidPrice = _lastValue, Price = _lastValue };
                QuoteGenerator.ProcessQuote(quote);
            }

            // All four quotes of a tick share one timestamp, and each tick then moves simulated
            // time one minute ahead.
            _lastTime = _lastTime.AddMinutes(1);
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            _tmr.Start();
        }

        private void ButtonBase_OnClick2(object sender, RoutedEventArgs e)
        {
            // Toggling Enabled starts or stops the timer, whereas the other button only starts it.
            _tmr.Enabled = !_tmr.Enabled;
        }
    }
}
