using System;

namespace LORRIRIA.PropertyGrid
{
    /// <summary>
    /// Format string ("F3") the grid's number editor shows a property's value in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class StringFormatAttribute : Attribute
    {
        public StringFormatAttribute(string format)
        {
            Format = format;
        }

        public string Format { get; private set; }
    }
}
