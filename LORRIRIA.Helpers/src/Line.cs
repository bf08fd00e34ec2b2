/*
 * Models a line as y = tan(Angle)·x + B, with the angle kept in [0, π) so each direction has
 * exactly one stored value. Lines are built from an angle and intercept, from two points, or from
 * another line and a point, and every query (GetY, GetX, Contains, Intersect) works from that same
 * slope-intercept form. The public static DefaultTolerance drives all near-equality tests, so
 * changing it affects every instance.
 */
using System;
using System.Windows;

namespace LORRIRIA.Helpers
{
    public class Line
    {
        /// <summary>
        /// Each access builds a fresh instance, so a caller changing the returned line does not
        /// alter later results.
        /// </summary>
        public static Line XAxis
        {
            get
            {
                return new Line
                {
                    Angle = 0,
                    B = 0
                };
            }
        }

        public static Line YAxis
        {
            get
            {
                return new Line
                {
                    Angle = Math.PI / 2,
                    B = 0
                };
            }
        }

        /// <summary>
        /// Shared by all instances and writable, so one change shifts every comparison in this
        /// class.
        /// </summary>
        public static double DefaultTolerance = 1e-9;

        public double Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                // Reduces the angle modulo π into [0, π): 3π/2 gives floor(1.5)=1 and so π/2, and
                // -π/4 gives floor(-0.25)=-1 and so 3π/4.
                _angle = value - Math.Floor(value / Math.PI) * Math.PI;
            }
        }

        public double B { get; set; }

        public Line()
        {

        }

        public Line(double angle, double b)
        {
            Angle = angle;
            B = b;
        }

        public double GetY(double x)
        {
            return Math.Tan(Angle) * x + B;
        }

        public double GetX(double y)
        {
            // A horizontal line has no single x for a given y, so 0 is returned instead of
            // dividing by tan(0).
            if (Math.Abs(Angle) < DefaultTolerance)
                return 0;

            return (y - B) / Math.Tan(Angle);
        }

        public static Line GetLineFromTwoPoints(double x1, double y1, double x2, double y2)
        {
            // Points closer than the tolerance are separated by doubling y1 into y2; when y1 is 0
            // they stay the same.
            if (Math.Abs(x1 - x2) < DefaultTolerance && Math.Abs(y1 - y2) < DefaultTolerance)
                y2 = 2 * y1;

            var l = new Line();
            // When the x values are exactly equal the line is vertical. B is then taken from the
            // first point using the large finite tan of the angle, so the line's x position is kept.
            if (x1 == x2)
            {
                l.Angle = Math.PI / 2;
                l.B = y1 - Math.Tan(l.Angle) * x1;
            }
            else
            {
                // Example: (0,1) and (2,5) give m = 2, Angle = atan 2 and B = 1 - 2·0 = 1.
                double m = (y2 - y1) / (x2 - x1);
                l.Angle = Math.Atan(m);
                l.B = y1 - m * x1;
            }
            return l;
        }

        public static Line GetLineFromTwoPoints(Point p1, Point p2)
        {
            return GetLineFromTwoPoints(p1.X, p1.Y, p2.X, p2.Y);
        }

        public bool Contains(Point p)
        {
            // Compares only the y value at p.X, so the tolerance is measured vertically, not as a
            // distance from the line.
            return Math.Abs(p.Y - GetY(p.X)) < DefaultTolerance;
        }

        [Obsolete]
        public Line GetPerpendicularAtPoint(Point p)
        {
            var l = new Line { Angle = Angle + Math.PI / 2 };
            l.B = p.Y - Math.Tan(l.Angle) * p.X;

            return l;
        }

        public override string ToString()
        {
            return "{Line} Angle:" + Angle + " B: " + B;
        }

        public bool IsParallel(Line l2)
        {
            return Math.Abs(Angle - l2.Angle) < DefaultTolerance;
        }

        public Point? Intersect(Line l2)
        {
            if (IsParallel(l2)) return null;

            var res = new Point();
            // Equating tan(A)·x + B with tan(A2)·x + B2 gives this x; for y = x and y = -x + 2 it
            // is (2 - 0) / (1 - (-1)) = 1, and then y = 1.
            res.X = (l2.B - B) / (Math.Tan(Angle) - Math.Tan(l2.Angle));
            res.Y = GetY(res.X);

            return res;
        }

        public Line GetParallelAtPoint(Point p)
        {
            var l = new Line { Angle = Angle };
            // Keeps the angle and solves B from the point, so the new line passes through p.
            l.B = p.Y - Math.Tan(l.Angle) * p.X;

            return l;
        }

        public static double CalculateLengthBetweenTwoPoints(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2));
        }

        public const double _2PI = 2 * Math.PI;
        public const double Pdiv2 = Math.PI / 2;
        public const double Pdiv4 = Math.PI / 4;
        /// <summary>
        /// Backing field for Angle; it only holds values in [0, π) because Angle's setter
        /// normalizes them.
        /// </summary>
        private double _angle;
    }
}
