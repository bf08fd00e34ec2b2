/*
 * Defines plain data records used by the user server: a workspace entry, a cloud item entry, a
 * closed trade and an open position, plus the buy or sell side that both trade records use. Each
 * class is marked [DataContract] and every property is marked [DataMember], so
 * DataContractSerializer writes exactly these properties, by property name. The types hold no
 * logic. Dates are carried as long values, and prices, amounts and pip sizes are carried as
 * double.
 */
using System;
using System.Runtime.Serialization;
using LORRIRIA.Interfaces.CloudEntities;

namespace LORRIRIA.UserServer.Classes
{
    [DataContract]
    public class Workspace
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string UserLogin { get; set; }
        [DataMember]
        public string UserFullName { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        /// <summary>
        /// Stored as a long rather than a DateTime, and the code here sets no unit, so whoever
        /// writes and reads this value must agree on one.
        /// </summary>
        [DataMember]
        public long UploadDate { get; set; }
    }

    [DataContract]
    public class CloudItem
    {
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Extension { get; set; }
        [DataMember]
        public long UploadDate { get; set; }
        /// <summary>
        /// ItemType comes from LORRIRIA.Interfaces.CloudEntities, so the possible values of this
        /// property are defined outside these records.
        /// </summary>
        [DataMember]
        public ItemType Type { get; set; }
    }

    [DataContract]
    public class ClosedTradeItem
    {
        [DataMember]
        public string Ticket { get; set; }
        [DataMember]
        public string AccountID { get; set; }
        [DataMember]
        public string BrokerName { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public bool IsAutoTrade { get; set; }
        [DataMember]
        public long OpenDate { get; set; }
        [DataMember]
        public long CloseDate { get; set; }
        [DataMember]
        public double OpenPrice { get; set; }
        [DataMember]
        public double ClosePrice { get; set; }
        [DataMember]
        public OrderSide Side { get; set; }
        [DataMember]
        public double Amount { get; set; }
        [DataMember]
        public string Symbol { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public double PipSize { get; set; }
    }

    /// <summary>
    /// Not marked [DataContract], so DataContractSerializer writes its values by member name, and
    /// renaming Buy or Sell changes the serialized form.
    /// </summary>
    public enum OrderSide
    {
        Buy,
        Sell
    }

    [DataContract]
    public class OpenPositionItem
    {
        [DataMember]
        public string Ticket { get; set; }
        [DataMember]
        public string AccountID { get; set; }
        [DataMember]
        public string BrokerName { get; set; }
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public bool IsAutoTrade { get; set; }
        [DataMember]
        public long OpenDate { get; set; }
        [DataMember]
        public double OpenPrice { get; set; }
        [DataMember]
        public OrderSide Side { get; set; }
        [DataMember]
        public double Amount { get; set; }
        [DataMember]
        public string Symbol { get; set; }
        /// <summary>
        /// SL and TP appear only on the open-position record, while the closed-trade record adds
        /// CloseDate and ClosePrice in their place.
        /// </summary>
        [DataMember]
        public double SL { get; set; }
        [DataMember]
        public double TP { get; set; }
        [DataMember]
        public string Comment { get; set; }
        [DataMember]
        public double PipSize { get; set; }
    }
}
