/*
 * Style settings for the Fibonacci fan tool; it only gives FibonacciToolStyle a default set of
 * levels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Fibonacci Fan Style")]
    public class FibonacciFanToolStyle : FibonacciToolStyle
    {
        public FibonacciFanToolStyle()
        {
            // Five enabled levels at 0, 0.382, 0.5, 0.618 and 1. Unlike the channel default, 0.618
            // takes the colour that level 1 has there, and 0 and 1 share a colour.
            Levels = new FiboLevels
            {
                Levels = new List<FiboLevels.Level>
                {
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 0},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80), Value = 0.382},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 240), Value = 0.5},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 0.618},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 1},
                }
            };
        }

    }
}
