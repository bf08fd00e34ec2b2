/*
 * XAML markup extension that converts the SVG at Source into a DrawingImage via SharpVectors'
 * SvgImageExtension and keeps it in a static per-Source cache.
 */
using System.Collections.Generic;
using SharpVectors.Converters;
using System.Windows.Markup;
using System;
using System.Windows.Media;

namespace LORRIRIA.Chart
{
    public class CachedDrawingImageFromSvg : MarkupExtension
    {
        private static readonly Dictionary<string, DrawingImage> Cache =
            new Dictionary<string, DrawingImage>();

        public CachedDrawingImageFromSvg()
        {
        }

        public string Source { get; set; }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            DrawingImage tmpl;
            // Hits return the same shared instance; serviceProvider is only used on the first
            // request for a Source.
            if (Cache.TryGetValue(Source, out tmpl))
                return tmpl;
            tmpl = (DrawingImage)new SvgImageExtension(Source)
                       .ProvideValue(serviceProvider);

            Cache.Add(Source, tmpl);

            return tmpl;
        }
    }
}
