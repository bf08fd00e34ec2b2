/*
 * Style settings for the Fibonacci retracements tool; it only gives FibonacciToolStyle a default
 * set of levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Fibonacci Retracements Style")]
    public class FibonacciRetracementsToolStyle : FibonacciToolStyle
    {
        public FibonacciRetracementsToolStyle()
        {
            // Seven enabled levels in ascending order: 0, 0.382, 0.5, 0.618, 0.786, 0.86 and 1.
            // The 0.618, 0.786 and 0.86 levels share one colour, as do 0 and 1.
            Levels = new FiboLevels
            {
                Levels = new List<FiboLevels.Level>
                {
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 0},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80), Value = 0.382},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 240), Value = 0.5},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 0.618},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 0.786},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 0.86},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 1},
                }
            };
        }
    }
}
