/*
 * Alerts when the price leaves an ellipse or polygon after having been seen inside it. _wasInside
 * is cleared on each start. Until an update finds the point inside, updates only look for that
 * inside point. After that, every update outside the shape calls OnAlert with currentValue for
 * both arguments. Nothing resets _wasInside after an alert, so while started it keeps alerting on
 * each outside update, and re-entering the shape does not rearm it.
 */
using System.Windows;
using System.Runtime.Serialization;
using LORRIRIA.Helpers;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract]
    public class CrossesOutObjectAlert : ObjectBaseAlert
    {
        /// <summary>
        /// Becomes true once any update places the price inside the shape; only InternalStart sets
        /// it back to false.
        /// </summary>
        private bool _wasInside;

        public override void InitializeInternal()
        {
            Condition = Condition.CrossingOut;
        }

        protected override bool InternalStart()
        {
            if (!base.InternalStart())
            {
                return false;
            }

            // Clearing it on start means a point that was inside before a restart cannot count
            // toward an exit; a fresh inside point is needed.
            _wasInside = false;

            return true;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // The test point is built the same way in both phases: PriceIndex is x and the price
            // is y.
            if (!_wasInside)
            {
                if (context is EllipseContext)
                {
                    var ellipseContext = (EllipseContext)context;

                    if (GeometryHelper.IsPointInEllipse(ellipseContext.Point1, ellipseContext.Point2, new Point(ellipseContext.PriceIndex, currentValue)))
                    {
                        _wasInside = true;
                    }
                }
                else if (context is PolygonContext)
                {
                    var polygonContext = (PolygonContext)context;

                    if (GeometryHelper.IsPointInPolygon(polygonContext.Points, new Point(polygonContext.PriceIndex, currentValue)))
                    {
                        _wasInside = true;
                    }
                }

                // The update that first finds the point inside returns here, so it cannot also
                // alert. A context that is neither shape leaves _wasInside false.
                return;
            }

            if (context is EllipseContext)
            {
                var ellipseContext = (EllipseContext)context;

                // Once armed, a point outside the ellipse alerts; a null or unrelated context does
                // nothing, and _wasInside stays true.
                if (!GeometryHelper.IsPointInEllipse(ellipseContext.Point1, ellipseContext.Point2, new Point(ellipseContext.PriceIndex, currentValue)))
                {
                    OnAlert(currentValue, currentValue);
                }
            }
            else if (context is PolygonContext)
            {
                var polygonContext = (PolygonContext)context;

                // The polygon branch mirrors the ellipse branch but uses the context's Points
                // list.
                if (!GeometryHelper.IsPointInPolygon(polygonContext.Points, new Point(polygonContext.PriceIndex, currentValue)))
                {
                    OnAlert(currentValue, currentValue);
                }
            }
        }
    }
}
