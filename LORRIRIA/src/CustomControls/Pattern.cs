/*
 * Pairs a pattern's path with its drawing colour. The path is hidden from property grids, and the
 * colour is shown there as "Pattern color".
 */
using System.Windows.Media;

namespace LORRIRIA.CustomControls
{
    public class Pattern
    {
        [System.ComponentModel.Browsable(false)]
        public string Path { get; set; }

        [System.ComponentModel.DisplayName("Pattern color")]
        public Color Color { get; set; }

        public Pattern(string path, Color color)
        {
            Path = path; Color = color;
        }
    }
}
