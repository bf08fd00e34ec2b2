/*
 * Shows a fixed palette and returns the picked colour through SelectedColor, which starts as the
 * colour that was passed in.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Picks the colour of a workspace tab; Transparent takes the colour off.
    /// </summary>
    public partial class wndSelectColor : Window
    {
        private static readonly List<Color> Palette = new List<Color>
            {
                Colors.Transparent, Colors.Red, Colors.Orange, Colors.Gold, Colors.YellowGreen,
                Colors.Green, Colors.Teal, Colors.DodgerBlue, Colors.Blue, Colors.Purple,
                Colors.HotPink, Colors.Brown, Colors.Gray, Colors.Black, Colors.White
            };

        public wndSelectColor(Color color)
        {
            InitializeComponent();
            lbColors.ItemsSource = Palette;
            // A colour outside the palette selects nothing, but it is still returned if OK is
            // pressed with nothing selected.
            lbColors.SelectedItem = color;
            SelectedColor = color;
        }

        public Color SelectedColor { get; private set; }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The type check skips the unboxing when nothing is selected, so SelectedColor keeps
            // its initial colour.
            if (lbColors.SelectedItem is Color)
                SelectedColor = (Color)lbColors.SelectedItem;
            DialogResult = true;
        }
    }
}
