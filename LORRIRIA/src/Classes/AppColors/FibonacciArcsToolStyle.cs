/*
 * Style settings for the Fibonacci arcs tool, a FibonacciToolStyle whose levels are kept as
 * FiboArcLevels and whose Extended option is hidden from the property editor. The constructor sets
 * five default levels. ApplyOldSettings applies the base settings first, then takes the levels
 * from a FibonacciArcsToolSettings object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Fibonacci Arcs Style")]
    public class FibonacciArcsToolStyle : FibonacciToolStyle
    {
        /// <summary>
        /// As an auto-property override this keeps its own storage, so reads and writes here never
        /// reach the base implementation.
        /// </summary>
        [Browsable(false)]
        public override bool Extended { get; set; }

        [Category("Levels")]
        public override FiboLevels Levels
        {
            // The setter below wraps every value in a FiboArcLevels, and this cast relies on base
            // storage holding that wrapper type.
            get => (FiboArcLevels) base.Levels;
            set => base.Levels = new FiboArcLevels(value);
        }

        public FibonacciArcsToolStyle()
        {
            // Goes through the overridden setter, so the five enabled levels (0, 0.382, 0.5,
            // 0.618, 1) end up wrapped in a FiboArcLevels.
            Levels = new FiboLevels
            {
                Levels = new List<FiboLevels.Level>
                {
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 12, 12, 12), Value = 0},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 80), Value = 0.382},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 240), Value = 0.5},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 0, 176, 240), Value = 0.618},
                    new FiboLevels.Level {IsUsed = true, Color = System.Windows.Media.Color.FromArgb(255, 255, 0, 0), Value = 1},
                }
            };
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            if (oldSet is FibonacciArcsToolSettings)
            {
                Levels = ((FibonacciArcsToolSettings) oldSet).Levels;
            }
        }
    }

    [Serializable]
    public class FiboArcLevels : FiboLevels
    {
        public FiboArcLevels()
        {
        }

        /// <summary>
        /// Takes the Levels list of the given object; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public FiboArcLevels(FiboLevels fiboLevels)
        {
            Levels = fiboLevels.Levels;
        }
    }
}
