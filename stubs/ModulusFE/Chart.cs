// Stand-in for the series, panels and small data types of the ModulusFE StockChartX charting library (namespace ModulusFE).
// Series values live here, aligned with the chart's timestamps; drawing is inert.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ModulusFE.Indicators;

namespace ModulusFE
{
	public class Series
	{
		internal readonly List<double?> Data = new List<double?>();

		public Series(string name, SeriesTypeEnum seriesType, SeriesTypeOHLC ohlcType, ChartPanel panel)
		{
			Name = name;
			SeriesType = seriesType;
			Panel = panel;
		}

		public string Name { get; }
		public string FullName => Name;
		public ChartPanel Panel { get; internal set; }
		public int SeriesIndex { get; internal set; }
		public SeriesEntry SeriesEntry => new SeriesEntry { Series = this };
		public IEnumerable<double?> AllValues => Data.ToArray();
		public SeriesTypeEnum SeriesType { get; set; }
		public Color StrokeColor { get; set; } = Colors.White;
		public bool Visible { get; set; } = true;
		public bool Selectable { get; set; } = true;
		public TickBoxPosition TickBox { get; set; }
		public bool ShowArrowValue { get; set; }
		public bool IsAlertAttached { get; set; }
		public string AlertToolTip { get; set; }
		public bool DisplayIndicator { get { return displayIndicator; } set { displayIndicator = value; DisplayIndicatorChanged?.Invoke(this, System.EventArgs.Empty); } }
		bool displayIndicator = true;

		public event EventHandler DisplayIndicatorChanged;
		public event EventHandler IndicatorPaintedEvent;

		/// <summary>Raised when the series' last value is set; IsNewBar when that set added the bar.</summary>
		public event EventHandler<DataChangedEventArgs> DataChanged;

		internal void OnDataChanged(bool isLast, bool isNewBar, double? value)
		{
			if (isLast)
				DataChanged?.Invoke(this, new DataChangedEventArgs { IsNewBar = isNewBar, Value = value });
		}
	}

	public class SeriesEntry
	{
		public Series Series { get; set; }
	}

	public class ChartPanel : Canvas
	{
		internal double? YMax, YMin;

		public enum PositionType { None, AlignBottom, PercentageOfWindow }

		public ChartPanel(StockChartX chart, PositionType position)
		{
			Chart = chart;
		}

		internal StockChartX Chart { get; }
		public int Index { get; internal set; }
		public Canvas _rootCanvas => this;
		public TextBlock ChartPanelLabel { get; } = new TextBlock();
		public TextBlock ATSLabel { get; } = new TextBlock();
		public EventHandler ATSLabelDoubleClick;
		public Brush YAxesBackground { get; set; }
		public int YAxisScalePrecision { get; set; } = 2;
		/// <summary>Step between the Y axis' prices; 0 lets the chart choose (the axis is not drawn here).</summary>
		public double YAxisTickSize { get; set; }
		public string FormatYValueString { get; set; }
		public bool DraggingLock { get; set; }
		public List<Indicator> IndicatorsCollection => Chart.IndicatorsCollection.Where(i => i.Panel == this).ToList();
		public int SeriesCount => Chart.SeriesCollection.Count(s => s.Panel == this);

		public event EventHandler BeforPanelPaintedEvent;
		internal void OnBeforPanelPainted() => BeforPanelPaintedEvent?.Invoke(this, System.EventArgs.Empty);

		public void SetShade(string key, DateTime startDate, DateTime endDate, Color color) { }
		public void ClearPanelShade() { }
		public void ResetYScale() { YMax = YMin = null; }
		public double GetReverseY(double y) => (YMax ?? 0) - y / ActualHeight * ((YMax ?? 0) - (YMin ?? 0));
		public double GetY(double value) => ((YMax ?? 0) - value) / ((YMax ?? 0) - (YMin ?? 0)) * ActualHeight;
		public void RefreshTitileCollection() { }
		public void ResetBarInfoPanel() { }
	}

	public class PanelShadeItem
	{
		public string Index { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public DateTime StartBarDate { get; set; }
		public DateTime EndBarDate { get; set; }
		public Color Color { get; set; }
	}

	public class TimePoint
	{
		public DateTime DateTime { get; set; }
		public double Y { get; set; }
	}

	public class IndicatorSupplyNDemandItem
	{
		public Point StartPoint { get; set; }
		public TimePoint StartPointTime { get; set; }
		public Point EndPoint { get; set; }
		public TimePoint EndPointTime { get; set; }
		public double EntryLevel { get; set; }
		public bool Crossed { get; set; }
		public string PatternName { get; set; }
	}

	public class EventArgs<T> : System.EventArgs
	{
		public EventArgs(T data) { Data = data; }
		public T Data { get; }
	}

	public class DataChangedEventArgs : System.EventArgs
	{
		public bool IsNewBar { get; set; }
		public double? Value { get; set; }
	}

	public class DragDropLineStudyEventArgs : System.EventArgs
	{
		public LineStudies.LineStudy LineStudy { get; set; }
	}

	public class UserDrawingCompleteEventArgs : System.EventArgs
	{
	}

	public class EditIndicatorEventArgs : System.EventArgs
	{
		public string SeriesName { get; set; }
	}
}
