/*
 * Hands out frozen SolidColorBrush instances shared per ARGB color. Requests by Color, by RGB or
 * by ARGB all become a private value-type key, and the cache maps that key to a weak reference to
 * the brush, so a brush can be collected once no caller holds it. On a lookup whose brush was
 * collected, the stale entry is dropped and a new brush is made and stored; entries for collected
 * brushes otherwise stay until that color is requested again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace LORRIRIA.Helpers
{
    public static class SolidColorBrushCache
    {
        /// <summary>
        /// Dictionary key that compares and hashes on the four ARGB bytes.
        /// </summary>
        private struct Color : IEquatable<Color>
        {
            private readonly byte _a;
            private readonly byte _r;
            private readonly byte _g;
            private readonly byte _b;

            public Color(byte a, byte r, byte g, byte b)
                : this()
            {
                _a = a;
                _r = r;
                _g = g;
                _b = b;
            }

            public Color(System.Windows.Media.Color color)
                : this(color.A, color.R, color.G, color.B)
            {
            }

            public bool Equals(Color other)
            {
                return _a == other._a && _g == other._g 
                    && _r == other._r && _b == other._b;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;
                return obj is Color && Equals((Color)obj);
            }

            public override int GetHashCode()
            {
                // Unchecked lets the multiply by 397 wrap on overflow instead of throwing in a
                // checked build.
                unchecked
                {
                    var hashCode = _a.GetHashCode();
                    hashCode = (hashCode * 397) ^ _g.GetHashCode();
                    hashCode = (hashCode * 397) ^ _r.GetHashCode();
                    hashCode = (hashCode * 397) ^ _b.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// Lets the key be passed straight to the SolidColorBrush constructor when a new brush
            /// is made.
            /// </summary>
            public static implicit operator System.Windows.Media.Color(Color color)
            {
                return System.Windows.Media.Color.FromArgb(color._a,
                                                           color._r,
                                                           color._g,
                                                           color._b);
            }
        }


        /// <summary>
        /// Weak references mean the cache itself never keeps a brush alive.
        /// </summary>
        private static readonly Dictionary<Color, WeakReference> ColorToBrush
             = new Dictionary<Color, WeakReference>();

        public static SolidColorBrush GetBrush(System.Windows.Media.Color color)
        {
            return GetBrush(new Color(color));
        }

        public static SolidColorBrush GetBrush(byte r, byte g, byte b)
        {
            // Three-byte colors are treated as fully opaque, alpha 255.
            return GetBrush(new Color(255, r, g, b));
        }

        public static SolidColorBrush GetBrush(byte a, byte r, byte g, byte b)
        {
            return GetBrush(new Color(a, r, g, b));
        }

        private static SolidColorBrush GetBrush(Color color)
        {
            WeakReference reference;
            if (ColorToBrush.TryGetValue(color, out reference))
            {
                // Target is null once the brush has been collected, and the stale entry is removed
                // before a replacement is added.
                var brush = (SolidColorBrush)reference.Target;
                if (brush != null)
                    return brush;
                ColorToBrush.Remove(color);
            }

            {
                var brush = new SolidColorBrush(color);
                // Freezing makes the shared brush read-only, so no caller can change the color
                // others see, and WPF lets frozen objects be used across threads.
                if (!brush.IsFrozen)
                    brush.Freeze();
                ColorToBrush.Add(color, new WeakReference(brush));
                return brush;
            }
        }
    }
}
