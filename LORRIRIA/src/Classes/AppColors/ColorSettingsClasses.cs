/*
 * Defines the style-setting objects that a property grid edits for chart drawing tools: text
 * labels, candlesticks, Fibonacci tools, ABCD tools, pitchforks, trend lines, pivot lines and
 * support/resistance lines. Classes derive from shared style bases. Many re-expose inherited
 * members as overrides that only forward to the base, either to attach their own display
 * attributes or just to surface the member. Others add fields whose setters compare against the
 * stored value and call OnPropertyChanged only when it really changes. Constructors set defaults,
 * some through the setters, which can raise notifications, and some by writing fields directly,
 * which raises none. ApplyOldSettings overrides run the base copy first and then carry extra
 * values from an older settings class into its newer counterpart.
 */
using System;
using System.ComponentModel;
using ModulusFE;
using System.Collections.Generic;
using LORRIRIA.PropertyGrid;
using System.Windows.Media;
using LORRIRIA.Custom_Controls;

namespace LORRIRIA.Classes.AppColors
{
    #region Label Style

    /// <summary>
    /// Reuses the inherited Thickness value as the text's font size, so the stored number lives in
    /// the same field a line style would use for stroke width; the property grid shows it labelled
    /// Font Size.
    /// </summary>
    [Serializable]
    [DisplayName("Style")]
    public class TextStyle : BaseStyleSetting
    {
        /// <summary>
        /// A forwarding override whose only job is to attach the Color display name; the value
        /// itself is held by the base property.
        /// </summary>
        [DisplayName("Color")]
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        /// <summary>
        /// Nothing in this setter checks the NumericUpDown arguments, so code can assign any uint
        /// here.
        /// </summary>
        [NumericUpDown(1, 100, 1)]
        [DisplayName("Font Size")]
        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        /// <summary>
        /// Runs after the base constructor, and the assignment goes through the override to
        /// base.Thickness, so a new label style starts at 20 whatever the base default was.
        /// </summary>
        public TextStyle()
        {
            Thickness = 20;
        }
    }

    #endregion

    #region Bearish Candlestick Style

    /// <summary>
    /// Differs from the bullish variant only in the colour and the Type tag set in its constructor;
    /// everything else comes from CandlestickStyle.
    /// </summary>
    [Serializable]
    [DisplayName("Bearish Candlestick Style")]
    public class BearishCandlestickStyle : CandlestickStyle
    {
        public BearishCandlestickStyle()
        {
            // These assignments run after the CandlestickStyle constructor, so they replace any
            // colour and type it set.
            Color = Colors.Red;
            Type = CandleStickColorType.Bearish;
        }
    }

    #endregion

    #region Bullish Candlestick Style

    [Serializable]
    [DisplayName("Bullish Candlestick Style")]
    public class BullishCandlestickStyle : CandlestickStyle
    {
        public BullishCandlestickStyle()
        {
            Color = Colors.Green;
            Type = CandleStickColorType.Bullish;
        }
    }

    #endregion

    #region Fibo Tool

    /// <summary>
    /// Fibonacci retracement settings: the inherited line look plus an Extended flag and a levels
    /// collection.
    /// </summary>
    [Serializable]
    public class FibonacciToolSettings : FontSizeLineStyle
    {
        private bool _Extended;

        /// <summary>
        /// These overrides only forward to the base and add no attributes, so storage and any
        /// notification stay in FontSizeLineStyle.
        /// </summary>
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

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

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Extended")]
        public virtual bool Extended
        {
            get { return _Extended; }
            set
            {
                // Returning early on an equal value means repeated assignments raise no change
                // notification; the constructor's false onto the default false is one such case.
                if (value.Equals(_Extended))
                    return;
                _Extended = value;
                OnPropertyChanged("Extended");
            }
        }

        /// <summary>
        /// Levels is an auto-property, so replacing the whole collection raises no
        /// OnPropertyChanged; only the Extended setter notifies.
        /// </summary>
        [AggregateObject]
        [Category("Levels")]
        public virtual FiboLevels Levels { get; set; }

