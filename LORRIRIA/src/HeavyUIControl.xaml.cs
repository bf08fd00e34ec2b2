/*
 * Draws 100 tiny squares along a diagonal of a canvas, each filled from a shared list of random
 * colours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace LORRIRIA
{
    /// <summary>
    /// Interaction logic for HeavyUIControl.xaml
    /// </summary>
    public partial class HeavyUIControl : UserControl
    {
        public static List<Brush> Brushes;
        /// <summary>
        /// The static constructor runs once, so every instance uses the same 100 colours. Next(255)
        /// gives 0 to 254 for each channel.
        /// </summary>
        static HeavyUIControl()
        {
            Brushes = new List<Brush>();
            var rnd = new Random();
            for (int i = 0; i < 100; i++)
            {   
                Brushes.Add(new SolidColorBrush(Color.FromRgb((byte)rnd.Next(255), (byte)rnd.Next(255), (byte)rnd.Next(255))));
            }
            
        }
        public HeavyUIControl()
        {
            InitializeComponent();
            // Each square is indexed by i into Brushes, so the list must hold at least 100
            // entries.
            for (int i = 0; i < 100; i++)
            {
                var rect = new Rectangle
                               {
                                   Width = 2,
                                   Height = 2,
                                   Fill = Brushes[i]

                               };
                // Square i is placed at (1 + 2i, 1 + 2i), so i = 3 lands at (7, 7) and the 2-pixel
                // squares touch corner to corner.
                Canvas.SetLeft(rect, 1 + 2 * i);
                Canvas.SetTop(rect, 1 + 2 * i);
                this.MainCanvas.Children.Add(rect);
            }
        }
    }
}
