/*
 * Abstract alert that adds a serialized Symbol to the base Alert and puts it, with Name and
 * Comment, into its description.
 */
using System.Runtime.Serialization;
 
namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class SymbolAlert : Alert
    {
        #region Properties

        [DataMember]
        public string Symbol { get; set; }
        #endregion

        public override string GetDescription()
        {
            return string.Format("Alert '{0}': Symbol - {1}; . Comments: {2}", Name, Symbol, Comment);
        }
    }
}
