/*
 * Small optional interfaces a line style can implement to expose a fill color, price display,
 * extension or font size, each combinable independently.
 */
using System.Windows.Media;

namespace LORRIRIA.Classes.AppColors
{
    public interface IFilledLineStyle
    {
        Color FillColor { get; set; }
    }

    public interface IShowPriceLineStyle
    {
        bool ShowPrice { get; set; }
    }

    public interface IExtendedLineStyle
    {
        bool Extended { get; set; }
    }

    public interface IFontSizeLineStyle
    {
        int FontSize { get; set; }
    }
}
