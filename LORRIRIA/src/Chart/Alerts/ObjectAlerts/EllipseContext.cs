/*
 * Holds the two points and the x position (PriceIndex) that the ellipse checks pass to
 * GeometryHelper.
 */
using System.Windows;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    public class EllipseContext
    {
        public Point Point1 { get; set; }

        public Point Point2 { get; set; }

        public double PriceIndex { get; set; }
    }
}
