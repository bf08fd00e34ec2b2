/*
 * Resolves, creates and upgrades the drawing styles the chart uses for each line-study type,
 * art-tool label and candlestick colour, keeping them in lists that are serialized with the
 * object. Each public getter finds a stored entry, passes it through an ApplyNew* method that
 * swaps an outdated or wrongly typed entry for a fresh default, and, if nothing is found, creates
 * a default, stores it and returns it. The lists therefore fill lazily, and a lookup can change
 * them by removing and appending entries. BaseStyleSetting holds the shared colour, thickness and
 * opacity that carry over when a style is replaced. StyleSettings4Type pairs a study type with its
 * style and a version tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using JetBrains.Annotations;
using ModulusFE;
using ModulusFE.LineStudies;
using LORRIRIA.Chart;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Interfaces;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    /// <summary>
    /// Whole-object copies go through Clone, which serializes and deserializes using
    /// BaseStyleSetting.KnownTypes.
    /// </summary>
    [Serializable]
    public class AppDrawingsStyle : INotifyPropertyChanged, IDeepClone<AppDrawingsStyle>
    {
        /// <summary>
        /// Public field with no initializer, so it stays null until something assigns it.
        /// Browsable(false) keeps it out of the property grid, as on the other members here.
        /// </summary>
        [Browsable (false)]
        public AppAutoABCDToolSettings UpAutoABCD;

        [Browsable (false)]
        public AppAutoABCDToolSettings DownAutoABCD;

        /// <summary>
        /// Holds at most one entry per study type through GetStyleByType, which adds only after a
        /// lookup misses. Art-tool entries all share the ArtTool type and are told apart by
        /// ArtToolStyle.ArtType.
        /// </summary>
        [Browsable (false)]
        public List<StyleSettings4Type> Settings4Types { get; set; }

        /// <summary>
        /// Candlestick styles are keyed by CandlestickStyle.Type rather than wrapped in
        /// StyleSettings4Type.
        /// </summary>
        [Browsable (false)]
        public List<CandlestickStyle> CandlestickSettings;

        [Browsable (false)]
        public TradableSmartFibStyle TradableSmartFibStyle { get; set; }

        /// <summary>
        /// The three containers are created here so the getters can use them without null checks.
        /// UpAutoABCD and DownAutoABCD are left null.
        /// </summary>
        public AppDrawingsStyle ()
        {
            TradableSmartFibStyle = new TradableSmartFibStyle ();
            Settings4Types = new List<StyleSettings4Type> ();
            CandlestickSettings = new List<CandlestickStyle> ();
        }

        /// <summary>
        /// Study types that get no style of their own. GetStyleByType and CreateDefaultStyleByType
        /// both return null for them before any lookup or creation.
        /// </summary>
        private static List<LineStudy.StudyTypeEnum> _nonAllowedTyps = new List<LineStudy.StudyTypeEnum>
        {
            LineStudy.StudyTypeEnum.AnnotationsElement, LineStudy.StudyTypeEnum.ImageObject,
            LineStudy.StudyTypeEnum.TironeLevels,
            LineStudy.StudyTypeEnum.SymbolObject, LineStudy.StudyTypeEnum.SpeedLines,
            LineStudy.StudyTypeEnum.RaffRegression,
            LineStudy.StudyTypeEnum.QuadrantLines, LineStudy.StudyTypeEnum.TextObject,
            LineStudy.StudyTypeEnum.GannFan,
            LineStudy.StudyTypeEnum.Polyline, LineStudy.StudyTypeEnum.ErrorChannel,
            LineStudy.StudyTypeEnum.Polygon,
            LineStudy.StudyTypeEnum.ArtTool, LineStudy.StudyTypeEnum.KingsCrown2,
            LineStudy.StudyTypeEnum.EnvelopeLines,
            LineStudy.StudyTypeEnum.AppAutoABCDUpTool,
            LineStudy.StudyTypeEnum.AppAutoTrendDownTool
        };

        /// <summary>
        /// Returns the stored style for a study type, creating and storing a default on first use.
        /// Returns null for types in _nonAllowedTyps.
        /// </summary>
        public BaseStyleSetting GetStyleByType (LineStudy.StudyTypeEnum type)
        {
            if (_nonAllowedTyps.Contains (type))
                return null;

            // Matches only on the Type field. If several entries share a type, the first one in
            // list order wins.
            var style = Settings4Types.FirstOrDefault (p => p.Type == type);

            // May replace the found entry with a freshly typed one (see ApplyNewLineStudyStyle).
            // The reassigned wrapper is the one now in the list, so its Style is the one returned.
            style = ApplyNewLineStudyStyle (style);

            // Reached both when no entry exists and when the entry passed in was null. The new
            // default is appended, so the next call for this type finds it.
            if (style == null)
            {
                var st = CreateDefaultStyleByType (type);
                if (st == null)
                    return null;

                Settings4Types.Add (new StyleSettings4Type {Type = type, Style = st});
                return st;
            }
            return style.Style;
        }

        /// <summary>
        /// Art tools share one study type, so the lookup filters on the style's runtime class and
        /// then on ArtType rather than on the entry's Type.
        /// </summary>
        public BaseStyleSetting GetArtToolStyleByType (ArtToolType type)
        {
            var style = Settings4Types.Where (s => s.Style is ArtToolStyle).Select (s => (ArtToolStyle)s.Style).
                FirstOrDefault (p => p.ArtType == type);

            // A stored label whose class no longer matches its ArtType is rebuilt here, keeping
            // its colour, thickness and opacity.
            style = ApplyNewArtToolStyle (style);

            if (style == null)
            {
                // For an ArtToolType with no case in CreateDefaultStyleByArtTool this is null.
                // That null is still wrapped, added under ArtTool and returned.
                style = CreateDefaultStyleByArtTool (type);

                Settings4Types.Add (new StyleSettings4Type {Type = LineStudy.StudyTypeEnum.ArtTool, Style = style});
                return style;
            }

            return style;
        }

        /// <summary>
        /// Same find, upgrade or create pattern for candlestick colours. A colour type with no
        /// default class returns null and leaves the list unchanged.
        /// </summary>
        public CandlestickStyle GetCandlestickStyle (CandleStickColorType type)
        {
            var style = CandlestickSettings.FirstOrDefault (p => p.Type == type);

            style = ApplyNewCandlestickStyle (style);

            if (style == null)
            {
                style = CreateDefaultStyleByCandlestick (type);
                
                if (style != null)
                    CandlestickSettings.Add (style);
            }

            return style;
        }

        /// <summary>
        /// Re-creates the Fibonacci trading style if it has been set to null, so callers always get
        /// an instance.
        /// </summary>
        public TradableSmartFibStyle GeTradableSmartFibStyle ()
        {
            if (TradableSmartFibStyle == null)
            {
                TradableSmartFibStyle = new TradableSmartFibStyle ();
            }
            return TradableSmartFibStyle;
        }

        /// <summary>
        /// Copies only IsCurrentSmartFib, DistanceBeyondAStop and Use5PercentRule into the stored
        /// instance, creating it first if it is null. The argument itself is returned, not the
        /// stored object, so later edits to the argument do not reach this object. A null argument
        /// throws at the first copy.
        /// </summary>
        public TradableSmartFibStyle ApplyNewTradableSmartFibStyle (TradableSmartFibStyle style)
        {
            if (TradableSmartFibStyle == null)
            {
                TradableSmartFibStyle = new TradableSmartFibStyle ();
            }

            TradableSmartFibStyle.IsCurrentSmartFib = style.IsCurrentSmartFib;
            TradableSmartFibStyle.DistanceBeyondAStop = style.DistanceBeyondAStop;
            TradableSmartFibStyle.Use5PercentRule = style.Use5PercentRule;

            return style;
        }

        /// <summary>
        /// Maps a study type to a new default style object. Any type that is neither excluded nor
        /// given its own case falls through to a plain LineStyle, so for allowed types this never
        /// yields null.
        /// </summary>
        private BaseStyleSetting CreateDefaultStyleByType (LineStudy.StudyTypeEnum type)
        {
            if (_nonAllowedTyps.Contains (type))
                return null;

            // Each case here must name the same class that GetStyleType returns for that type.
            // Otherwise ApplyNewLineStudyStyle sees a class mismatch on the freshly created style
            // and rebuilds it again.
            switch (type)
            {
                case LineStudy.StudyTypeEnum.Circle:
                    return new CircleStyle ();

                case LineStudy.StudyTypeEnum.Rectangle:
                    return new RectangleStyle ();

                case LineStudy.StudyTypeEnum.TrendLine:
                    return new TrendLineLineStyle();

                case LineStudy.StudyTypeEnum.FibonacciArcs:
                    return new FibonacciArcsToolStyle ();

                case LineStudy.StudyTypeEnum.FibonacciFan:
                    return new FibonacciFanToolStyle ();

                case LineStudy.StudyTypeEnum.FibonacciRetracements:
                    return new FibonacciRetracementsToolStyle ();

                case LineStudy.StudyTypeEnum.FibonacciTimeZones:
                    return new FibonacciTimeZonesStyle ();

                case LineStudy.StudyTypeEnum.HorizontalLines:
                    return new HorizontalLinesLineStyle ();

                case LineStudy.StudyTypeEnum.VerticalLine:
                    return new VerticalLineStyle ();

                case LineStudy.StudyTypeEnum.StaticText:
                    return new StaticTextStyle ();

                case LineStudy.StudyTypeEnum.LORRIRIAPicture:
                    return new ImageStyle ();

                case LineStudy.StudyTypeEnum.ABCDTool:
                    return new ABCDToolsStyle ();

                case LineStudy.StudyTypeEnum.ParallelLines:
                    return new ParallelLinesLineStyle ();

                case LineStudy.StudyTypeEnum.FibonacciChannel:
                    return new FibonacciChannelToolStyle ();

                case LineStudy.StudyTypeEnum.FibonacciExpansion:
                    return new FibonacciExpansionToolStyle ();

                case LineStudy.StudyTypeEnum.Freehand:
                    return new FreeHandDrawStyle ();

                case LineStudy.StudyTypeEnum.LORRIRIAFibonaccis:
                    return new LORRIRIAFibonacciToolStyle ();

                case LineStudy.StudyTypeEnum.TrendAngleLine:
                    return new TrendAngleLineStyle ();

                case LineStudy.StudyTypeEnum.HeadAndShoulders:
                    return new HeadAndShouldersStyle ();

                case LineStudy.StudyTypeEnum.KingsCrown:
                    return new KingsCrownStyle ();

                case LineStudy.StudyTypeEnum.ElliottWave:
                    return new ElliottWaveStyle ();

                case LineStudy.StudyTypeEnum.TrianglePattern:
                    return new TrianglePatternStyle ();

                case LineStudy.StudyTypeEnum.XabcdTools:
                    return new XABCDStyle ();

                case LineStudy.StudyTypeEnum.ABCDLabel:
                    return new ABCDLabelStyle ();

                case LineStudy.StudyTypeEnum.LS12345Label:
                    return new ls12345LabelsStyle ();

                case LineStudy.StudyTypeEnum.AndrewsPitchfork:
                    return new AndrewsPitchforkStyle ();

                case LineStudy.StudyTypeEnum.AppAutoABCDDownTool:
                    return new AppAutoABCDDownToolStyle ();

                case LineStudy.StudyTypeEnum.AppAutoTrendUpTool:
                    return new AutoTrendUpStyle ();

                case LineStudy.StudyTypeEnum.AppAutoSupportLineStudy:
                    return new AutoSupportLineStyle ();

                case LineStudy.StudyTypeEnum.AppAutoResistanceLineStudy:
                    return new AutoResistanceLineStyle ();

                case LineStudy.StudyTypeEnum.AppAutoPivotLineStudy:
                    return new AutoPivotLineStyle ();

                case LineStudy.StudyTypeEnum.SpeedLines:
                case LineStudy.StudyTypeEnum.GannFan:
                case LineStudy.StudyTypeEnum.TironeLevels:
                case LineStudy.StudyTypeEnum.QuadrantLines:
                case LineStudy.StudyTypeEnum.RaffRegression:
                case LineStudy.StudyTypeEnum.ErrorChannel:
                case LineStudy.StudyTypeEnum.SymbolObject:
                case LineStudy.StudyTypeEnum.TextObject:
                case LineStudy.StudyTypeEnum.ImageObject:
                case LineStudy.StudyTypeEnum.Polyline:
                case LineStudy.StudyTypeEnum.Polygon:
                case LineStudy.StudyTypeEnum.ArtTool:
                case LineStudy.StudyTypeEnum.KingsCrown2:
                case LineStudy.StudyTypeEnum.EnvelopeLines:
                case LineStudy.StudyTypeEnum.AnnotationsElement:
                    return new LineStyle ();
                default:
                    return new LineStyle ();



            }
        }

        /// <summary>
        /// Art-label defaults keyed by ArtToolType. Only the six labels listed get a style; any
        /// other value yields null.
        /// </summary>
        private ArtToolStyle CreateDefaultStyleByArtTool (ArtToolType type)
        {
            switch (type)
            {
                case ArtToolType.UpLabel:
                    return new UpLabelArtToolStyle ();

                case ArtToolType.DownLabel:
                    return new DownLabelArtToolStyle ();

                case ArtToolType.LeftLabel:
                    return new LeftLabelArtToolStyle ();

                case ArtToolType.RightLabel:
                    return new RightLabelArtToolStyle ();

                case ArtToolType.BuyLabel:
                    return new BuyLabelArtToolStyle ();

                case ArtToolType.SellLabel:
                    return new SellLabelArtToolStyle ();

            }
            return null;
        }

        /// <summary>
        /// Only Bearish and Bullish have a concrete class. Any other colour type gets null.
        /// </summary>
        private CandlestickStyle CreateDefaultStyleByCandlestick (CandleStickColorType candleType)
        {
            switch (candleType)
            {
                case CandleStickColorType.Bearish:
                    return new BearishCandlestickStyle ();
                    case CandleStickColorType.Bullish:
                    return new BullishCandlestickStyle ();
            }
            return null;
        }

        /// <summary>
        /// Expected runtime class for each study type, used to detect stored styles of the wrong
        /// class. A type without a case returns null. Since no object's GetType() equals null, the
        /// comparison in ApplyNewLineStudyStyle is then unequal for such types, and their entry is
        /// rebuilt as a default carrying the old colour, thickness and opacity.
        /// </summary>
        private Type GetStyleType (LineStudy.StudyTypeEnum type)
        {
            switch (type)
            {
                case LineStudy.StudyTypeEnum.Circle:
                    return typeof (CircleStyle);

                case LineStudy.StudyTypeEnum.Rectangle:
                    return typeof (RectangleStyle);

                case LineStudy.StudyTypeEnum.TrendLine:
                    return typeof (TrendLineLineStyle);

                case LineStudy.StudyTypeEnum.FibonacciArcs:
                    return typeof (FibonacciArcsToolStyle);

                case LineStudy.StudyTypeEnum.FibonacciFan:
                    return typeof (FibonacciFanToolStyle);

                case LineStudy.StudyTypeEnum.FibonacciRetracements:
                    return typeof (FibonacciRetracementsToolStyle);

                case LineStudy.StudyTypeEnum.FibonacciTimeZones:
                    return typeof (FibonacciTimeZonesStyle);

                case LineStudy.StudyTypeEnum.HorizontalLines:
                    return typeof (HorizontalLinesLineStyle);

                case LineStudy.StudyTypeEnum.VerticalLine:
                    return typeof (VerticalLineStyle);

                case LineStudy.StudyTypeEnum.StaticText:
                    return typeof (StaticTextStyle);

                case LineStudy.StudyTypeEnum.LORRIRIAPicture:
                    return typeof(ImageStyle);

                case LineStudy.StudyTypeEnum.ABCDTool:
                    return typeof (ABCDToolsStyle);

                case LineStudy.StudyTypeEnum.ParallelLines:
                    return typeof (ParallelLinesLineStyle);

                case LineStudy.StudyTypeEnum.FibonacciChannel:
                    return typeof (FibonacciChannelToolStyle);

                case LineStudy.StudyTypeEnum.FibonacciExpansion:
                    return typeof (FibonacciExpansionToolStyle);

                case LineStudy.StudyTypeEnum.Freehand:
                    return typeof (FreeHandDrawStyle);

                case LineStudy.StudyTypeEnum.LORRIRIAFibonaccis:
                    return typeof (LORRIRIAFibonacciToolStyle);

                case LineStudy.StudyTypeEnum.TrendAngleLine:
                    return typeof (TrendAngleLineStyle);

                case LineStudy.StudyTypeEnum.HeadAndShoulders:
                    return typeof (HeadAndShouldersStyle);

                case LineStudy.StudyTypeEnum.KingsCrown:
                    return typeof (KingsCrownStyle);

                case LineStudy.StudyTypeEnum.ElliottWave:
                    return typeof (ElliottWaveStyle);

                case LineStudy.StudyTypeEnum.TrianglePattern:
                    return typeof (TrianglePatternStyle);

                case LineStudy.StudyTypeEnum.XabcdTools:
                    return typeof (XABCDStyle);

                case LineStudy.StudyTypeEnum.ABCDLabel:
                    return typeof (ABCDLabelStyle);

                case LineStudy.StudyTypeEnum.LS12345Label:
                    return typeof (ls12345LabelsStyle);

                case LineStudy.StudyTypeEnum.AndrewsPitchfork:
                    return typeof (AndrewsPitchforkStyle);

                case LineStudy.StudyTypeEnum.AppAutoABCDDownTool:
                    return typeof (AppAutoABCDDownToolStyle);

                case LineStudy.StudyTypeEnum.AppAutoTrendUpTool:
                    return typeof (AutoTrendUpStyle);

                case LineStudy.StudyTypeEnum.AppAutoSupportLineStudy:
                    return typeof (AutoSupportLineStyle);

                case LineStudy.StudyTypeEnum.AppAutoResistanceLineStudy:
                    return typeof (AutoResistanceLineStyle);

                case LineStudy.StudyTypeEnum.AppAutoPivotLineStudy:
                    return typeof (AutoPivotLineStyle);
            }
            return null;
        }

        /// <summary>
        /// Expected class for each art label, parallel to CreateDefaultStyleByArtTool. A label
        /// missing here gets null, and every lookup rebuilds it.
        /// </summary>
        private Type GetArtToolType (ArtToolType type)
        {
            switch (type)
            {
                case ArtToolType.UpLabel:
                    return typeof (UpLabelArtToolStyle);

                case ArtToolType.DownLabel:
                    return typeof (DownLabelArtToolStyle);

                case ArtToolType.LeftLabel:
                    return typeof (LeftLabelArtToolStyle);

                case ArtToolType.RightLabel:
                    return typeof (RightLabelArtToolStyle);

                case ArtToolType.BuyLabel:
                    return typeof (BuyLabelArtToolStyle);

                case ArtToolType.SellLabel:
                    return typeof (SellLabelArtToolStyle);
            }
            return null;
        }

        /// <summary>
        /// Expected class per candlestick colour, parallel to CreateDefaultStyleByCandlestick.
        /// </summary>
        private Type GetCandlestickType (CandleStickColorType candleType)
        {
            switch (candleType)
            {
                case CandleStickColorType.Bearish:
                    return typeof (BearishCandlestickStyle);
                case CandleStickColorType.Bullish:
                    return typeof (BullishCandlestickStyle);
            }
            return null;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged (string propertyName)
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler (this, new PropertyChangedEventArgs (propertyName));
        }

        #region Implementation of ICloneable

        /// <summary>
        /// Deep copy by round-tripping through serialization. Styles stored behind
        /// BaseStyleSetting-typed members come back as their concrete subclasses only for types the
        /// KnownTypes array lists.
        /// </summary>
        public AppDrawingsStyle Clone ()
        {
            return this.DeepCloneBySerialization (BaseStyleSetting.KnownTypes);
        }

        #endregion

        /// <summary>
        /// Checks a stored entry and, if it is outdated, replaces it in Settings4Types with a new
        /// wrapper, returning whichever wrapper is now current. Replacement removes the old entry
        /// and appends the new one, so the entry's position in the list moves to the end. A null
        /// argument is returned as null.
        /// </summary>
        public StyleSettings4Type ApplyNewLineStudyStyle (StyleSettings4Type lsStyle)
        {
            if (lsStyle != null)
            {
                // The casts use as, so a Style of another class, or one with null Levels, makes
                // the Count access throw. The empty catch swallows that, and the entry goes on to
                // the class check below, which rebuilds it because its class does not match.
                try
                {
                    // An LORRIRIAFibonaccis entry must hold exactly 11 levels. Any other count, say
                    // 9 from an older save, is dropped and replaced by a fresh default. Unlike the
                    // type-mismatch path below, no colour, thickness or opacity is carried over.
                    if (lsStyle.Type == LineStudy.StudyTypeEnum.LORRIRIAFibonaccis)
                    {
                        if ((lsStyle.Style as LORRIRIAFibonacciToolStyle).Levels.Levels.Count !=
                            11)
                        {
                            var style = CreateDefaultStyleByType (lsStyle.Type);
                            if (style != null)
                            {
                                Settings4Types.Remove (lsStyle);

                                var newStyle = new StyleSettings4Type {Type = lsStyle.Type, Style = style};
                                Settings4Types.Add (newStyle);
                                return newStyle;
                            }
                        }
                    }

                    // Same 11-level rule for the down auto ABCD tool: any other level count
                    // discards the entry for a new default, with nothing copied over.
                    if (lsStyle.Type == LineStudy.StudyTypeEnum.AppAutoABCDDownTool)
                    {
                        if ((lsStyle.Style as AppAutoABCDDownToolStyle).Levels.Levels.Count !=
                            11)
                        {
                            var style = CreateDefaultStyleByType (lsStyle.Type);
                            if (style != null)
                            {
                                Settings4Types.Remove (lsStyle);

                                var newStyle = new StyleSettings4Type {Type = lsStyle.Type, Style = style};
                                Settings4Types.Add (newStyle);
                                return newStyle;
                            }
                        }
                    }
                }
                catch
                {
                }


                // Worked case: an entry {Type = Circle, Style = LineStyle} gives exp =
                // CircleStyle. The classes differ, so a new CircleStyle receives the old colour,
                // thickness and opacity, the old wrapper is removed, and the new one is appended
                // and returned.
                var exp = GetStyleType (lsStyle.Type);
                if (lsStyle.Style.GetType () != exp)
                {
                    var style = CreateDefaultStyleByType (lsStyle.Type);
                    if (style != null)
                    {
                        // ApplyOldSettings is virtual, so a subclass may copy more than the three
                        // base values. The old style is read before its wrapper leaves the list.
                        style.ApplyOldSettings(lsStyle.Style);
                        Settings4Types.Remove (lsStyle);

                        var newStyle = new StyleSettings4Type {Type = lsStyle.Type, Style = style};
                        Settings4Types.Add (newStyle);
                        return newStyle;
                    }
                }
            }
            return lsStyle;
        }

        /// <summary>
        /// Works on the bare ArtToolStyle rather than its wrapper. The stored wrapper is therefore
        /// found by reference equality on Style before it is removed.
        /// </summary>
        public ArtToolStyle ApplyNewArtToolStyle (ArtToolStyle lsStyle)
        {
            if (lsStyle != null)
            {
                var exp = GetArtToolType (lsStyle.ArtType);
                if (lsStyle.GetType () != exp)
                {
                    var style = CreateDefaultStyleByArtTool (lsStyle.ArtType);
                    if (style != null)
                    {
                        style.ApplyOldSettings (lsStyle);

                        // If the style passed in is not held by any wrapper, nothing is removed,
                        // but the rebuilt style is still appended as a new ArtTool entry.
                        var oldSetting = Settings4Types.FirstOrDefault(ls => ls.Style == lsStyle);
                        if (oldSetting != null)
                        Settings4Types.Remove(oldSetting);

                        var settings4type = new StyleSettings4Type {Type = LineStudy.StudyTypeEnum.ArtTool, Style = style};
                        Settings4Types.Add (settings4type);
                        return style;
                    }
                }
            }
            return lsStyle;
        }


        /// <summary>
        /// Candlestick version of the same upgrade. Because CandlestickSettings holds the styles
        /// directly, the old object itself is removed and the replacement appended.
        /// </summary>
        public CandlestickStyle ApplyNewCandlestickStyle (CandlestickStyle lsStyle)
        {
            if (lsStyle != null)
            {
                var exp = GetCandlestickType (lsStyle.Type);
                if (lsStyle.GetType () != exp)
                {
                    var style = CreateDefaultStyleByCandlestick (lsStyle.Type);
                    if (style != null)
                    {
                        style.ApplyOldSettings (lsStyle);
                        
                        CandlestickSettings.Remove (lsStyle);
                        
                        CandlestickSettings.Add (style);
                        return style;
                    }
                }
            }
            return lsStyle;
        }
    }


    /// <summary>
    /// Base of every drawing style. It holds stroke colour, thickness and opacity, and raises
    /// PropertyChanged only when a value actually changes.
    /// </summary>
    [Serializable]
    [DisplayName ("Style")]
    public class BaseStyleSetting : INotifyPropertyChanged
    {
        [DisplayName ("Stroke Color")]
        public virtual Color Color
        {
            get { return _color; }
            set
            {
                // Color.Equals compares the colour channel values, so assigning an equal colour
                // raises no notification.
                if (value.Equals (_color)) return;
                _color = value;
                OnPropertyChanged ("Color");
            }
        }

        private Color _color;

        /// <summary>
        /// The setter does not clamp the value. The 1 to 100 bounds appear only in the
        /// NumericUpDown attribute on this property, and code can store any uint, including 0.
        /// </summary>
        [DisplayName ("Stroke Thickness")]
        [NumericUpDown (1, 100,1)]
        public virtual uint Thickness
        {
            get { return _thickness; }
            set
            {
                if (value == _thickness) return;
                _thickness = value;
                OnPropertyChanged ("Thickness");
            }
        }

        private uint _thickness;

        /// <summary>
        /// The setter takes any double without range checks. The value is edited in the grid
        /// through the custom opacity editor named in the attribute.
        /// </summary>
        [DisplayName ("Opacity")]
        [LORRIRIA.PropertyGrid.CustomEditor (typeof (Custom_Controls.OpacityPropertyEditor))]
        public virtual Double Opacity
        {
            get { return _opacity; }
            set
            {
                if (value.Equals (_opacity)) return;
                _opacity = value;
                OnPropertyChanged ("Opacity");
            }
        }

        private double _opacity;

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged (string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler (this, new PropertyChangedEventArgs (propertyName));
        }

        /// <summary>
        /// Defaults are black, fully opaque and thickness 2. They go through the setters, so
        /// Opacity and Thickness raise change events, though no handler can be attached yet. Color
        /// stays silent because a new Color already equals Colors.Black.
        /// </summary>
        public BaseStyleSetting ()
        {
            Color = Colors.Black;
            Opacity = 1;
            Thickness = 2;
        }

        /// <summary>
        /// Used when a stored style is rebuilt as a different class, so the user's colour,
        /// thickness and opacity survive the change. Overrides can carry additional fields.
        /// </summary>
        public virtual void ApplyOldSettings (BaseStyleSetting oldSet)
        {
            Color = oldSet.Color;
            Thickness = oldSet.Thickness;
            Opacity = oldSet.Opacity;
        }

        /// <summary>
        /// Concrete types that AppDrawingsStyle.Clone passes to the serialization helper. It lists
        /// style subclasses alongside several settings, study and enum types. The array is public,
        /// static and writable, so every caller shares the same instance.
        /// </summary>
        public static Type[] KnownTypes = new[]
        {
            typeof (AppAutoABCDToolStyle), typeof (ArtToolStyle), typeof (ExtendedLineStyle),
            typeof (FibonacciToolStyle), typeof (FilledLineStyle), typeof (FontSizeFilledLineStyle),
            typeof (FontSizeLineStyle),typeof (FontSizeShowPriceLineStyle), typeof (LineStyle), typeof (TextStyle), typeof(ImageStyle),
            typeof (ABCDLabelStyle), typeof (ABCDToolsStyle), typeof (AndrewsPitchforkStyle),
            typeof (AppAutoABCDDownToolStyle), typeof (AppAutoABCDUpToolStyle), typeof (AutoPivotLineStyle),
            typeof (AutoResistanceLineStyle), typeof (AutoSupportLineStyle), typeof (AutoTrendDownStyle),
            typeof (AutoTrendUpStyle), typeof (BuyLabelArtToolStyle), typeof (CircleStyle), typeof (DownLabelArtToolStyle),
            typeof (ElliottWaveStyle), typeof (FibonacciArcsToolStyle), typeof (FibonacciChannelToolStyle),
            typeof (FibonacciExpansionToolStyle), typeof (FibonacciFanToolStyle), typeof (FibonacciRetracementsToolStyle),
            typeof (FibonacciTimeZonesStyle), typeof (FreeHandDrawStyle), typeof (HeadAndShouldersStyle),
            typeof (HorizontalLinesLineStyle), typeof (KingsCrownStyle), typeof (LeftLabelArtToolStyle),
            typeof (ls12345LabelsStyle), typeof (LORRIRIAFibonacciToolStyle), typeof (ParallelLinesLineStyle),
            typeof (RectangleStyle), typeof (RightLabelArtToolStyle), typeof (SellLabelArtToolStyle),
            typeof (StaticTextStyle), typeof (TrendAngleLineStyle), typeof (TrendLineLineStyle),
            typeof (TrianglePatternStyle), typeof (UpLabelArtToolStyle), typeof (VerticalLineStyle), typeof (XABCDStyle),
            typeof (BearishCandlestickStyle), typeof (BullishCandlestickStyle), typeof (CandlestickStyle),
            typeof (TradableSmartFibStyle),
            typeof (PercentageBeyondAStop), typeof (FontSizeFiboToolSettings), typeof (FibonacciToolSettings),
            typeof (LORRIRIAFibonacciToolSettings),
            typeof (FibonacciArcsToolSettings), typeof (ABCDToolsLineStudy), typeof (TrendLineLineStudy),
            typeof (AndrewsPitchforkSettings), typeof (TrendAngleLinestyle), typeof (AutoSupportResistanceLinesLineStyle), typeof(OverlayBarStyle), typeof(EPeriodicity)
        };
    }

    /// <summary>
    /// One Settings4Types entry. The debugger display shows the runtime class name and the study
    /// type.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay ("\\{{GetType().FullName}\\} {Type}")]
    public class StyleSettings4Type
    {
        public LineStudy.StudyTypeEnum Type { get; set; }

        public BaseStyleSetting Style { get; set; }

        /// <summary>
        /// System.Version exposes only read-only properties, so XmlSerializer cannot write it
        /// directly. The XmlElement attribute routes it through XmlVersion instead.
        /// </summary>
        [System.Xml.Serialization.XmlElement (Type = typeof (XmlVersion))]
        public Version Version { get; set; }

        /// <summary>
        /// The defaults apply only until an object initializer or deserialization sets the real
        /// values. Every creation in AppDrawingsStyle sets Type and Style this way.
        /// </summary>
        public StyleSettings4Type ()
        {
            Version = new Version (1, 0, 0, 40);
            Type = LineStudy.StudyTypeEnum.AnnotationsElement;
            Style = new BaseStyleSetting ();
        }
    }
}
