/*
 * Alerts on every update where the current value lies inside the ellipse or polygon described by
 * the context. The test point uses the context's PriceIndex as x and the price as y. Any other
 * context, including null, is ignored. The alert fires on each update while inside, not just on
 * entry, and passes currentValue as both OnAlert arguments.
 */
using System.Runtime.Serialization;
using System.Windows;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract]
    public class CrossesInObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.CrossingIn;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            if (context is EllipseContext)
            {
                var ellipseContext = (EllipseContext) context;

                // Point1 and Point2 go to GeometryHelper.IsPointInEllipse exactly as the context
                // holds them; lineValue and previousValue play no part.
                if (GeometryHelper.IsPointInEllipse(ellipseContext.Point1, ellipseContext.Point2, new Point(ellipseContext.PriceIndex, currentValue)))
                {
                    OnAlert(currentValue, currentValue);
                }
            }
            else if (context is PolygonContext)
            {
                var polygonContext = (PolygonContext) context;

                // The polygon test uses the context's full Points list with the same x/y mapping
                // as the ellipse case.
                if (GeometryHelper.IsPointInPolygon(polygonContext.Points, new Point(polygonContext.PriceIndex, currentValue)))
                {
                    OnAlert(currentValue, currentValue);
                }
            }
        }
    }
}
