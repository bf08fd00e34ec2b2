/*
 * Style settings for the Fibonacci expansion tool; it only gives FibonacciToolStyle a default set
 * of levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Fibonacci Expansion Style")]
    public class FibonacciExpansionToolStyle : FibonacciToolStyle
    {
        public FibonacciExpansionToolStyle()
        {
            // Four enabled levels, kept in this order rather than sorted by value: 1, 0.618, 0 and
            // 1.618. The 1 and 0 levels share a colour.
            Levels = new FiboLevels
            {
                Levels = new List<FiboLevels.Level>
                {
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 1},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80), Value = 0.618},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 0},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 1.618},
                }
            };
        }
    }
}
