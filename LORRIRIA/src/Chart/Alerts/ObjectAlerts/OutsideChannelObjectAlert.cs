/*
 * Defines an object alert that fires when a value lies outside the polygon of a channel or
 * rectangle study, along with the context type that carries that polygon and the bar index.
 */
using System.Runtime.Serialization;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract]
    public class OutsideChannelObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.OutsideChannel;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            PolygonContext polyContext = context as PolygonContext;
            // Calls without a polygon, such as plain line values, ellipses or vertical line
            // crossings, are ignored.
            if(polyContext == null)
            {
                return;
            }

            // The test point uses the bar index as X and the price as Y, in the same space as the
            // hull. Both alert prices are the current value because no single line value applies.
            if(!GeometryHelper.IsPointInPolygon(polyContext.Points, new System.Windows.Point(polyContext.PriceIndex, currentValue)))
            {
                OnAlert(currentValue, currentValue);
            }
        }

    }

    /// <summary>
    /// Points are in (bar index, price) space, as produced by the convex hull; PriceIndex holds the
    /// floored bar index of the quote, not a price.
    /// </summary>
    public class PolygonContext
    {
        public System.Windows.Point[] Points { get; set; }

        public double PriceIndex { get; set; }

        public PolygonContext(System.Windows.Point[] points, double priceIndex)
        {
            this.Points = points;
            this.PriceIndex = priceIndex;
        }
    }
}
