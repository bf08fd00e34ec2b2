/*
 * Manages the drawings and indicator styling of the chart control. It starts new line studies and
 * arrow art tools from the current template's per-type styles, and copies style settings onto
 * studies. It also pushes indicator series and level-line properties onto chart objects, removes
 * pattern and preview objects, and switches between the loading image and the chart panel. Line
 * studies go through AddLineStudyOnChart, then DrawLineStudy, then
 * ApplyCurrentDrawingStyleSettings, which reads the Selected* values set earlier. The fields
 * _currentDrawing, _studyType, _artTool and _lastStudyType carry the drawing in progress between
 * these methods.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading;
using Microsoft.Win32;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.PaintObjects;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Custom_Controls;
using LORRIRIA.DataManager;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.TradeScript;
using LORRIRIA.CustomControls;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using Button = System.Windows.Controls.Button;
using MenuItem = System.Windows.Controls.MenuItem;
using Timer = System.Threading.Timer;
using UserControl = System.Windows.Controls.UserControl;
using System.Media;
using ModulusFE.Drawings;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.GridTrading;
using NLog;
using Color = System.Windows.Media.Color;
using SystemColors = System.Windows.SystemColors;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;
using Colors = System.Windows.Media.Colors;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using FileDialog = System.Windows.Forms.FileDialog;
using FontFamily = System.Windows.Media.FontFamily;
using UIElement = System.Windows.UIElement;
using LORRIRIA.KiBotXignite;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        private void RemoveATSSymbolFromChart()
        {
            // Keys are matched by position 0, so only objects whose key starts with this prefix
            // are removed.
            string prefix = @"PreviewTradingArrow_";
            // ToList copies the matches first, so removing objects does not change the collection
            // being enumerated.
            foreach (var t in StockChartX.LineStudiesCollection.Where(p => p.Key.IndexOf(prefix) == 0).ToList())
            {
                StockChartX.RemoveObject(t);
            }
            // Forces a redraw after all removals so the chart no longer shows the deleted objects.
            RefreshChartForce();
        }

        /// <summary>
        /// Copies parameters by position: Params[i].DefaultValue goes to parameter slot i of the
        /// chart indicator. The indicator must accept at least as many parameters as Params holds.
        /// </summary>
        private void SetIndicatorParams(Indicator ind, IndicatorEx indicator)
        {
            for (int i = 0; i < indicator.Params.Count; i++)
            {
                ind.SetParameterValue(i, indicator.Params[i].DefaultValue);
            }
        }
        /// <summary>
        /// Same positional copy as the overload above, but takes raw values, so slot i receives
        /// indicator[i] exactly as given.
        /// </summary>
        private void SetIndicatorParams(Indicator ind, List<object> indicator)
        {
            for (int i = 0; i < indicator.Count; i++)
            {
                ind.SetParameterValue(i, indicator[i]);
            }
        }
        private void AddPatterns(Pattern pattern)
        {
            // The progress window is created before the worker starts so it exists when the
            // background work begins.
            _progressBar = new wndProgressBar {Label = "Scanning Chart..."};
           
            var bw = new BackgroundWorker();
            bw.DoWork += BwOnDoWork;
            bw.RunWorkerCompleted += BwOnRunWorkerCompleted;
            // The pattern is passed as the worker argument. The worker is started before
            // ShowDialog because ShowDialog blocks this method until the window closes.
            bw.RunWorkerAsync(pattern);
            // Setting Owner keeps the modal progress window tied to the main window while the scan
            // runs.
            _progressBar.Owner = Core.GlobalCore.MainWindow;
            
            _progressBar.ShowDialog();
        }

        void UpdatePatternObjects(KeyValuePair<Pattern, List<string>> pattern)
        {
            // Each stored name may refer to a line study, a series, both or neither, so both
            // lookups are tried and each hit gets the pattern color.
            foreach (var prop in pattern.Value)
            {
                var line = StockChartX.GetLineStudy(prop);
                var series = StockChartX.GetSeriesByName(prop);
                if (line != null)
                {
                    line.Stroke = SolidColorBrushCache.GetBrush(pattern.Key.Color);
                }

                if (series != null)
                {
                    series.StrokeColor = pattern.Key.Color;
                }
            }
        }

        void RemovePatternObjects(string path)
        {
            // FirstOrDefault on a dictionary yields a default pair with a null Value when no path
            // matches, which the null check below relies on.
            var pattern = _patterns.FirstOrDefault(p => p.Key.Path.Equals(path));
            if (pattern.Value != null)
            {

                // Both series and object removal are called for every name, because a name may
                // belong to either kind of chart object.
                foreach (var prop in pattern.Value)
                {
                    StockChartX.RemoveSeries(prop);
                    StockChartX.RemoveObject(prop);
                }

                // The dictionary entry is dropped only after its chart objects are gone, so a
                // missing path leaves the dictionary unchanged.
                _patterns.Remove(pattern.Key);
            }
        }

        private void UpdateIndicatorSeries(List<SeriesProperty> properties,string name,bool showValues = false)
        {
            StockChartX.Update();
            foreach (var series in properties)
            {
                // Chart indicator names are built as "name seriesName" and trimmed. For example,
                // name "MACD" with series "Signal" gives "MACD Signal", and an empty series name
                // gives "MACD". Series without a matching indicator are skipped.
                Indicator ind = StockChartX.IndicatorsCollection.FirstOrDefault(p => p.Name.Equals(string.Format("{0} {1}",name, series.Name).Trim()));
                if (ind != null)
                {
                    ind.StrokeColor = series.Color;
                    ind.StrokePattern = series.Style;
                    ind.StrokeThickness = series.Thickness;
                    ind.Visible = series.Show;
                    ind.CustomDrawTypeIndex = series.CustomDrawTypeIndex;
                    ind.DrawType = series.DrawType;
                    ind.DisplayType = series.DisplayType;
                    ind.ShadePanelOpacity = series.ShadeOpacity;
                    ind.FillAreaOpacity = series.FillAreaOpacity;
                    // For supply and demand indicators, the zone settings replace the generic
                    // values. Opacity takes the active-zone opacity, and FillAreaOpacity, set just
                    // above, is overwritten with the expired-zone opacity.
                    if (ind.IsSupplyAndDemand)
                    {
                        ind.UpColor = series.DemandColor;
                        ind.DownColor = series.SupplyColor;
                        ind.Opacity = series.SDActiveZoneOpacity;
                        ind.FillAreaOpacity = series.SDExpiredZoneOpacity;
                    }

                    // isFirst is true for the series at the first list position. Only that series
                    // may receive the custom title text.
                    CheckIndicatorTitile(ind, name, properties.IndexOf(series)==0, showValues);
                    _indManager.SeriesPropertiesChanged(ind.Name);
                }
            }
        }

        private void CheckIndicatorTitile(Indicator indicator, string name,bool isFirst, bool showValues = false)
        {
            // Only indicators whose name starts with this prefix get title handling. All others
            // always show values in their title.
            if (indicator.Name.IndexOf("LORRIRIACustom_") == 0)
            {
                // A trailing "_1" is stripped for the title of the first series. For example, name
                // "MyInd_1" gives TitleCustomText "MyInd", while "MyInd_2" leaves the title text
                // unchanged.
                if (isFirst && name.Substring(name.Length - 2) == "_1")
                {
                    indicator.TitleCustomText = name.Substring(0, name.Length - 2);
                }
                indicator.TitleType = showValues ? SeriesTitleType.Value : SeriesTitleType.Title;
            }
            else
            {
                indicator.TitleType = SeriesTitleType.Value;
            }
        }

        private void UpdateIndicatorLines(List<IndicatorLineProperty> properties,string name, CustomCalculatedIndicator indicator)
        {
            StockChartX.Update();
            foreach (var line in properties)
            {
                // Level lines are found among line studies by PlotName, while the stored
                // definition below is matched by Name.
                LineStudy study = StockChartX.LineStudiesCollection.FirstOrDefault(p => p.Key.Equals(line.PlotName.Trim()));
                if (study != null)
                {
                    // Hidden lines are not removed. They get a transparent brush and zero
                    // thickness so the study can be shown again later.
                    study.Stroke = line.Show ? new SolidColorBrush(line.Color) : Brushes.Transparent;
                    study.StrokeType = line.Style;
                    study.StrokeThickness = line.Show ? line.Thickness : 0;
                    // Both points are set to the same y value, so the study draws as a flat
                    // horizontal line at line.Value.
                    study.SetXYValues(0, line.Value, 0, line.Value);
                    study.Selectable = false;
                    
                }

                // Writes the edited values back into the indicator's own line list, so the stored
                // definition matches what is drawn.
                IndicatorLineProperty prop = indicator.Lines.FirstOrDefault(p => p.Name == line.Name);
                if (prop != null)
                {
                    prop.Value = line.Value;
                    prop.Color = line.Color;
                    prop.Thickness = line.Thickness;
                    prop.Style = line.Style;
                    prop.Show = line.Show;
                }
            }
        }

        /// <summary>
        /// Starts drawing a line study of the given type. Returns null without drawing when the
        /// template has no style for that type. Every existing study is deselected first.
        /// </summary>
        private LineStudy AddLineStudyOnChart(LineStudy.StudyTypeEnum studyType)
        {
            _currentDrawing = null;

            var currentStyle = LastTemplate.AppDrawingsStyle.GetStyleByType(studyType);
            if (currentStyle == null)
                return null;
            foreach (LineStudy lineStudy in StockChartX.LineStudiesCollection)
            {
                lineStudy.Selected = false;
            }
            // Color is reset to the template color only when the tool type changes, so a color
            // picked for the same tool carries over to the next drawing. Thickness and pattern are
            // reset every time.
            if (_lastStudyType != studyType)
            {
                SelectedColor = currentStyle.Color;
                _lastStudyType = studyType;
            }
            SelectedThickness = (int)currentStyle.Thickness;
            if (currentStyle is LineStyle)
            {
                SelectedLinePattern = ((LineStyle) currentStyle).Pattern;
            }
            else
            {
                // Style kinds other than LineStyle carry no pattern, so drawings of those types
                // start solid.
                SelectedLinePattern = LinePattern.Solid;
            }
            return DrawLineStudy(studyType);
          }

        private LineStudy DrawLineStudy(LineStudy.StudyTypeEnum studyType)
        {
            // Crosshair and info box are turned off before the study is added, so mouse input goes
            // to the new drawing.
            IsCrosshairActive = false;
            IsInfoBoxActive = false;
            if (MagnetTool)
            {
                StockChartX.HighlitedBarColor = new SolidColorBrush(LastTemplate.MagnetToolColor);
              }
            _studyType = studyType;
            // None marks the drawing in progress as a line study rather than an arrow art tool.
            _artTool = ArtToolType.None;
            object[] parameters = new object[] { };
            IsInfoBoxActive = false;
            IsCrosshairActive = false;
            // A deep copy is taken, so changes made to the style here cannot alter the template.
            // It is used only for the initial brush, which falls back to red when no style exists.
            var style = LastTemplate.AppDrawingsStyle.GetStyleByType(studyType).DeepCloneBySerialization(BaseStyleSetting.KnownTypes);

           _currentDrawing = StockChartX.AddLineStudy(studyType, StockChartX.GenerateUniqueName(studyType.ToString()), SolidColorBrushCache.GetBrush(style != null ? style.Color : Colors.Red), parameters);
            // New drawings start anchored or not according to the chart-wide default.
            _currentDrawing.IsAnchored = _anchoredByDefault;
            if (_currentDrawing is HorizontalLine)
            {
                ((HorizontalLine)_currentDrawing).IsStock = SelectedSymbol.IsStock;
            }
            
            // Applies the Selected* values and the type-specific style settings before the user
            // places the study.
            ApplyCurrentDrawingStyleSettings();

            if (_currentDrawing is IAutoTool)
            {
                StockChartX.HighlitedBarColor = SolidColorBrushCache.GetBrush(LastTemplate.MagnetToolColor);
            }
            try
            {
                // Builds the analytics feature name from the type name. For example, "AutoTrendUp"
                // becomes "SmartTrendUp" and then "SmartTrend". Replace removes every "Up" in the
                // name, not only the trailing one.
                String feature = studyType.ToString();

                if (feature.StartsWith("Auto"))
                {
                    feature = feature.Replace("Auto", "Smart");
                }

                if (feature.StartsWith("Smart") && feature.EndsWith("Up"))
                {
                    feature = feature.Replace("Up", "");
                }

                if (studyType == LineStudy.StudyTypeEnum.StaticTextSequence)
                    feature = "12345Label";

                // Failures in tracking are swallowed so the new drawing is still returned.
                AnalyticHelper.TrackFeature(GetToolGroup(studyType), feature);
            }
            catch { }
            return _currentDrawing;
        }

        private void ShowAddMatrixWindow()
        {
            // Indicator alerts and object alerts are merged into one list and offered to the grid
            // trading dialog.
            List<Alert> indicatorSignals = new List<Alert>(_indicatorAlertContainer.Alerts.ToList());
            indicatorSignals.AddRange(_objectAlertContainer.Alerts.ToList());

            var window = new wndGridTrading(Symbol, Core.GlobalCore.GridTradingManager.TryGetTradingSet(Symbol),0, indicatorSignals);
            bool? result = window.ShowDialog();
            // The matrix is added only when the dialog returns true and its view model holds a
            // trading set. Cancel or close leaves the manager unchanged.
            if (result.HasValue && result.Value)
            {
                var viewModel = window.DataContext as GridTradingSetViewModel;
                if (viewModel != null && viewModel.TradingSet != null)
                {
                    Core.GlobalCore.GridTradingManager.AddMatrix(viewModel.TradingSet,viewModel.AlertEmptyCopy);
                }
            }
        }

        /// <summary>
        /// Maps a study type to its analytics group for DrawLineStudy. Types not listed fall
        /// through to Other.
        /// </summary>
        private EFeatureGroup GetToolGroup(LineStudy.StudyTypeEnum studyType)
        {
            switch (studyType)
            {
                case LineStudy.StudyTypeEnum.RectangleFanPlus:
                case LineStudy.StudyTypeEnum.BackwardFib:
                case LineStudy.StudyTypeEnum.VerticalRyanFib:
                case LineStudy.StudyTypeEnum.UpRyanFib:
                case LineStudy.StudyTypeEnum.DownRyanFib:
                case LineStudy.StudyTypeEnum.EllipseFib:
                case LineStudy.StudyTypeEnum.SpiralFib:
                    return EFeatureGroup.FibonacciEnhancedSuite;
                case LineStudy.StudyTypeEnum.TrendUp:
                case LineStudy.StudyTypeEnum.TrendDown:
                case LineStudy.StudyTypeEnum.Linear:
                case LineStudy.StudyTypeEnum.FibFanOpen:
                case LineStudy.StudyTypeEnum.FibFanClosed:
                case LineStudy.StudyTypeEnum.BaseLine:
                case LineStudy.StudyTypeEnum.FibonacciFan:
                case LineStudy.StudyTypeEnum.SineWave:
                case LineStudy.StudyTypeEnum.AutoFiboBase:
                    return EFeatureGroup.ClassicTools;
                case LineStudy.StudyTypeEnum.StaticTextX:
                case LineStudy.StudyTypeEnum.StaticTextZ:
                case LineStudy.StudyTypeEnum.FiboProjection:
                case LineStudy.StudyTypeEnum.SemiCircleFibo:
                case LineStudy.StudyTypeEnum.FibFanOpenUp:
                case LineStudy.StudyTypeEnum.FibFanOpenDown:
                case LineStudy.StudyTypeEnum.StaticTextSequence:
                case LineStudy.StudyTypeEnum.AutoABCDToolUp:
                case LineStudy.StudyTypeEnum.AutoABCDToolDown:
                    return EFeatureGroup.MitSuite;

                case LineStudy.StudyTypeEnum.Ellipse:
                case LineStudy.StudyTypeEnum.Marker:
                case LineStudy.StudyTypeEnum.Square:
                case LineStudy.StudyTypeEnum.Tape:
                    return EFeatureGroup.ChartMarker;
            }

            return EFeatureGroup.Other;
        }

        /// <summary>
        /// Applies a style to a study piece by piece. Each check below tests the study's and the
        /// style's capabilities separately, so one study can receive several groups of settings.
        /// Checks whose types do not match change nothing.
        /// </summary>
        internal static void ApplyStyleSettingsToLineStudy(LineStudy lineStudy, BaseStyleSetting style)
        {
            lineStudy.Opacity = style.Opacity;
            if (lineStudy is ITextAble)
            {
                ITextAble text = (ITextAble) lineStudy;
                // interface to get and set the FontSize across controls
                if (style is IFontSizeLineStyle)
                {
                    // A style with an explicit font size wins. For a plain TextStyle, the
                    // thickness serves as the font size and is truncated, so 12.7 becomes 12.
                    text.FontSize = ((IFontSizeLineStyle) style).FontSize;
                }
                else if (style is TextStyle)
                {
                    text.FontSize = (int)(((TextStyle) style).Thickness);
                }
            }
            if (lineStudy is IShapeAble)
            {
                IShapeAble shape = (IShapeAble)lineStudy;
                if (style is IFilledLineStyle)
                {
                    shape.Fill = SolidColorBrushCache.GetBrush(((IFilledLineStyle)style).FillColor);
                }
            }
            if (lineStudy is IExtendedLineStudy)
            {
                IExtendedLineStudy extend = (IExtendedLineStudy) lineStudy;
                if (style is IExtendedLineStyle)
                {
                    extend.Extended = ((IExtendedLineStyle) style).Extended;
                }
            }
            if (lineStudy is IShowPrice)
            {
                IShowPrice shp = (IShowPrice) lineStudy;
                if (style is IShowPriceLineStyle)
                {
                    shp.ShowPrice = ((IShowPriceLineStyle) style).ShowPrice;
                }
            }
            if (lineStudy is ABCDTools && style is ABCDToolsStyle)
            {
                ABCDTools abcd = (ABCDTools) lineStudy;
                ABCDToolsStyle st = (ABCDToolsStyle) style;
                abcd.FontSize = st.FontSize;
                abcd.StrokeUp = SolidColorBrushCache.GetBrush(st.Color);
                abcd.StrokeDown = SolidColorBrushCache.GetBrush(st.DownColor);
            }
            if (lineStudy is KingsCrown && style is KingsCrownStyle)
            {
                KingsCrown crown = (KingsCrown)lineStudy;
                KingsCrownStyle st = (KingsCrownStyle)style;
                crown.FontSize = st.FontSize;
                crown.Stroke = SolidColorBrushCache.GetBrush(st.Color);
                crown.Stroke2 = SolidColorBrushCache.GetBrush(st.Color2);
                crown.Stroke3 = SolidColorBrushCache.GetBrush(st.Color3);
                crown.Fill = SolidColorBrushCache.GetBrush(st.FillColor);
            }
            if (lineStudy is StaticText && style is StaticTextStyle)
            {
                StaticText text = (StaticText)lineStudy;
                StaticTextStyle st = (StaticTextStyle)style;
                text.FontName = st.FontName;
                text.FontStyle = st.Italic ? FontStyles.Italic : FontStyles.Normal;
                text.FontWeight = st.Bold ? FontWeights.Bold : FontWeights.Normal;
            }

            // There are two fibo paths. A FibonacciToolStyle rebuilds the level list completely,
            // taking visibility, value and color from the style.
            IFiboDrawing fibo = lineStudy as IFiboDrawing;
            FibonacciToolStyle fiboStyle = style as FibonacciToolStyle;
            if (fibo != null && fiboStyle != null)
            {
                fibo.Numbers.Clear();
                foreach (FiboLevels.Level level in fiboStyle.Levels.Levels)
                {
                    fibo.Numbers.Add(new FiboNumber(level.IsUsed, level.Value, level.Color));
                }

                fibo.Extended = fiboStyle.Extended;
                fibo.FontSize = fiboStyle.FontSize;

            }
            else if (fibo != null)
            {
                // This style only recolors the existing levels by index and keeps their visibility
                // and value. The count is the smaller of the two lists, so 5 style levels and 8
                // current numbers leave 5 numbers.
                var fibStyle = style as LORRIRIAFibonacciToolStyle;
                if (fibStyle != null)
                {
                    var numbers = new FibonacciNumbers();
                    for (int i = 0; i < fibStyle.Levels.Levels.Count() && i < fibo.Numbers.Count; i++)
                    {
                        numbers.Add(new FiboNumber(fibo.Numbers[i].Show,
                            fibo.Numbers[i].Number, fibStyle.Levels.Levels[i].Color));
                    }
                    fibo.Numbers = numbers;
                }

            }

            AndrewsPitchfork pitchfork = lineStudy as AndrewsPitchfork;
            AndrewsPitchforkStyle pitchforkStyle = style as AndrewsPitchforkStyle;
            if (pitchfork != null && pitchforkStyle != null)
            {
                // Pitchfork levels are cleared and rebuilt from the style, so the study ends up
                // with exactly the style's levels.
                pitchfork.Levels.Clear();
                foreach (FiboLevels.Level level in pitchforkStyle.Levels.Levels)
                {
                    pitchfork.Levels.Add(new PitchforkLevel(level.IsUsed, level.Value,level.Color));
                }
            }
            if (lineStudy is IHorizontalGroup)
            {
                ApplySettingsToAutoLine(lineStudy, style, 0);
            }

            AutoTrendUp autoTrend = lineStudy as AutoTrendUp;
            AutoTrendUpStyle autoTrendStyle = style as AutoTrendUpStyle;
            if (autoTrend != null && autoTrendStyle != null)
            {
                autoTrend.Stroke = SolidColorBrushCache.GetBrush(autoTrendStyle.Color);
                autoTrend.StrokeThickness = autoTrendStyle.Thickness;
                autoTrend.StrokeType = autoTrendStyle.Pattern;
            }

            // The as casts yield null when the types do not match, and ApplyAutoFibStyle then
            // returns without changes.
            AutoABCDUpTool autoABCD = lineStudy as AutoABCDUpTool;
            AppAutoABCDToolStyle appAutoABCDStyle = style as AppAutoABCDToolStyle;
            ApplyAutoFibStyle(autoABCD,appAutoABCDStyle);
            
        }

        /// <summary>
        /// Copies stroke, font, fill colors and opacity from the style. Level colors are then
        /// applied by index over the shorter of the two lists, keeping each level's existing
        /// visibility and value.
        /// </summary>
        private static void ApplyAutoFibStyle(AutoABCDUpTool lineStudy, AppAutoABCDToolStyle style)
        {
            if (lineStudy == null || style == null)
            {
                return;
            }

            lineStudy.Stroke = SolidColorBrushCache.GetBrush(style.Color);
            lineStudy.StrokeThickness = style.Thickness;
            lineStudy.StrokeType = style.Pattern;

            lineStudy.FontSize = style.FontSize;

            lineStudy.FillOpacity = style.FillOpacity;
            lineStudy.FillUpStroke = style.FillUpColor;
            lineStudy.FillDownStroke = style.FillDownColor;
            lineStudy.AutoDownFillUpStroke = style.AutoDownFillUpColor;
            lineStudy.AutoDownFillDownStroke = style.AutoDownFillDownColor;

            FibonacciNumbers numbers = new FibonacciNumbers();
            for (int i = 0; i < style.Levels.Levels.Count() && i < lineStudy.Numbers.Count; i++)
            {
                numbers.Add(new FiboNumber(lineStudy.Numbers[i].Show,
                    lineStudy.Numbers[i].Number, style.Levels.Levels[i].Color));
            }
            lineStudy.Numbers = numbers;
        }

        /// <summary>
        /// Does nothing without a core or a current drawing, or once the drawing has been drawn, so
        /// only a study still being placed takes these settings.
        /// </summary>
        private void ApplyCurrentDrawingStyleSettings()
        {
            if (_core == null)
            {
                return;
            }
            if (_currentDrawing == null)
            {
                return;
            }

            if (_currentDrawing._drawn)
            {
                return;
            }

            var style = LastTemplate.AppDrawingsStyle.GetStyleByType(_currentDrawing.StudyType).DeepCloneBySerialization(BaseStyleSetting.KnownTypes);
            // Order matters. Stroke and thickness come from the Selected* values but may be
            // overwritten by type-specific style settings, such as AutoTrendUp's stroke.
            // StrokeType is set last, so SelectedLinePattern always wins over a style pattern.
            _currentDrawing.Stroke = SolidColorBrushCache.GetBrush(SelectedColor);
            _currentDrawing.StrokeThickness = SelectedThickness;
            ApplyStyleSettingsToLineStudy(_currentDrawing, style);
            _currentDrawing.StrokeType = SelectedLinePattern;
        }

        /// <summary>
        /// Resets the Selected* values from the template style of the selected object type. Any
        /// exception, such as a missing style, is swallowed and the previous values stay. The
        /// pattern changes only for LineStyle styles and is otherwise kept.
        /// </summary>
        public void ApplyDefaultStyle()
        {
            try
            {
                BaseStyleSetting style = LastTemplate.AppDrawingsStyle.GetStyleByType(SelectedObjectType).
                    DeepCloneBySerialization(BaseStyleSetting.KnownTypes);

                SelectedThickness = (int)style.Thickness;
                SelectedColor = style.Color;

                if (style is LineStyle)
                {
                    SelectedLinePattern = ((LineStyle)style).Pattern;
                }
            }
            catch
            {
            }
        }
        private void AddArrow(ArtToolType type)
        {
            // A text drawing still being edited has its edit box closed and is released, so it
            // does not stay in edit mode when the arrow tool starts.
            StaticText text = _currentDrawing as StaticText;
            if (text != null)
            {
                text.HideEditTextBox();
                _currentDrawing = null;
            }
            foreach (LineStudy lineStudy in StockChartX.LineStudiesCollection)
            {
                lineStudy.Selected = false;
            }
            OnSelectedObjectStyleChanged();
            DrawArrow(type);
        }

        private void DrawArrow(ArtToolType type)
        {
            // The style may be null. The arrow then keeps the thickness and opacity given by
            // AddArtTool.
            BaseStyleSetting currentStyle = LastTemplate.AppDrawingsStyle.GetArtToolStyleByType(type);
            IsCrosshairActive = false;
            IsInfoBoxActive = false;
            // Arrow color comes straight from SelectedColor, not from the art tool style.
            SolidColorBrush brush = SolidColorBrushCache.GetBrush(SelectedColor);
            _artTool = type;
            _studyType = LineStudy.StudyTypeEnum.ArtTool;
            string name = StockChartX.GenerateUniqueName(LineStudy.StudyTypeEnum.ArtTool.ToString());
            ArtToolType tempType = type;
            // Vertical arrows keep their own type as the tool type but pass the plain Up or Down
            // direction as the extra argument.
            if (type == ArtToolType.VerticalArrowUp)
            {
                tempType = ArtToolType.Up;
            }
            else if (type == ArtToolType.VerticalArrowDown)
            {
                tempType = ArtToolType.Down;
            }
            LineStudy lineStudy = StockChartX.AddArtTool(type, name, brush, tempType);
            lineStudy.IsAnchored = _anchoredByDefault;

            if (currentStyle != null)
            {
                lineStudy.StrokeThickness = (int)currentStyle.Thickness;
                lineStudy.Opacity = currentStyle.Opacity;
            }

            try
            {
                AnalyticHelper.TrackFeature(EFeatureGroup.Arrows, type.ToString());
            }
            catch { }
        }

        private void ShowLoadingIcon()
        {
            // Marks the chart as not loaded and hides the panel, so the loading image is the only
            // thing shown.
            IsChartLoaded = false;
            imgChartLoading.Visibility = Visibility.Visible;
            chartPanel.Visibility = Visibility.Hidden;
        }

        private void HideLoadingIcon()
        {
            // The workspace flag is updated only when the window and its MWI parent exist.
            // Otherwise the previous value stays.
            if (_parentWindow != null && _parentWindow.MwiParent != null)
            {
                IsRegularWsp =! ParentWindow.MwiParent.IsExpertWorkspace;
            }
            imgChartLoading.Visibility = Visibility.Collapsed;
            chartPanel.Visibility = Visibility.Visible;
            IsChartLoaded = true;
            ApplyWatermark();
            // The trading system label and indicator sync run only when a trading system is
            // attached to this chart.
            if (AtsSystem != null)
            {
                ShowATSLabel();
                BeginSyncATSIndicators();
            }

            // A matrix label is shown only when the grid trading manager has matrix info for the
            // current symbol.
            SymbolMatrixInfo matrixInfo = Core.GlobalCore.GridTradingManager.GetMatrixInfo(SelectedSymbol.Name);
            if (matrixInfo != null)
            {
                UpdateMatrixLabel(matrixInfo.AlertName, false);
            }

            StockChartX.UpdateEventMarkers();
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // Any visibility change forces a full chart refresh.
            RefreshChartForce();
        }
    }
}
