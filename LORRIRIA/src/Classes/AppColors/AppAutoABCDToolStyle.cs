/*
 * Holds the editable settings of a style whose property grid labels describe up and down Fibonacci
 * fills: a font size, four fill colors, a fill opacity and a set of levels. Each color and opacity
 * setter stores a changed value and calls OnPropertyChanged with the property name. An equal value
 * returns early with no call. ApplyOldSettings first lets the base chain copy what it knows, then
 * copies this type's values from an AppAutoABCDToolSettings object.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using LORRIRIA.Custom_Controls;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Smart Fibonacci Style")]
    public class AppAutoABCDToolStyle : FontSizeLineStyle
    {
        #region Properties

        /// <summary>
        /// The backing fields are protected, so subclasses can read or write them directly, and
        /// doing so skips the change notification in the setters.
        /// </summary>
        protected Color _fillUpColor;
        protected Color _fillDownColor;
        protected Color _autoDownFillUpColor;
        protected Color _autoDownFillDownColor;
        protected double _fillOpacity;

        /// <summary>
        /// The override attaches its own editor range of 1 to 100 in steps of 1 and its own display
        /// name, while the value still lives in the base FontSize.
        /// </summary>
        [NumericUpDown (1.0, 100.0, 1.0)]
        [DisplayName("Font Size")]
        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
        }

        [DisplayName("Smart Up Fibonacci up fill color")]
        public Color FillUpColor
        {
            get { return _fillUpColor; }
            set
            {
                if (value.Equals(_fillUpColor)) return;
                _fillUpColor = value;
                OnPropertyChanged("FillUpColor");
            }
        }

        [DisplayName("Smart Up Fibonacci down fill color")]
        public Color FillDownColor
        {
            get { return _fillDownColor; }
            set
            {
                if (value.Equals(_fillDownColor)) return;
                _fillDownColor = value;
                OnPropertyChanged("FillDownColor");
            }
        }

        [DisplayName("Smart Down Fibonacci up fill color")]
        public Color AutoDownFillUpColor
        {
            get { return _autoDownFillUpColor; }
            set
            {
                if (value.Equals(_autoDownFillUpColor)) return;
                _autoDownFillUpColor = value;
                OnPropertyChanged("AutoDownFillUpColor");
            }
        }

        [DisplayName("Smart Down Fibonacci down fill color")]
        public Color AutoDownFillDownColor
        {
            get { return _autoDownFillDownColor; }
            set
            {
                if (value.Equals(_autoDownFillDownColor)) return;
                _autoDownFillDownColor = value;
                OnPropertyChanged("AutoDownFillDownColor");
            }
        }

        [DisplayName("Fill opacity")]
        [CustomEditor(typeof(OpacityPropertyEditor))]
        public double FillOpacity
        {
            get { return _fillOpacity; }
            set
            {
                if (value.Equals(_fillOpacity)) return;
                _fillOpacity = value;
                OnPropertyChanged("FillOpacity");
            }
        }

        [AggregateObject]
        [Category("Levels")]
        public LORRIRIAFiboLevels Levels { get; set; }
        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// The base constructor has already set FontSize to 20, and this sets it to 12, so a new
        /// instance ends at 12. The colors and opacity are written to the fields rather than
        /// through the setters, so no OnPropertyChanged call is made for them here; every fill
        /// starts yellow at opacity 0.30.
        /// </summary>
        public AppAutoABCDToolStyle()
        {
            Levels = LORRIRIAFiboLevels.CreateDefault();
            FontSize = 12;
            _fillUpColor = Colors.Yellow;
            _fillDownColor = Colors.Yellow;
            _autoDownFillUpColor = Colors.Yellow;
            _autoDownFillDownColor = Colors.Yellow;
            _fillOpacity = 0.30;
        }
        #endregion

        #region Methods

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // A settings object of any other type gives null here, so only the base chain applies.
            // The two down-variant colors and Levels are not copied and keep their current values.
            var set = oldSet as AppAutoABCDToolSettings;
            if (set != null) 
            {
                FontSize = set.FontSize;
                FillUpColor = set.FillUpColor;
                FillDownColor = set.FillDownColor;
                FillOpacity = set.FillOpacity;
            }
        }

        #endregion
    }
}
