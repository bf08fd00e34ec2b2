// Stand-in for SharpVectors' SVG markup extension (SharpVectors.Converters), which no package registry
// serves. SharpVectors renders SVG files into WPF drawings; that renderer is not rebuilt here, so every
// SVG source gives an empty drawing image.
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace SharpVectors.Converters
{
    public class SvgImageExtension : MarkupExtension
    {
        public SvgImageExtension(string uriSource)
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DrawingImage(new DrawingGroup());
        }
    }
}