        public FibonacciToolSettings()
        {
            // Each instance starts from FiboLevels.CreateDefault(); Extended = false matches the
            // field default and so returns early.
            Levels = FiboLevels.CreateDefault();
            Extended = false;
        }
    }

    /// <summary>
    /// Same shape as FibonacciToolSettings, but Levels is typed to LORRIRIAFiboLevels and is not
    /// virtual, so subclasses cannot override it.
    /// </summary>
    [Serializable]
    public class LORRIRIAFibonacciToolSettings : FontSizeLineStyle
    {
        private bool _Extended;

        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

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

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Extended")]
        public virtual bool Extended
        {
            get { return _Extended; }
            set
            {
                if (value.Equals(_Extended))
                    return;
                _Extended = value;
                OnPropertyChanged("Extended");
            }
        }

        [AggregateObject]
        [Category("Levels")]
        public LORRIRIAFiboLevels Levels { get; set; }

        public LORRIRIAFibonacciToolSettings()
        {
            Levels = LORRIRIAFiboLevels.CreateDefault();
            Extended = false;
        }
    }

    #endregion

    #region Fibo Arcs Style

    /// <summary>
    /// Arc variant of the Fibonacci style: it takes Extended out of the grid and converts each
    /// levels collection assigned through its Levels property into a FiboArcLevels.
    /// </summary>
    [Serializable]
    public class FibonacciArcsToolSettings : FibonacciToolStyle
    {
        /// <summary>
        /// An auto-property override keeps its own value and never calls the base accessor, so
        /// setting Extended here does not reach FibonacciToolStyle's implementation;
        /// Browsable(false) also removes it from the grid.
        /// </summary>
        [Browsable(false)]
        public override bool Extended { get; set; }

        [Category("Levels")]
        public override FiboLevels Levels
        {
            // The cast relies on base.Levels holding a FiboArcLevels, which the setter below
            // ensures for assignments made through this property.
            get { return (FiboArcLevels) base.Levels; }
            // Wraps the incoming collection in a new FiboArcLevels instead of storing it, so the
            // caller's object and the stored one are separate instances; the plain FiboLevels
            // built in the constructor is stored this way.
            set { base.Levels = new FiboArcLevels(value); }
        }

        public FibonacciArcsToolSettings()
        {
            // Five levels, all enabled and fully opaque: 0, 0.382, 0.5, 0.618 and 1.0, with 0.5
            // and 0.618 sharing one colour; because the assignment goes through the setter, the
            // list ends up inside a FiboArcLevels.
            Levels = new FiboLevels
            {
                Levels = new List<FiboLevels.Level>
                {
                    new FiboLevels.Level {IsUsed = true, Color = Color.FromArgb(255, 0x0C, 0x0C, 0x0C), Value = 0},
                    new FiboLevels.Level {IsUsed = true, Color = Color.FromArgb(255, 0x00, 0xB0, 0x50), Value = 0.382},
                    new FiboLevels.Level {IsUsed = true, Color = Color.FromArgb(255, 0x00, 0xB0, 0xF0), Value = 0.500},
                    new FiboLevels.Level {IsUsed = true, Color = Color.FromArgb(255, 0x00, 0xB0, 0xF0), Value = 0.618},
                    new FiboLevels.Level {IsUsed = true, Color = Color.FromArgb(255, 0xFF, 0x00, 0x00), Value = 1.000}
                }
            };
        }
    }

    #endregion

    #region ABCD Down Tool Settings

    /// <summary>
    /// Stroke settings for the ABCD tool with separate colours for up and down legs;
    /// ABCDToolsStyle.ApplyOldSettings reads DownColor from an instance of this class.
    /// </summary>
    [Serializable]
    public class ABCDToolsLineStudy : FontSizeLineStyle
    {
        private Color _DownColor;

        public ABCDToolsLineStudy()
        {
            // These run after the FontSizeLineStyle constructor and overwrite its defaults: green
            // up, red down, width 3, font 20, solid, opacity 1, the same values ABCDToolsStyle
            // sets.
            Color = Colors.Green;
            DownColor = Colors.Red;
            Thickness = 3;
            FontSize = 20;
            Pattern = LinePattern.Solid;
            Opacity = 1;
        }

