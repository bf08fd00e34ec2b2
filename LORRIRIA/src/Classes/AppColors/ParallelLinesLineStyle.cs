/*
 * Parallel line style whose overrides all forward to ExtendedLineStyle, so colour, thickness,
 * pattern, opacity and Extended live in the base class. The constructor only turns Extended off.
 */
using System;
using System.Xml.Serialization;
using LORRIRIA.Classes.AppColors;
using System.ComponentModel;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Parallel Line Style")]
    public class ParallelLinesLineStyle : ExtendedLineStyle
    {
        private bool _extended;

        public override System.Windows.Media.Color Color { get => base.Color; set => base.Color = value; }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override ModulusFE.LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        /// <summary>
        /// Reads and writes the base class's Extended value.
        /// </summary>
        public override bool Extended
        {
            get { return base.Extended; }
            set { base.Extended = value; }
        }

        public ParallelLinesLineStyle()
        {
            Extended = false;
        }

        /// <summary>
        /// Nothing beyond the base settings is restored, so Extended keeps its value unless the
        /// base method sets it.
        /// </summary>
        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
        }
    }
}
