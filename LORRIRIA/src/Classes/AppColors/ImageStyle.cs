/*
 * A style for an image item whose Color and Thickness keep the base storage but are hidden from
 * the property grid.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LORRIRIA.Classes.AppColors
{

    [Serializable, DisplayName("Style")]
    public class ImageStyle : BaseStyleSetting
    {
        [Browsable(false)]
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        [Browsable(false)]
        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }
    }
}
