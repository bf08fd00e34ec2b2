/*
 * Base for alerts that fire when the price moves away from a starting price by an amount defined
 * in a subclass. Start takes the initial price from the last known quote, or failing that from the
 * first bar update, and asks the subclass for TriggerPrice. A BarBuilder then feeds each bar
 * update to CheckCondition until the built bar count exceeds ExpiryBarsAmount, when the alert
 * pauses. InitializeInternal must run before start, since it creates the builder, subscribes to it
 * and creates the lock.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

using LORRIRIA.Interfaces;
using LORRIRIA.StockScanner;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class MoveBaseAlert : SymbolAlert
    {
        #region fields
        /// <summary>
        /// NaN means not yet known; start and pause both reset it to NaN.
        /// </summary>
        private double _initialPrice;
        /// <summary>
        /// Guards the one-time capture of _initialPrice in the bar handler.
        /// </summary>
        private object _locker;
        private BarBuilder _builder;
        #endregion

        #region public properties

        /// <summary>
        /// Количество баров через которое алерт больше не может отработать
        /// </summary>
        [DataMember]
        public int ExpiryBarsAmount { get; set; }

        [DataMember]
        public EPeriodicity Periodicity { get; set; }

        [DataMember]
        public int Interval { get; set; }

        private double _triggerPrice;

        /// <summary>
        /// Setting it raises TriggerPriceChanged, including when the value set is the same as
        /// before.
        /// </summary>
        public double TriggerPrice
        {
            get { return _triggerPrice; }
            set
            {
                _triggerPrice = value;
                OnTriggerPriceChanged();
            }
        }

        public double TriggeredPrice { get; set; }

        public event EventHandler TriggerPriceChanged;
        #endregion

        #region abstract methods
        /// <summary>
        /// Проверяет выполнение условия для триггера относительно текущей цены
        /// </summary>
        /// <param name="currentPrice"></param>
        /// <returns></returns>
        protected abstract bool CheckCondition(double currentPrice);

        /// <summary>
        /// устанавливает триггерную цену относительно начальной цены
        /// </summary>
        /// <param name="initialPrice"></param>
        /// <returns></returns>
        protected abstract double SetTriggerPrice(double initialPrice);
        #endregion

        #region Alerts Methods
        public override void InitializeInternal()
        {
            _locker = new object();
            _builder = new BarBuilder();
            _builder.BarsUpdate += BuilderOnBarsUpdate;
        }

        protected override bool InternalStart()
        {
            // A zero interval is rejected before anything starts, with the reason left in
            // _startErrorMessage.
            if (Interval == 0)
            {
                _startErrorMessage = "Zero interval is not allowed";
                return false;
            }

            _initialPrice = double.NaN;
            // When no last quote is available, _initialPrice stays NaN and the first bar update
            // supplies it instead.
            var quote = Core.GlobalCore.DataManager.TryGetLastQuote(Symbol);
            if (quote != null)
            {
                _initialPrice = quote.Price;
                TriggerPrice = SetTriggerPrice(_initialPrice);
            }

            // The selection asks for one bar of the configured periodicity and interval for this
            // symbol.
            var selection = new ChartSelection { Symbol = Symbol, BarsAmount = 1, Periodicity = Periodicity, Interval = Interval };
            _builder.Start(selection, CancellationToken.None);

            base.InternalStart();

            return true;
        }

        public override void Pause()
        {
            // Stops the bar feed and forgets the initial price, so a later start derives
            // TriggerPrice from fresh data.
            _builder.Stop();
            _initialPrice = double.NaN;
            base.Pause();
        }

        private void BuilderOnBarsUpdate(object sender, BarUpdateEventArgs e)
        {
            if (IsPaused)
                return;

            // Expiry is checked only on an update that opens a new bar, once the builder's
            // BarsAmount exceeds ExpiryBarsAmount, for example 4 against 3.
            if (e.IsNewBar && _builder.BarsAmount > ExpiryBarsAmount)
            {
                Pause();
                return;
            }

            lock (_locker)
            {
                // The update that supplies the first price only sets TriggerPrice and returns, so
                // it never triggers the alert itself.
                if (double.IsNaN(_initialPrice) && !double.IsNaN(e.Last))
                {
                    _initialPrice = e.Last;
                    TriggerPrice = SetTriggerPrice(_initialPrice);
                    return;
                }
            }

            // Each qualifying update raises the alert again; TriggeredPrice holds the latest one.
            if (CheckCondition(e.Last))
            {
                TriggeredPrice = e.Last;
                OnAlert();
            }
        }
        #endregion

        #region Virtual Functions

        protected virtual void OnTriggerPriceChanged()
        {
            // Copying the handler to a local first keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            var handler = TriggerPriceChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
        #endregion
    }
}
