using System.Windows.Controls;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// The chart's loading image. The chart shows it and sets AutoStart while it loads; no
    /// animated GIF is named for it, so it has no frames to play.
    /// </summary>
    public class GifImage : Image
    {
        public bool AutoStart { get; set; }
    }
}
