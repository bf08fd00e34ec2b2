using System;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// A point or a displacement in the plane, with the arithmetic the segment tests need.
    /// </summary>
    public class Vector
    {
        public double X { get; set; }

        public double Y { get; set; }

        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Vector operator -(Vector v, Vector w)
        {
            return new Vector(v.X - w.X, v.Y - w.Y);
        }

        public static Vector operator +(Vector v, Vector w)
        {
            return new Vector(v.X + w.X, v.Y + w.Y);
        }

        /// <summary>
        /// Dot product.
        /// </summary>
        public static double operator *(Vector v, Vector w)
        {
            return v.X * w.X + v.Y * w.Y;
        }

        public static Vector operator *(Vector v, double k)
        {
            return new Vector(v.X * k, v.Y * k);
        }

        /// <summary>
        /// The z part of the cross product: positive when w turns left from this vector.
        /// </summary>
        public double Cross(Vector w)
        {
            return X * w.Y - Y * w.X;
        }

        public bool IsZero(double tolerance)
        {
            return Math.Abs(X) < tolerance && Math.Abs(Y) < tolerance;
        }
    }
}
