using System;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Range and step of the number editor the grid gives a property. ChartTemplate changes the
    /// range by writing the private field _max of the instance that TypeDescriptor caches, so the
    /// grid reads the limits from that instance each time it builds an editor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NumericUpDownAttribute : Attribute
    {
        private double _min;
        private double _max;
        private double _step;

        public NumericUpDownAttribute(double min, double max, double step)
        {
            _min = min;
            _max = max;
            _step = step;
        }

        public double Minimum
        {
            get { return _min; }
        }

        public double Maximum
        {
            get { return _max; }
        }

        public double Increment
        {
            get { return _step; }
        }
    }
}
