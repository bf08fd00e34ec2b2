// Stand-in for the drawing tools of the ModulusFE StockChartX charting library (namespace ModulusFE.LineStudies):
// each line study keeps its key, type, panel, stroke settings, tags and plotted points (X = record index, Y = value);
// AnchorDetails maps those points to bar dates and back. The settings a user edits in a drawing's dialog carry
// [DialogProperty]: the program's undo/redo snapshots them, and the chart saves them with the drawing. Painting is inert.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ModulusFE.LineStudies
{
	[TypeDescriptionProvider(typeof(DialogPropertiesProvider))]
	public class LineStudy
	{
		public enum ValuePresenterAlignmentType { Left, Right }

		public enum StudyTypeEnum
		{
			Unknown, None, NONE, NoDrawing, Normal, ABCDLabel, ABCDTool, AndrewsPitchfork, AndrewsPitchforkLine, AnnotationsElement, AppAutoABCDDownTool, AppAutoABCDUpTool,
			AppAutoPivotLineStudy, AppAutoResistanceLineStudy, AppAutoSupportLineStudy, AppAutoTrendDownTool, AppAutoTrendUpTool, ArcArrows_L, Arrow, ArrowHeadTool,
			ArrowLineTool, ArtTool, AutoABCD, AutoABCDToolDown, AutoABCDToolUp, AutoABCDUpTool, AutoAbcdUpFree, AutoFiboBase, BackwardFib, BaseLine,
			ChannelToolWithinRetracement, Circle, DownRyanFib, ElliottWave, EllipseFib, EnvelopeLines, ErrorChannel, ExtendedLineTool, FibFanClosed, FibFanOpen,
			FibFanOpenDown, FibFanOpenUp, FiboProjection, FibonacciArcs, FibonacciChannel, FibonacciExpansion, FibonacciFan, FibonacciRetracements, FibonacciTimeZones,
			Fibonacci_Arc, Fibonacci_Retracement, Freehand, GannBox, GannFan, GannGrid, Gann_Fan, Gann_Line, HalfHLine, HeadAndShoulders, HistoricalEventsTool,
			HorizontalLines, ImageObject, ImpulseTool, KingsCrown, KingsCrown2, LORRIRIAFibonaccis, LORRIRIAPicture, LS12345Label, Linear, LongShortPosition, Marker,
			MultiLine, ParallelLines, Pencil, Polygon, Polyline, PowerfundyFanTool, PriceChannel, PriceProjection, PriceRetracement, QuadrantLines, RaffRegression,
			RayLineTool, Rectangle, RectangleFanPlus, RegressionLine, ReverseElliottWaveTool, SemiCircleFibo, SineWave, SmartFib, SpeedLines, SpiralFib, Square,
			StarLineTool, StaticText, StaticTextX, StaticTextZ, Studies_Line, SymbolObject, TLine, Tape, TextObject, TironeLevels, TrendAngleLine, TrendDown, TrendLine,
			TrendUp, Triangle, TrianglePattern, UpRyanFib, VerticalLine, VerticalRyanFib, XabcdTools,
			// The other names the program gives a tool: what the toolbar, menus and shortcuts draw, and what the drawing-in-progress check compares,
			// are the name its style is kept under (AppDrawingsStyle, the chart settings' Colors tab).
			HBar = HorizontalLines, HLine = HorizontalLines, HorizontalLine = HorizontalLines, Horizontal_Line = HorizontalLines, Horizontal = HorizontalLines,
			VBar = VerticalLine, VLine = VerticalLine, Vertical_Line = VerticalLine, Trendline = TrendLine, TrendLineTool = TrendLine,
			ParallelLine = ParallelLines, Parallel_Lines = ParallelLines, Ellipse = Circle, FreeHand = Freehand, FreeHandDraw = Freehand, TrendAngle = TrendAngleLine,
			Andrews_Pitchforks = AndrewsPitchfork, ABCD = ABCDTool, ABCDE = ABCDLabel, Tweezer12345 = LS12345Label, StaticTextSequence = LS12345Label,
			KingsCrownA = KingsCrown, HeadAndShoulder = HeadAndShoulders, ElliottWaveTool = ElliottWave, ExtendedABCD = XabcdTools, XABCD = XabcdTools,
			FiboRet = FibonacciRetracements, FiboRetracementTool = FibonacciRetracements, FibonacciRetrace = FibonacciRetracements,
			LORRIRIAFiboRetracement = LORRIRIAFibonaccis, FibonacciRetraceLORRIRIA = LORRIRIAFibonaccis, FiboFan = FibonacciFan, FiboArc = FibonacciArcs,
			FibonacciArcTool = FibonacciArcs, FiboChannel = FibonacciChannel, FiboChannelTool2Points = FibonacciChannel, FiboExpansion = FibonacciExpansion,
			FiboTZ = FibonacciTimeZones, FiboTimeZone = FibonacciTimeZones, Text = StaticText, Picture = LORRIRIAPicture, Custom_Image = LORRIRIAPicture,
			AutoTrendlineUpTool = AppAutoTrendUpTool, AutoSupportLine = AppAutoSupportLineStudy, AutoResistanceLine = AppAutoResistanceLineStudy,
			AutoPivotLine = AppAutoPivotLineStudy
		}

		/// <summary>Creates the given class, else the class that draws the type (StudyClasses), else the class named like the type, else a plain LineStudy.</summary>
		internal static LineStudy Create(StudyTypeEnum type, string key, Brush stroke, ChartPanel panel, Type cls = null)
		{
			cls = cls ?? (StudyClasses.TryGetValue(type, out var drawn) ? drawn : typeof(LineStudy).Assembly.GetType(typeof(LineStudy).Namespace + "." + type));
			var study = cls != null && typeof(LineStudy).IsAssignableFrom(cls) ? (LineStudy)Activator.CreateInstance(cls) : new LineStudy();
			study.StudyType = type;
			study.Key = key;
			study.Stroke = stroke;
			study.Panel = panel;
			return study;
		}

		public StudyTypeEnum StudyType { get; private set; }
		public string Key { get; private set; }
		public ChartPanel Panel { get; private set; }
		public ChartPanel _chartPanel => Panel;
		public List<Point> PlotedPoints { get; set; } = new List<Point> { new Point(), new Point() };
		public double X1Value => PlotedPoints[0].X;
		public double Y1Value => PlotedPoints[0].Y;
		public double X2Value => PlotedPoints.Last().X;
		public double Y2Value => PlotedPoints.Last().Y;
		public void SetXYValues(double x1, double y1, double x2, double y2) { PlotedPoints[0] = new Point(x1, y1); PlotedPoints[PlotedPoints.Count - 1] = new Point(x2, y2); }

		[DialogProperty] public Brush Stroke { get; set; }
		[DialogProperty] public double StrokeThickness { get; set; } = 1;
		[DialogProperty] public LinePattern StrokeType { get; set; }
		[DialogProperty] public double Opacity { get; set; } = 1;
		public bool Selected { get; set; }
		public bool Selectable { get; set; } = true;
		public bool IsSaveable { get; set; } = true;
		public bool isLineStudyHidden { get; set; }
		public bool IsAnchored { get; set; }
		public bool IsLock { get; set; }
		public bool OnExpertWsp { get; set; }
		public bool IsAlertAttached { get; set; }
		public string AlertID { get; set; } = Guid.NewGuid().ToString();
		public void UpdateAlertsList(List<string> alerts) { }
		public AnchorDetails AnchorDetails { get; set; }
		public Dictionary<string, string> SaveableTags { get; } = new Dictionary<string, string>();
		public Dictionary<string, object> Tags { get; } = new Dictionary<string, object>();
		public object[] ExtraArgs { get; private set; }
		public virtual void SetArgs(params object[] args) => ExtraArgs = args;
		public bool _drawn => Panel != null && Panel.Chart.drawing != this;
		public virtual bool IsActive() => !isLineStudyHidden;
		public void Paint() { }
		public void Update() { }
		public void Reset() { }

		/// <summary>
		/// The class of each type the chart's toolbar, menus and shortcuts draw whose class is named otherwise or that has
		/// several names, as ToString gives any one of them (the program tests a drawing's class: an image is a CustomImage,
		/// a trend line a TrendLine, an ABCD an ABCDTools...).
		/// </summary>
		static readonly Dictionary<StudyTypeEnum, Type> StudyClasses = new Dictionary<StudyTypeEnum, Type>
		{
			{ StudyTypeEnum.Rectangle, typeof(BarRectangle) }, { StudyTypeEnum.Circle, typeof(Ellipse) },
			{ StudyTypeEnum.TrendLine, typeof(TrendLine) }, { StudyTypeEnum.TrendAngleLine, typeof(TrendAngle) },
			{ StudyTypeEnum.ParallelLines, typeof(ParallelLine) },
			{ StudyTypeEnum.HorizontalLines, typeof(HorizontalLine) }, { StudyTypeEnum.VerticalLine, typeof(VerticalLine) },
			{ StudyTypeEnum.Freehand, typeof(FreeHandDraw) }, { StudyTypeEnum.ABCDTool, typeof(ABCDTools) },
			{ StudyTypeEnum.ABCDLabel, typeof(TextLineStudy) }, { StudyTypeEnum.LS12345Label, typeof(TextLineStudy) },
			{ StudyTypeEnum.XabcdTools, typeof(XABCD) }, { StudyTypeEnum.HeadAndShoulders, typeof(HeadAndShoulders) },
			{ StudyTypeEnum.ElliottWave, typeof(ElliottWave) }, { StudyTypeEnum.KingsCrown, typeof(KingsCrown) },
			{ StudyTypeEnum.AndrewsPitchfork, typeof(AndrewsPitchfork) },
			{ StudyTypeEnum.FibonacciArcs, typeof(FibonacciArcs) }, { StudyTypeEnum.FibonacciChannel, typeof(FibonacciChannel) },
			{ StudyTypeEnum.FibonacciExpansion, typeof(FibonacciExpansion) }, { StudyTypeEnum.FibonacciFan, typeof(FibonacciFan) },
			{ StudyTypeEnum.FibonacciRetracements, typeof(FibonacciRetracements) },
			{ StudyTypeEnum.LORRIRIAFibonaccis, typeof(FibonacciRetracementsLORRIRIA) },
			{ StudyTypeEnum.FibonacciTimeZones, typeof(FibonacciTimeZones) },
			{ StudyTypeEnum.StaticText, typeof(StaticText) }, { StudyTypeEnum.LORRIRIAPicture, typeof(CustomImage) },
			{ StudyTypeEnum.AppAutoSupportLineStudy, typeof(AutoSupportLine) }, { StudyTypeEnum.AppAutoResistanceLineStudy, typeof(AutoResistanceLine) },
			{ StudyTypeEnum.AppAutoPivotLineStudy, typeof(AutoPivotLine) }, { StudyTypeEnum.AppAutoTrendUpTool, typeof(AutoTrendUp) },
			{ StudyTypeEnum.AutoAbcdUpFree, typeof(AutoABCDUpTool) }
		};
	}

	public interface IExtendedLineStudy { bool Extended { get; set; } }
	public interface ITextAble { int FontSize { get; set; } }
	public interface IShapeAble { Brush Fill { get; set; } }
	public interface IShowPrice { bool ShowPrice { get; set; } }
	public interface IAutoTool { }
	public interface IAdditionalLineStudy { List<Point> AdditionalPoints { get; set; } }
	public interface IFiboDrawing { FibonacciNumbers Numbers { get; set; } bool Extended { get; set; } int FontSize { get; set; } }

	public interface IHorizontalGroup
	{
		string Key { get; }
		List<HorizontalLine> _HorizontalLines { get; }
		void HideSelectedItem();
		LineStudy GetFirstItem();
		LineStudy GetSelectedItem();
	}

	public class TextLineStudy : LineStudy, ITextAble { [DialogProperty] public int FontSize { get; set; } = 12; }
	public class ExtendedLine : TextLineStudy, IExtendedLineStudy { [DialogProperty] public bool Extended { get; set; } }
	public class ShapeStudy : LineStudy, IShapeAble { [DialogProperty] public Brush Fill { get; set; } }

	public class HorizontalLine : TextLineStudy, IShowPrice
	{
		public bool IsPriceLine { get; set; }
		public bool IsPositionChanged { get; set; }
		public bool IsStock { get; set; }
		[DialogProperty] public bool ShowPrice { get; set; } = true;
		[DialogProperty] public string CustomText { get; set; }
		[DialogProperty] public ValuePresenterAlignmentType ValuePresenterAlignment { get; set; }
	}

	public class VerticalLine : TextLineStudy { }
	public class TrendLine : ExtendedLine { }
	public class TrendAngle : ExtendedLine { }
	public class ParallelLine : ExtendedLine { }
	public class Rectangle : ShapeStudy { }
	public class Ellipse : ShapeStudy { }
	public class FreeHandDraw : LineStudy { }

	public class BarRectangle : Rectangle
	{
		public void SetOHLCVT(double open, double high, double low, double close, DateTime start, DateTime end, bool isUp) { }
	}

	public class ArtTool : LineStudy
	{
		public ArtToolType Type => ExtraArgs?.OfType<ArtToolType>().FirstOrDefault() ?? ArtToolType.None;
		public ArtToolType ArtType => ExtraArgs?.OfType<ArtToolType>().Skip(1).FirstOrDefault() ?? ArtToolType.None;
	}

	public class ArtToolColor : ArtTool { public string Tooltip { get; set; } }

	public class StaticText : TextLineStudy
	{
		[DialogProperty] public string Text { get; set; }
		public string FontName { get; set; }
		[DialogProperty] public FontFamily FontFamily { get; set; }
		[DialogProperty] public FontStyle FontStyle { get; set; }
		[DialogProperty] public FontWeight FontWeight { get; set; }
		[DialogProperty] public TextDecorationCollection TextDecoration { get; set; }
		public void HideEditTextBox() { }

		/// <summary>A text created with arguments shows the first text among them.</summary>
		public override void SetArgs(params object[] args)
		{
			base.SetArgs(args);
			var text = args?.OfType<string>().FirstOrDefault();
			if (text != null) Text = text;
		}
	}

	public class CustomImage : LineStudy
	{
		byte[] source;
		public byte[] GetSource() => source;
		public void SetSource(byte[] data) => source = data;
	}

	public class KingsCrown : ShapeStudy, ITextAble
	{
		[DialogProperty] public int FontSize { get; set; } = 12;
		[DialogProperty] public Brush Stroke2 { get; set; }
		[DialogProperty] public Brush Stroke3 { get; set; }
	}

	public class ABCDTools : TextLineStudy
	{
		[DialogProperty] public Brush StrokeUp { get; set; }
		[DialogProperty] public Brush StrokeDown { get; set; }
	}

	public class AutoLineTool : ExtendedLine, IAutoTool, IShowPrice
	{
		[DialogProperty] public bool ShowPrice { get; set; }
		[DialogProperty] public int LineNumbers { get; set; }
		[DialogProperty] public int MinimumDeviation { get; set; }
		public double PipValue { get; set; }
	}

	public class AutoSupportLine : AutoLineTool { }
	public class AutoResistanceLine : AutoLineTool { }
	public class AutoPivotLine : AutoLineTool { [DialogProperty] public bool ShowBetweenS1R1 { get; set; } }
	public class AutoTrendUp : ExtendedLine, IAutoTool { }

	public class AutoABCDUpTool : TextLineStudy, IFiboDrawing, IAutoTool
	{
		[DialogProperty] public FibonacciNumbers Numbers { get; set; } = new FibonacciNumbers();
		[DialogProperty] public bool Extended { get; set; }
		public bool IsUp { get; set; }
		[DialogProperty] public double FillOpacity { get; set; }
		[DialogProperty] public Color FillUpStroke { get; set; }
		[DialogProperty] public Color FillDownStroke { get; set; }
		[DialogProperty] public Color AutoDownFillUpStroke { get; set; }
		[DialogProperty] public Color AutoDownFillDownStroke { get; set; }
		public void SetMarketOrdersLines(List<KeyValuePair<decimal, double>> lines) { }

		/// <summary>
		/// The prices of the shown levels of the tool's last two points: level 0 at the last point, level 1 at the
		/// point before it, levels up to 1 a retracement of that move and the extensions (1.18, 1.27, 1.618) the move
		/// carried on from level 1 beyond level 0. Null when no level is shown.
		/// </summary>
		public List<FiboLevelPrice> GetLastNumbers()
		{
			var shown = Numbers.Where(n => n.Show).ToList();
			if (shown.Count == 0 || PlotedPoints.Count < 2) return null;
			var from = PlotedPoints[PlotedPoints.Count - 2].Y;
			var to = PlotedPoints[PlotedPoints.Count - 1].Y;
			return shown.Select(n => new FiboLevelPrice(n.Number, n.Number <= 1 ? to - (to - from) * n.Number : from + (to - from) * n.Number)).ToList();
		}
	}

	public class FiboLevelPrice
	{
		public FiboLevelPrice(double number, double price) { Number = number; Price = price; }
		public double Number { get; }
		public double Price { get; }
	}

	public class AndrewsPitchfork : LineStudy { [DialogProperty] public PitchforkLevels Levels { get; set; } = new PitchforkLevels(); }

	/// <summary>One Fibonacci level of a drawing; two levels with the same settings are equal.</summary>
	public class FiboNumber
	{
		public FiboNumber(bool show, double number, Color color) { Show = show; Number = number; Color = color; }
		public bool Show { get; }
		public double Number { get; }
		public Color Color { get; }
		public override bool Equals(object obj) => obj is FiboNumber other && Show == other.Show && Number.Equals(other.Number) && Color == other.Color;
		public override int GetHashCode() => Number.GetHashCode() ^ Color.GetHashCode() ^ Show.GetHashCode();
	}

	/// <summary>The levels of a Fibonacci drawing; two lists with equal levels in the same order are equal.</summary>
	public class FibonacciNumbers : List<FiboNumber>
	{
		public override bool Equals(object obj) => obj is FibonacciNumbers other && this.SequenceEqual(other);
		public override int GetHashCode() => this.Aggregate(Count, (hash, n) => hash * 31 + n.GetHashCode());
	}

	public class PitchforkLevel
	{
		public PitchforkLevel(bool show, double level, Color color) { Show = show; Level = level; Color = color; }
		public bool Show { get; }
		public double Level { get; }
		public Color Color { get; }
	}

	public class PitchforkLevels : List<PitchforkLevel> { }

	/// <summary>A Fibonacci drawing; a new one shows the textbook levels of its kind.</summary>
	public class FibonacciTool : TextLineStudy, IFiboDrawing
	{
		protected FibonacciTool(params double[] levels) { Numbers.AddRange(levels.Select(level => new FiboNumber(true, level, Colors.Black))); }
		[DialogProperty] public FibonacciNumbers Numbers { get; set; } = new FibonacciNumbers();
		[DialogProperty] public bool Extended { get; set; }
	}

	public class FibonacciRetracements : FibonacciTool { public FibonacciRetracements() : base(0, 0.236, 0.382, 0.5, 0.618, 0.786, 1) { } }
	public class FibonacciRetracementsLORRIRIA : FibonacciTool { public FibonacciRetracementsLORRIRIA() : base(0, 0.236, 0.382, 0.5, 0.618, 0.786, 1, 1.272, 1.618, 2.618, 4.236) { } }
	public class FibonacciArcs : FibonacciTool { public FibonacciArcs() : base(0.382, 0.5, 0.618) { } }
	public class FibonacciExpansion : FibonacciTool { public FibonacciExpansion() : base(0.618, 1, 1.618, 2.618) { } }
	public class FibonacciTimeZones : FibonacciTool { public FibonacciTimeZones() : base(1, 2, 3, 5, 8, 13, 21, 34) { } }
	public class FibonacciFan : FibonacciTool { public FibonacciFan() : base(0.382, 0.5, 0.618) { } }
	public class FibonacciChannel : FibonacciTool { public FibonacciChannel() : base(0, 0.618, 1, 1.618, 2.618) { } }
	public class ElliottWave : LineStudy { }
	public class XABCD : LineStudy { }
	public class TrianglePattern : LineStudy { }
	public class HeadAndShoulders : LineStudy { }

	public class ECCountry
	{
		public string ShortName { get; set; }
		public string FullName { get; set; }
		public string Currency { get; set; }
		public void SetFlagByCurrency() { }
	}

	public class EconomicalEventMarkerArgs
	{
		public string Id { get; set; }
		public string IdUnique { get; set; }
		public string Name { get; set; }
		public DateTime Time { get; set; }
		public DateTime UtcTime { get; set; }
		public string Description { get; set; }
		public string Link { get; set; }
		public string LinkDescription { get; set; }
		public ECCountry Country { get; set; }
		public object Category { get; set; }
		public object Volatility { get; set; }
		public double? Actual { get; set; }
		public double? Previous { get; set; }
		public double? Consensus { get; set; }
		public double? Revision { get; set; }
		public string ActualDisplay { get; set; }
		public string PreviousDisplay { get; set; }
		public string ConsensusDisplay { get; set; }
		public string RevisionDisplay { get; set; }
		public bool IsTradeConfigured { get; set; }
		public bool IsTradingModularized { get; set; }
	}

	public enum DateToIndexResults { OK = 0, Success = 0, NoDates, BeforeFirstDate }

	/// <summary>The dates of a study's plotted points, so the study can be placed again on other bars.</summary>
	public class AnchorDetails
	{
		public DateTime[] X { get; set; } = new DateTime[0];
		public bool IsVisible { get; set; } = true;
		public Color? StrokeColor { get; set; }

		public string FormattedDetails
		{
			get { return string.Join(";", X.Select(d => d.Ticks)); }
			set { X = value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(t => new DateTime(long.Parse(t))).ToArray(); }
		}

		public bool ObtainDetailsFrom(IChart chart, LineStudy study, TimeSpan timeFrame)
		{
			var dates = GetChartDates(chart);
			var x = study.PlotedPoints.Select(p => IndexToDate(dates, timeFrame, p.X)).ToArray();
			if (x.Any(d => d == null)) return false;
			X = x.Select(d => d.Value).ToArray();
			return true;
		}

		public static DateTime[] GetChartDates(IChart chart) => Enumerable.Range(0, chart.RecordCount).Select(i => chart.GetTimestampByIndex(i).Value).ToArray();

		/// <summary>Date at a (fractional) record index; past the last bar it steps on by the time frame.</summary>
		public static DateTime? IndexToDate(DateTime[] dates, TimeSpan timeFrame, double index)
		{
			if (dates.Length == 0 || index < 0) return null;
			var whole = Math.Min((int)index, dates.Length - 1);
			return dates[whole] + TimeSpan.FromTicks((long)((index - whole) * timeFrame.Ticks));
		}

		/// <summary>Record index of a date, fractional between bars and past the last bar; dates before the first bar have none.</summary>
		public static DateToIndexResults DateToIndex(DateTime date, DateTime[] dates, TimeSpan timeFrame, out double? index)
		{
			index = null;
			if (dates.Length == 0) return DateToIndexResults.NoDates;
			if (date < dates[0]) return DateToIndexResults.BeforeFirstDate;
			var found = Array.BinarySearch(dates, date);
			var before = found >= 0 ? found : ~found - 1;
			var step = found >= 0 || timeFrame.Ticks == 0 ? 0 : (date - dates[before]).Ticks / (double)timeFrame.Ticks;
			index = before + (before < dates.Length - 1 ? Math.Min(step, 1) : step);
			return DateToIndexResults.OK;
		}
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DialogPropertyAttribute : Attribute { }

	/// <summary>
	/// A property grid shows a drawing's dialog settings only: its other members (key, panel, points, tags, alert...)
	/// are not browsable there, though they stay readable.
	/// </summary>
	class DialogPropertiesProvider : TypeDescriptionProvider
	{
		public DialogPropertiesProvider() : base(TypeDescriptor.GetProvider(typeof(object))) { }

		public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance) => new Descriptor(base.GetTypeDescriptor(objectType, instance));

		class Descriptor : CustomTypeDescriptor
		{
			public Descriptor(ICustomTypeDescriptor parent) : base(parent) { }

			public override PropertyDescriptorCollection GetProperties() => GetProperties(null);

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) =>
				new PropertyDescriptorCollection(base.GetProperties().Cast<PropertyDescriptor>()
					.Select(p => p.Attributes[typeof(DialogPropertyAttribute)] != null ? p : TypeDescriptor.CreateProperty(p.ComponentType, p, BrowsableAttribute.No))
					.Where(p => attributes == null || attributes.All(a => a.Match(p.Attributes[a.GetType()]))).ToArray());
		}
	}

	public static class StudyTypeExtensions
	{
		public static string GetEnumDescription(this LineStudy.StudyTypeEnum value) => value.ToString();
	}
}

namespace ModulusFE.LineStudies.ImageObject
{
	public enum ImageAlign { Center }
}
