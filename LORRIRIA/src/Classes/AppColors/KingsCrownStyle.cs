/*
 * Style for the Kings Crown tool that adds two extra stroke colours, Color2 and Color3, to the
 * filled, font-sized line style. The constructor sets them to Blue and Green. Each one raises
 * PropertyChanged only when its value really changes. The remaining properties forward straight to
 * the base class.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Windows.Media;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Kings Crown Style")]
    public class KingsCrownStyle : FontSizeFilledLineStyle, IFilledLineStyle
    {
        #region Constructors

        public KingsCrownStyle()
        {
            Color2 = Colors.Blue;
            Color3 = Colors.Green;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Pass-through overrides like this keep the value in the base class's storage.
        /// </summary>
        public override Color Color { get => base.Color; set => base.Color = value; }

        [DisplayName("Stroke Color 2")]
        public Color Color2
        {
            get { return _Color2; }
            set
            {
                // Returns early on an equal colour, so setting the same value again raises no
                // PropertyChanged.
                if (value.Equals(_Color2))
                {
                    return;
                }
                _Color2 = value;
                OnPropertyChanged("Color2");
            }
        }

        [DisplayName("Stroke Color 3")]
        public Color Color3
        {
            get { return _Color3; }
            set
            {
                if (value.Equals(_Color3))
                {
                    return;
                }
                _Color3 = value;
                OnPropertyChanged("Color3");
            }
        }

        /// <summary>
        /// Declared without override; reads and writes go to the base class's FillColor.
        /// </summary>
        public Color FillColor { get => base.FillColor; set => base.FillColor = value; }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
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

        #endregion

        #region Methods

        /// <summary>
        /// Only the base settings are applied; Color2 and Color3 keep the values they already hold.
        /// </summary>
        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
        }

        #endregion

        #region  Fields

        private Color _Color2;
        private Color _Color3;

        #endregion
    }
}
