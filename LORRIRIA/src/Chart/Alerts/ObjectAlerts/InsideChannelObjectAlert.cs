/*
 * Alerts on every update where the price, placed at the context's PriceIndex as x, lies inside the
 * polygon given by the context, and passes currentValue as both OnAlert arguments.
 */
using System.Windows;
using System.Runtime.Serialization;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract]
    public class InsideChannelObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.InsideChannel;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // Only a PolygonContext is handled; an EllipseContext, any other context or null
            // produces no alert.
            var polygonContext = context as PolygonContext;
            if (polygonContext == null)
                return;

            // The line and previous values are not needed, so even the first update after start
            // can alert.
            if (GeometryHelper.IsPointInPolygon(polygonContext.Points, new Point(polygonContext.PriceIndex, currentValue)))
            {
                OnAlert(currentValue, currentValue);
            }
        }
    }
}
