/*
 * Builds the flat list of editable styles for a chart template: fixed tables pair each drawing
 * tool or label type with a display name, and the constructor walks them group by group, asking
 * the template's AppDrawingsStyle for the style of each type and wrapping it in an AppColorItem.
 * Items keeps the order in which the groups are added, and entries within a group keep the order
 * of their table. Only the candlestick and Power Fibonacci entries are added directly rather than
 * from a table, since each comes from its own getter on AppDrawingsStyle.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORRIRIA.Classes.AppColors;
using ModulusFE;
using ModulusFE.LineStudies;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// The colour page of the chart settings window: one entry per drawing tool, label and
    /// candlestick direction, holding the template's own style object, so editing an entry edits
    /// the template. Entries are grouped by Group in the window.
    /// </summary>
    public class AppColorsViewModel : ViewModelBase
    {
        private const string LineToolsGroup = "Line Tools";
        private const string PatternsGroup = "Patterns";
        private const string FiboToolsGroup = "Fibo Tools";
        private const string SmartToolsGroup = "Smart Tools";
        private const string LabelsGroup = "Labels";
        private const string CandlestickGroup = "Candlestick Tools";
        private const string OtherGroup = "Other";

        /// <summary>
        /// Each table is written as alternating type and name arguments to Entries; the order here
        /// is the order of the entries within their group.
        /// </summary>
        private static readonly List<KeyValuePair<LineStudy.StudyTypeEnum, string>> LineTools = Entries(
            LineStudy.StudyTypeEnum.TrendLine, "Trend Line",
            LineStudy.StudyTypeEnum.HorizontalLines, "Horizontal Line",
            LineStudy.StudyTypeEnum.VerticalLine, "Vertical Line",
            LineStudy.StudyTypeEnum.ParallelLines, "Parallel Lines",
            LineStudy.StudyTypeEnum.Circle, "Circle",
            LineStudy.StudyTypeEnum.Rectangle, "Rectangle",
            LineStudy.StudyTypeEnum.Freehand, "Free Hand Draw",
            LineStudy.StudyTypeEnum.TrendAngleLine, "Trend Angle",
            LineStudy.StudyTypeEnum.AndrewsPitchfork, "Andrews Pitchfork");

        private static readonly List<KeyValuePair<LineStudy.StudyTypeEnum, string>> Patterns = Entries(
            LineStudy.StudyTypeEnum.ABCDTool, "LORRIRIA ABCD Tool",
            LineStudy.StudyTypeEnum.KingsCrown, "Kings Crown",
            LineStudy.StudyTypeEnum.HeadAndShoulders, "Head And Shoulders",
            LineStudy.StudyTypeEnum.XabcdTools, "XABCD",
            LineStudy.StudyTypeEnum.TrianglePattern, "Triangle Pattern",
            LineStudy.StudyTypeEnum.ElliottWave, "Elliott Wave",
            LineStudy.StudyTypeEnum.ABCDLabel, "ABCD Label",
            LineStudy.StudyTypeEnum.LS12345Label, "12345 Label");

        private static readonly List<KeyValuePair<LineStudy.StudyTypeEnum, string>> FiboTools = Entries(
            LineStudy.StudyTypeEnum.LORRIRIAFibonaccis, "LORRIRIA Fibo Retracement",
            LineStudy.StudyTypeEnum.FibonacciRetracements, "Fibo Retracement",
            LineStudy.StudyTypeEnum.FibonacciFan, "Fibo Fan",
            LineStudy.StudyTypeEnum.FibonacciChannel, "Fibo Channel",
            LineStudy.StudyTypeEnum.FibonacciTimeZones, "Fibo TimeZone",
            LineStudy.StudyTypeEnum.FibonacciArcs, "Fibo Arc",
            LineStudy.StudyTypeEnum.FibonacciExpansion, "Fibo Expansion");

        private static readonly List<KeyValuePair<LineStudy.StudyTypeEnum, string>> SmartTools = Entries(
            LineStudy.StudyTypeEnum.AppAutoTrendUpTool, "Smart Trendline",
            LineStudy.StudyTypeEnum.AppAutoSupportLineStudy, "Smart Support Line",
            LineStudy.StudyTypeEnum.AppAutoResistanceLineStudy, "Smart Resistance Line",
            LineStudy.StudyTypeEnum.AppAutoPivotLineStudy, "Smart Pivot Line");

        private static readonly List<KeyValuePair<LineStudy.StudyTypeEnum, string>> Other = Entries(
            LineStudy.StudyTypeEnum.StaticText, "Text",
            LineStudy.StudyTypeEnum.LORRIRIAPicture, "Image");

        /// <summary>
        /// Labels are keyed by ArtToolType rather than LineStudy.StudyTypeEnum, so they cannot go
        /// through Entries or AddStudies and are added by their own loop in the constructor.
        /// </summary>
        private static readonly List<KeyValuePair<ArtToolType, string>> Labels = new List<KeyValuePair<ArtToolType, string>>
            {
                new KeyValuePair<ArtToolType, string>(ArtToolType.UpLabel, "Up"),
                new KeyValuePair<ArtToolType, string>(ArtToolType.DownLabel, "Down"),
                new KeyValuePair<ArtToolType, string>(ArtToolType.RightLabel, "Right"),
                new KeyValuePair<ArtToolType, string>(ArtToolType.LeftLabel, "Left"),
                new KeyValuePair<ArtToolType, string>(ArtToolType.BuyLabel, "Buy"),
                new KeyValuePair<ArtToolType, string>(ArtToolType.SellLabel, "Sell")
            };

        public AppColorsViewModel(ChartTemplate template)
        {
            // Items has to exist before the first AddStudies call, which appends to it.
            Items = new ObservableCollection<AppColorItem>();
            var styles = template.AppDrawingsStyle;

            // The order of these calls fixes the order of Items: Line Tools entries come first,
            // then Patterns, Fibo Tools, Smart Tools, Labels, Candlestick Tools and finally Other.
            AddStudies(styles, LineToolsGroup, LineTools);
            AddStudies(styles, PatternsGroup, Patterns);
            AddStudies(styles, FiboToolsGroup, FiboTools);
            AddStudies(styles, SmartToolsGroup, SmartTools);
            foreach (var label in Labels)
            {
                Items.Add(new AppColorItem(LabelsGroup, label.Value, styles.GetArtToolStyleByType(label.Key)));
            }
            // Candlestick colours are looked up by direction, not by study type, so they have no
            // table; Bearish is listed before Bullish.
            Items.Add(new AppColorItem(CandlestickGroup, "Bearish", styles.GetCandlestickStyle(CandleStickColorType.Bearish)));
            Items.Add(new AppColorItem(CandlestickGroup, "Bullish", styles.GetCandlestickStyle(CandleStickColorType.Bullish)));
            // Text and Image come from the Other table, and the Power Fibonacci entry is appended
            // after them, so it always ends the group; its style comes from a separate getter
            // rather than GetStyleByType.
            AddStudies(styles, OtherGroup, Other);
            Items.Add(new AppColorItem(OtherGroup, "Power Fibonacci Tool", styles.GeTradableSmartFibStyle()));
        }

        public ObservableCollection<AppColorItem> Items { get; private set; }

        /// <summary>
        /// Looks up each study type's style in the given AppDrawingsStyle and adds one item per
        /// table entry, all tagged with the same group.
        /// </summary>
        private void AddStudies(AppDrawingsStyle styles, string group, IEnumerable<KeyValuePair<LineStudy.StudyTypeEnum, string>> studies)
        {
            foreach (var study in studies)
            {
                Items.Add(new AppColorItem(group, study.Value, styles.GetStyleByType(study.Key)));
            }
        }

        /// <summary>
        /// Reads the arguments in pairs, a type at index i and its name at i + 1. For example
        /// (TrendLine, "Trend Line", VerticalLine, "Vertical Line") runs with i = 0 and i = 2 and
        /// gives two entries. The count must be even and each pair must hold a StudyTypeEnum
        /// followed by a string; otherwise the index or the cast throws while the static fields are
        /// built.
        /// </summary>
        private static List<KeyValuePair<LineStudy.StudyTypeEnum, string>> Entries(params object[] typesAndNames)
        {
            var entries = new List<KeyValuePair<LineStudy.StudyTypeEnum, string>>();
            for (var i = 0; i < typesAndNames.Length; i += 2)
            {
                entries.Add(new KeyValuePair<LineStudy.StudyTypeEnum, string>((LineStudy.StudyTypeEnum)typesAndNames[i], (string)typesAndNames[i + 1]));
            }
            return entries;
        }
    }

    /// <summary>
    /// One editable style of the colour page.
    /// </summary>
    public class AppColorItem
    {
        public AppColorItem(string group, string name, object style)
        {
            Group = group;
            Name = name;
            Style = style;
        }

        public string Group { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// The template's style object (a BaseStyleSetting, or the Power Fibonacci settings).
        /// </summary>
        public object Style { get; private set; }

        /// <summary>
        /// A control that shows the item without a template of its own displays the name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
