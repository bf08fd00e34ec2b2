/*
 * Holds the style of an art tool and records which ModulusFE.ArtToolType it belongs to; color,
 * thickness and the type are hidden from the property grid.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;
using LORRIRIA.Custom_Controls;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Style")]
    public class ArtToolStyle : BaseStyleSetting
    {
        #region Properties

        private ModulusFE.ArtToolType _ArtType;

        /// <summary>
        /// Auto-implemented overrides keep their own storage and do not read or write the base
        /// property's value.
        /// </summary>
        [Browsable(false)]
        public override Color Color
        {
            get;
            set;
        }
        [Browsable(false)]
        public override uint Thickness
        {
            get;
            set;
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [Browsable(false)]
        public ModulusFE.ArtToolType ArtType
        {
            get { return _ArtType; }
            set
            {
                if (value.Equals(_ArtType)) return;
                _ArtType = value;
                OnPropertyChanged("ArtType");
            }
        }
        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Goes through the ArtType setter; with the parameterless constructor, ArtType stays at
        /// the enum's default value.
        /// </summary>
        public ArtToolStyle(ModulusFE.ArtToolType aType)
        {
            ArtType = aType;
        }

        public ArtToolStyle()
        {
        }

        #endregion
    }
}
