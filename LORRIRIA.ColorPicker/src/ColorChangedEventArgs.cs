using System;
using System.Windows.Media;

namespace LORRIRIA.ColorPicker
{
    /// <summary>
    /// Carries the colour a picker has just taken.
    /// </summary>
    public class ColorChangedEventArgs : EventArgs
    {
        public ColorChangedEventArgs(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }
}
