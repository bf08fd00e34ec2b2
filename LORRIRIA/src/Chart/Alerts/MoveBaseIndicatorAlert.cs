using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Базовый класс для алертов остновленных на условии изменения цены индикатора.
    /// Основная функциональность:
    ///     - рассчитывает TriggerPirce на основание первого значения параметра
    ///       используемого в расчетах индикатора
    ///     - рассчитывает номер бара на котором больше не может сработать алерт (expiry bar)
    /// </summary>
    [DataContract]
    public abstract class MoveBaseIndicatorAlert : SeriesAlert
    {
        #region fields

        /// <summary>
        /// Число баров, добавленных с момента запуска алерта
        /// </summary>
        private int _barsAdded;
        #endregion

        #region public members

        /// <summary>
        /// подсчитывает на какой цене сработал алерт
        /// </summary>
        public double TriggeredPrice { get; set; }

        /// <summary>
        /// Количество баров через которое алерт больше не может отработать
        /// </summary>
        [DataMember]
        public int ExpiryBarsAmount { get; set; }

        #endregion

        #region Protected members

        [DataMember]
        public double? TriggerPrice { get; set; }
        #endregion

        #region public methods

        /// <summary>
        /// Рассчитывает TriggerPrice относительно заданной цены
        /// </summary>
        public abstract double CalculateTriggerPrice(double price);

        /// <summary>
        /// Проверка условия
        /// </summary>
        public abstract bool CheckCondition(double last);
        #endregion

        #region Virtual members

        #region Base Implementation
        /// <summary>
        /// TriggerPrice stays null when there is no previous value yet, and is then set from the
        /// first value received.
        /// </summary>
        protected override bool InternalStart()
        {
            var result = base.InternalStart();
            if (!result)
                return false;

            // The bar count restarts from zero on every start.
            _barsAdded = 0;

            // рассчитываем TriggerPrice
            var previousPrice = TryGetPreviousPrice();
            if (previousPrice == null)
                TriggerPrice = null; // приходится проверять значения null всякий раз при расчете
            else
                TriggerPrice = CalculateTriggerPrice(previousPrice.Value);

            return true;
        }

        public override void Stop()
        {
            base.Stop();
            _barsAdded = 0;
        }

        protected override void OnNewData(double? last, bool wasNewRecordAdded)
        {
            if (IsPaused)
                return;

            if (wasNewRecordAdded)
                _barsAdded++;

            // The count reaches the limit on the new record itself. With ExpiryBarsAmount 0, the
            // alert pauses on the very first data.
            if (_barsAdded >= ExpiryBarsAmount)
            {
                Pause();
                return;
            }

            if (last == null)
                return;

            // pereschitit TriggerPrice v sluchae kogda spisk instrumentov ogranchen, I bars not yet downloaded
            if (TriggerPrice == null)
                TriggerPrice = CalculateTriggerPrice(last.Value);

            if (CheckCondition(last.Value))
            {
                TriggeredPrice = last.Value;
                OnAlert();
            }
        }

        #endregion
        #endregion
    }
}
