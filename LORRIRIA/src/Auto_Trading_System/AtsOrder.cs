using System;
using System.Runtime.Serialization;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// An order a trading system or an alert places. Until the order is placed, SL and TP are
    /// distances in their price units (pips or dollars) and, for a pending order, Rate may be a
    /// distance in tenths of a pip from the market (see ATSSystem.PreProcessAtsOrder).
    /// </summary>
    [Serializable]
    [DataContract]
    public class AtsOrder : Order
    {
        [DataMember]
        public EPriceUnit TpPriceUnit { get; set; }

        [DataMember]
        public EPriceUnit SlPriceUnit { get; set; }

        [DataMember]
        public ETrailingType TrailingType { get; set; }

        /// <summary>
        /// The trailing stop's distance in pips.
        /// </summary>
        [DataMember]
        public double TrailingMargin { get; set; }
    }
}
