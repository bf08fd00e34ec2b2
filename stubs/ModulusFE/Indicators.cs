// Stand-in for the chart indicators of the ModulusFE StockChartX charting library (namespace ModulusFE.Indicators):
// an indicator is a series that keeps its parameter definitions and values; painting helpers are inert.
using System.Collections.Generic;
using System.Windows.Media;
using IndicatorParameter = ModulusFE.StockChartX_IndicatorsParameters.IndicatorParameter;

namespace ModulusFE.Indicators
{
	public class Indicator : Series
	{
		public Indicator(string name, ChartPanel panel) : base(name, SeriesTypeEnum.Line, SeriesTypeOHLC.Close, panel) { }

		public List<object> _params = new List<object>();
		public List<IndicatorParameter> IndicatorParams { get; } = new List<IndicatorParameter>();
		public IndicatorType IndicatorType { get; internal set; } = IndicatorType.Custom;
		public object GetParameterValue(int index) => _params[index];
		public void SetParameterValue(int index, object value) => _params[index] = value;

		public double?[] HeikenShiData { get; set; }
		public SolidColorBrush StrokeColorBrush => new SolidColorBrush(StrokeColor);
		public double StrokeThickness { get; set; } = 1;
		public LinePattern StrokePattern { get; set; }
		public int CustomDrawTypeIndex { get; set; }
		public IndicatorDrawType DrawType { get; set; }
		public IndicatorDisplayType DisplayType { get; set; }
		public byte ShadePanelOpacity { get; set; }
		public byte FillAreaOpacity { get; set; }
		public double Opacity { get; set; } = 1;
		public Color? UpColor { get; set; }
		public Color? DownColor { get; set; }
		public bool IsSupplyAndDemand { get; set; }
		public string TitleCustomText { get; set; }
		public SeriesTitleType TitleType { get; set; }
	}

	public class CustomIndicator : Indicator
	{
		public CustomIndicator(string name, ChartPanel panel) : base(name, panel) { }

		public void AddParameter(string name, ParameterType parameterType, object defaultValue, System.Type valueType)
		{
			IndicatorParams.Add(new IndicatorParameter { Name = name, ParameterType = parameterType, DefaultValue = defaultValue, ValueType = valueType });
			_params.Add(defaultValue);
		}

		public bool IsTwin { get; set; }
		public bool IsPivot { get; set; }
		public bool IsIchimoku { get; set; }
		public bool IsSmoothedLine { get; set; }
		public bool Restored { get; set; }
		public bool ShowCurrentPivits { get; set; }
		public bool ForceOscilatorPaint { get; set; }
		public string CustomDrawText { get; set; }
		public string CustomDrawFontName { get; set; }
		public double CustomDrawFontSize { get; set; }
		public IchimokuCloudPaintHelper IchimokuCloudPaintHelper { get; set; }
		public void FullResetFillArea() { }
		public void FullResetCustomDrawHelper() { }
		public void FullResetSDDrawHelper() { }
	}

	public class IchimokuCloudPaintHelper
	{
		public IchimokuCloudPaintHelper(CustomIndicator main, CustomIndicator spanA, CustomIndicator spanB) { }
		public void FullReset() { }
	}

	public enum PaintAtTimeOptions { Line, VerticalLines }

}