        [DisplayName("Up Stroke Color")]
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        [DisplayName("Down Stroke Color")]
        public Color DownColor
        {
            get { return _DownColor; }
            set
            {
                // Only real changes raise DownColor notifications; the constructor's Red differs
                // from the unset field, so that assignment does notify.
                if (value.Equals(_DownColor))
                    return;
                _DownColor = value;
                OnPropertyChanged("DownColor");
            }
        }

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

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }
    }

    #endregion

    #region Trend Line Style

    /// <summary>
    /// Adds nothing to ExtendedLineStyle; the empty constructor leaves every default to the base.
    /// </summary>
    [Serializable]
    public class TrendLineLineStudy : ExtendedLineStyle
    {
        public TrendLineLineStudy()
        {
        }
    }

    #endregion

    #region Andrews Pitchfork

    /// <summary>
    /// Older pitchfork settings class; AndrewsPitchforkStyle.ApplyOldSettings copies its Levels
    /// when migrating.
    /// </summary>
    [Serializable]
    public class AndrewsPitchforkSettings : LineStyle
    {
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [AggregateObject]
        [Category("Levels")]
        public virtual AndrewPLevels Levels { get; set; }

        public AndrewsPitchforkSettings()
        {
            // Default levels are 1.0 and 0.5 from AndrewPLevels.CreateDefault, and opacity is set
            // to 0.5 after the base constructor has run.
            Levels = AndrewPLevels.CreateDefault();
            Opacity = 0.5;
        }
    }

    #endregion

    #region TrendAngle Line 

    /// <summary>
    /// Trend-angle line settings; Extended is declared here rather than inherited, and it is not
    /// virtual.
    /// </summary>
    [Serializable]
    public class TrendAngleLinestyle : FontSizeLineStyle
    {
        private bool _extended;

        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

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

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Extended")]
        public bool Extended
        {
            get { return _extended; }
            set
            {
                if (value.Equals(_extended))
                    return;
                _extended = value;
                OnPropertyChanged("Extended");
            }
        }

        public TrendAngleLinestyle()
        {
            // Extended already defaults to false, so this assignment returns early and raises no
            // notification.
            Extended = false;
        }
    }

    #endregion

    #region Auto Sup/Res lines Style

    /// <summary>
    /// Older support/resistance settings that hold only a line count; AutoSupportLineStyle and
    /// AutoResistanceLineStyle read LinesNumber from it in ApplyOldSettings.
    /// </summary>
    [Serializable]
    public class AutoSupportResistanceLinesLineStyle : FontSizeShowPriceLineStyle
    {
        /// <summary>
        /// Starts at 1 through the initializer; the setter applies no range check.
        /// </summary>
        private int _LinesNumber = 1;

        [DisplayName("Number of Support Lines")]
        public int LinesNumber
        {
            get { return _LinesNumber; }
            set
            {
                if (value.Equals(_LinesNumber))
                    return;
                _LinesNumber = value;
                OnPropertyChanged("LinesNumber");
            }
        }
    }

    #endregion

    #region Auto ABCD Tool Down Settings

    /// <summary>
    /// Settings for the automatic ABCD tool, adding font size, up and down fill colours, fill
    /// opacity and Fibonacci levels to LineStyle.
    /// </summary>
    [Serializable]
    [DisplayName("Auto ABCD Down Tool Settings")]
    public class AppAutoABCDToolSettings : LineStyle
    {
        protected int _fontSize;
        protected Color _fillUpColor;
        protected Color _fillDownColor;
        protected double _fillOpacity;

        public AppAutoABCDToolSettings()
        {
            // The constructor writes the backing fields directly, so none of these defaults raises
            // OnPropertyChanged: font 12, both fill colours yellow, fill opacity 0.3.
            Levels = LORRIRIAFiboLevels.CreateDefault();
            _fontSize = 12;
            _fillUpColor = Colors.Yellow;
            _fillDownColor = Colors.Yellow;
            _fillOpacity = 0.3;
        }

        /// <summary>
        /// The setter does not enforce the NumericUpDown arguments, so code can store any int,
        /// including zero or negatives.
        /// </summary>
        [NumericUpDown(10, 100, 1)]
        [DisplayName("Font Size")]
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value.Equals(_fontSize))
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        [DisplayName("Up fill color")]
        public Color FillUpColor
        {
            get { return _fillUpColor; }
            set
            {
                if (value.Equals(_fillUpColor))
                {
                    return;
                }
                _fillUpColor = value;
                OnPropertyChanged("FillUpColor");
            }
        }

        [DisplayName("Down fill color")]
        public Color FillDownColor
        {
            get { return _fillDownColor; }
            set
            {
                if (value.Equals(_fillDownColor))
                {
                    return;
                }
                _fillDownColor = value;
                OnPropertyChanged("FillDownColor");
            }
        }

        /// <summary>
        /// Edited through OpacityPropertyEditor; the setter accepts any double, and because
        /// double.Equals treats NaN as equal to NaN, assigning NaN a second time raises nothing.
        /// </summary>
        [DisplayName("Fill opacity")]
        [CustomEditor(typeof (OpacityPropertyEditor))]
        public double FillOpacity
        {
            get { return _fillOpacity; }
            set
            {
                if (value.Equals(_fillOpacity))
                {
                    return;
                }
                _fillOpacity = value;
                OnPropertyChanged("FillOpacity");
            }
        }

        /// <summary>
        /// Auto-property: replacing the levels raises no notification, unlike the four properties
        /// above.
        /// </summary>
        [AggregateObject]
        [Category("Levels")]
        public LORRIRIAFiboLevels Levels { get; set; }
    }

    #endregion

    #region Font Size Fibonacci Tool

    /// <summary>
    /// Adds a FontSize to FibonacciToolStyle; the constructor writes the default 14 straight to the
    /// field, so construction fires no FontSize notification.
    /// </summary>
    [Serializable]
    [DisplayName("Style")]
    public class FontSizeFiboToolSettings : FibonacciToolStyle
    {
        private int _fontSize;

        public FontSizeFiboToolSettings()
        {
            _fontSize = 14;
        }

        [NumericUpDown(10, 100, 1)]
        [DisplayName("Font Size")]
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value.Equals(_fontSize))
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }
    }

    #endregion

    #region ABCD Tools

    /// <summary>
    /// Inherits TextStyle unchanged, so an ABCD label starts with the font size of 20 set in
    /// TextStyle's constructor.
    /// </summary>
    [Serializable]
    [DisplayName("ABCD Label Style")]
    public class ABCDLabelStyle : TextStyle
    {
        public ABCDLabelStyle()
        {
        }
    }

    /// <summary>
    /// Current ABCD style; its defaults match ABCDToolsLineStudy, so a migrated instance differs
    /// only in what ApplyOldSettings copies.
    /// </summary>
    [Serializable]
    [DisplayName("LORRIRIA ABCD Tool Style")]
    public class ABCDToolsStyle : FontSizeLineStyle
    {
        private Color _DownColor;

        public ABCDToolsStyle()
        {
            Color = Colors.Green;
            DownColor = Colors.Red;
            Thickness = 3;
            FontSize = 20;
            Pattern = LinePattern.Solid;
            Opacity = 1;
        }

        [DisplayName("Up Stroke Color")]
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        [DisplayName("Down Stroke Color")]
        public Color DownColor
        {
            get { return _DownColor; }
            set
            {
                if (value.Equals(_DownColor))
                    return;
                _DownColor = value;
                OnPropertyChanged("DownColor");
            }
        }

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

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            // The base copy runs first, and DownColor, which the base does not handle, is filled
            // in afterwards; if oldSet is null or of another type, the is test fails and DownColor
            // keeps the constructor's Red.
            base.ApplyOldSettings(oldSet);
            if (oldSet is ABCDToolsLineStudy)
                DownColor = (oldSet as ABCDToolsLineStudy).DownColor;
        }
    }

    #endregion

    #region Andrews Pitchfork style

    /// <summary>
    /// Current pitchfork style; its constructor sets the same defaults as AndrewsPitchforkSettings.
    /// </summary>
    [Serializable]
    [DisplayName("Andrews Pitchfork Style")]
    public class AndrewsPitchforkStyle : LineStyle
    {
        public AndrewsPitchforkStyle()
        {
            Levels = AndrewPLevels.CreateDefault();
            Opacity = 0.5;
        }

        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [AggregateObject]
        [Category("Levels")]
        public virtual AndrewPLevels Levels { get; set; }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // A legacy AndrewsPitchforkSettings hands over its Levels object by reference, so both
            // settings then share one AndrewPLevels instance and edits to either one's levels show
            // in the other.
            if (oldSet is AndrewsPitchforkSettings)
                Levels = ((AndrewsPitchforkSettings)oldSet).Levels;
        }
    }

    /// <summary>
    /// Pitchfork levels reuse the FiboLevels level list; CreateDefault builds a new instance on
    /// each call, so callers do not share a default object.
    /// </summary>
    [Serializable]
    [DisplayName("Style")]
    public class AndrewPLevels : FiboLevels
    {
        public static AndrewPLevels CreateDefault()
        {
            // Two enabled, fully opaque levels: 1.0 first, then 0.5.
            return new AndrewPLevels
            {
                Levels = new List<Level>
				{
					new Level {IsUsed = true, Color = Color.FromRgb(102, 102, 194), Value = 1.0},
					new Level {IsUsed = true, Color = Color.FromRgb(102, 195, 102), Value = 0.5}
				}
            };
        }
    }

    #endregion

    #region Fibo Tool Style

    /// <summary>
    /// The down and up variants set identical defaults in their constructors and carry the same
    /// display name; they differ only by type.
    /// </summary>
    [Serializable]
    [DisplayName("Smart Fibonacci Style")]
    public class AppAutoABCDDownToolStyle : AppAutoABCDToolStyle
    {
        public AppAutoABCDDownToolStyle()
        {
            // Sets both fill pairs, with FillUp and FillDown yellow and green and AutoDownFillUp
            // and AutoDownFillDown red and yellow, then replaces Levels with
            // LORRIRIAFiboLevels.CreateDefault().
            Color = Colors.Red;
            Thickness = 1;
            Opacity = 1;
            FontSize = 20;
            Pattern = LinePattern.Solid;
            Levels = LORRIRIAFiboLevels.CreateDefault();
            FillUpColor = Colors.Yellow;
            FillDownColor = Colors.Green;
            AutoDownFillUpColor = Colors.Red;
            AutoDownFillDownColor = Colors.Yellow;
        }
    }

    [Serializable]
    [DisplayName("Smart Fibonacci Style")]
    public class AppAutoABCDUpToolStyle : AppAutoABCDToolStyle
    {
        public AppAutoABCDUpToolStyle()
        {
            Color = Colors.Red;
            Thickness = 1;
            Opacity = 1;
            FontSize = 20;
            Pattern = LinePattern.Solid;
            Levels = LORRIRIAFiboLevels.CreateDefault();
            FillUpColor = Colors.Yellow;
            FillDownColor = Colors.Green;
            AutoDownFillUpColor = Colors.Red;
            AutoDownFillDownColor = Colors.Yellow;
        }
    }

    #endregion

    #region Auto Pivot Line Style

    /// <summary>
    /// Pivot line settings that add a line count, a minimum deviation and the S1–R1 pivot toggle to
    /// font size and price display.
    /// </summary>
    [Serializable]
    [DisplayName("Smart Pivot Line Style")]
    public class AutoPivotLineStyle : FontSizeShowPriceLineStyle
    {
        private int _MinimumDeviation;
        private int _LinesNumber = 1;
        private bool _showBetweenS1R1;

        public AutoPivotLineStyle()
        {
            // Of the three properties declared here, only LinesNumber = 1 matches its current
            // field value and returns early; ShowBetweenS1R1 (false to true) and MinimumDeviation
            // (0 to 5) each raise a notification.
            ShowPrice = true;
            ShowBetweenS1R1 = true;
            MinimumDeviation = 5;
            LinesNumber = 1;
        }

        /// <summary>
        /// The editor attribute does not bind the setter, so values outside it are stored as given.
        /// </summary>
        [NumericUpDown(1, 5, 1)]
        [DisplayName("Number of Pivot Lines")]
        public int LinesNumber
        {
            get { return _LinesNumber; }
            set
            {
                if (value.Equals(_LinesNumber))
                    return;
                _LinesNumber = value;
                OnPropertyChanged("LinesNumber");
            }
        }

        /// <summary>
        /// Line will appear only if deviated from existing
        /// </summary>
        [NumericUpDown(0, 100000000, 1)]
        [DisplayName("Minimum deviation (bars)")]
        public int MinimumDeviation
        {
            get { return _MinimumDeviation; }
            set
            {
                if (value.Equals(_MinimumDeviation))
                    return;
                _MinimumDeviation = value;
                OnPropertyChanged("MinimumDeviation");
            }
        }

        [DisplayName("Show Pivot between S1 and R1")]
        public bool ShowBetweenS1R1
        {
            get { return _showBetweenS1R1; }
            set
            {
                if (value.Equals(_showBetweenS1R1))
                    return;
                _showBetweenS1R1 = value;
                OnPropertyChanged("ShowBetweenS1R1");
            }
        }
    }

    #endregion

    #region Auto Res line Style

    /// <summary>
    /// Resistance settings built on the support style; this class declares its own LinesNumber and
    /// MinimumDeviation fields, with the count initialised to 5.
    /// </summary>
    [Serializable]
    [DisplayName("Smart Resistance Line Style")]
    public class AutoResistanceLineStyle : AutoSupportLineStyle
    {
        /// <summary>
        /// The AutoSupportLineStyle constructor runs first and sets the inherited count to 5 and
        /// Extended to false; this constructor adds nothing.
        /// </summary>
        public AutoResistanceLineStyle()
        {
        }

        private int _MinimumDeviation;
        private int _LinesNumber = 5;

        [NumericUpDown(1, 5, 1)]
        [DisplayName("Number of Resistance Lines")]
        public int LinesNumber
        {
            get { return _LinesNumber; }
            set
            {
                if (value.Equals(_LinesNumber))
                    return;
                _LinesNumber = value;
                OnPropertyChanged("LinesNumber");
            }
        }

        /// <summary>
        /// Line will appear only if deviated from existing
        /// </summary>
        [NumericUpDown(0, 100000000, 1)]
        [DisplayName("Minimum deviation (pips)")]
        public int MinimumDeviation
        {
            get { return _MinimumDeviation; }
            set
            {
                if (value.Equals(_MinimumDeviation))
                    return;
                _MinimumDeviation = value;
                OnPropertyChanged("MinimumDeviation");
            }
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            // The base override copies the old count into the inherited LinesNumber, and the next
            // line copies it into this class's own LinesNumber, so an old count of 2 ends as 2 in
            // both.
            base.ApplyOldSettings(oldSet);
            if (oldSet is AutoSupportResistanceLinesLineStyle)
                LinesNumber = (oldSet as AutoSupportResistanceLinesLineStyle).LinesNumber;
        }
    }

    #endregion

    #region Auto Sup Line Style

    /// <summary>
    /// Support line settings with a line count, a minimum deviation in pips and an Extended flag.
    /// </summary>
    [Serializable]
    [DisplayName("Smart Support Line Style")]
    public class AutoSupportLineStyle : FontSizeShowPriceLineStyle
    {
        private int _MinimumDeviation;
        private int _LinesNumber = 1;
        /// <summary>
        /// The initializer sets true, but the constructor then assigns false, so a new instance
        /// ends with Extended false after raising one Extended notification.
        /// </summary>
        private bool _extended = true;

        [NumericUpDown(1, 5, 1)]
        [DisplayName("Number of Support Lines")]
        public int LinesNumber
        {
            get { return _LinesNumber; }
            set
            {
                if (value.Equals(_LinesNumber))
                    return;
                _LinesNumber = value;
                OnPropertyChanged("LinesNumber");
            }
        }

        /// <summary>
        /// Line will appear only if deviated from existing
        /// </summary>
        [NumericUpDown(0, 100000000, 1)]
        [DisplayName("Minimum deviation (pips)")]
        public int MinimumDeviation
        {
            get { return _MinimumDeviation; }
            set
            {
                if (value.Equals(_MinimumDeviation))
                    return;
                _MinimumDeviation = value;
                OnPropertyChanged("MinimumDeviation");
            }
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // A legacy AutoSupportResistanceLinesLineStyle supplies its count and overwrites the
            // constructor's 5, so its default of 1 yields 1; null or another type leaves this
            // count as it was.
            if (oldSet is AutoSupportResistanceLinesLineStyle)
                LinesNumber = (oldSet as AutoSupportResistanceLinesLineStyle).LinesNumber;
        }

        [DisplayName("Extended")]
        public bool Extended
        {
            get { return _extended; }
            set
            {
                if (value.Equals(_extended))
                    return;
                _extended = value;
                OnPropertyChanged("Extended");
            }
        }


        public AutoSupportLineStyle()
        {
            Extended = false;
            // LinesNumber moves from the initializer's 1 to 5 here, which raises one LinesNumber
            // notification.
            LinesNumber = 5;
        }
    }

    #endregion

    #region Auto Trend Down Style

    /// <summary>
    /// Satisfies IFontSizeLineStyle with its own FontSize instead of deriving from
    /// FontSizeLineStyle; the code is identical to AutoTrendUpStyle apart from the display name.
    /// </summary>
    [Serializable]
    [DisplayName("Auto Trend Down Style")]
    public class AutoTrendDownStyle : ExtendedLineStyle, IFontSizeLineStyle
    {
        private int _fontSize;

        [NumericUpDown(10, 100, 1)]
        [DisplayName("Font Size")]
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value.Equals(_fontSize))
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public AutoTrendDownStyle()
        {
            // Going from the field's 0 to 12 passes the equality check, so construction raises one
            // FontSize notification.
            FontSize = 12;
        }
    }

    #endregion

    #region Auto Trend Up Style

    /// <summary>
    /// Same implementation as AutoTrendDownStyle, with FontSize defaulting to 12.
    /// </summary>
    [Serializable]
    [DisplayName("Smart Trend Style")]
    public class AutoTrendUpStyle : ExtendedLineStyle, IFontSizeLineStyle
    {
        private int _fontSize;

        [NumericUpDown(10, 100, 1)]
        [DisplayName("Font Size")]
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value.Equals(_fontSize))
                {
                    return;
                }
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public AutoTrendUpStyle()
        {
            FontSize = 12;
        }
    }

    #endregion

    #region Buy Label Style

    /// <summary>
    /// Adds nothing to ArtToolStyle; only the display name sets it apart from
    /// DownLabelArtToolStyle.
    /// </summary>
    [Serializable]
    [DisplayName("Buy Label Style")]
    public class BuyLabelArtToolStyle : ArtToolStyle
    {
        public BuyLabelArtToolStyle()
        {
        }
    }

    #endregion

    #region Circle Style

    /// <summary>
    /// Adds nothing to FilledLineStyle, so the fill and line defaults all come from the base.
    /// </summary>
    [Serializable]
    [DisplayName("Circle Style")]
    public class CircleStyle : FilledLineStyle
    {
        public CircleStyle()
        {
        }
    }

    #endregion

    #region Down Label Style

    [Serializable]
    [DisplayName("Down Label Style")]
    public class DownLabelArtToolStyle : ArtToolStyle
    {
        public DownLabelArtToolStyle()
        {
        }
    }

    #endregion

    #region Elliott Wave Style

    /// <summary>
    /// Elliott wave labels use FontSizeLineStyle as it is, with the base defaults.
    /// </summary>
    [Serializable]
    [DisplayName("Elliott Wave Style Style")]
    public class ElliottWaveStyle : FontSizeLineStyle
    {
        public ElliottWaveStyle()
        {
        }
    }

    #endregion
}
