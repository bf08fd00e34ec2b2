/*
 * Base for serializable trading actions. Each starts with an order id of -1, and subclasses must
 * supply Validate, which returns a string, and a deep Clone.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.Auto_Trading_System
{
    [System.Serializable, DataContract]
    public abstract class TradingActionBase : IDeepClone<TradingActionBase>
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public int CurrentOrderID { get; set; }

        internal TradingActionBase()
        {
            CurrentOrderID = -1;
        }

        internal abstract string Validate();

        public abstract TradingActionBase Clone();
    }
}
