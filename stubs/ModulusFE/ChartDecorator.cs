// Stand-in for ChartDecorator of the ModulusFE StockChartX charting library (global namespace, assembly ModulusFE.StockChartX):
// a chart that forwards every IChart member to the chart it wraps. Derived decorators override the drawing calls
// (AddLineStudy, AddArtTool, CancelDrawing) to watch what the user draws.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;

public class ChartDecorator : IChart
{
	readonly IChart chart;

	public ChartDecorator(IChart chart)
	{
		this.chart = chart;
	}

	#region Data
	public string Symbol { get { return chart.Symbol; } set { chart.Symbol = value; } }
	public int RecordCount => chart.RecordCount;
	public int MaxRecords { get { return chart.MaxRecords; } set { chart.MaxRecords = value; } }
	public int ScalePrecision { get { return chart.ScalePrecision; } set { chart.ScalePrecision = value; } }
	public double Pips => chart.Pips;
	public double LastOrigClose { get { return chart.LastOrigClose; } set { chart.LastOrigClose = value; } }
	public DateTime LastOrigDate { get { return chart.LastOrigDate; } set { chart.LastOrigDate = value; } }
	public List<Series> SeriesCollection => chart.SeriesCollection;
	public List<Indicator> IndicatorsCollection => chart.IndicatorsCollection;
	public Series this[SeriesTypeOHLC type] => chart[type];
	public Series GetSeriesByName(string name) => chart.GetSeriesByName(name);
	public DateTime? GetTimestampByIndex(int index) => chart.GetTimestampByIndex(index);
	public int GetTimeStampIndex(DateTime date) => chart.GetTimeStampIndex(date);
	public double? GetValue(string name, int record) => chart.GetValue(name, record);
	public void AppendValue(string symbol, SeriesTypeOHLC type, DateTime date, double? value) => chart.AppendValue(symbol, type, date, value);
	public void AppendValue(string name, DateTime date, double? value) => chart.AppendValue(name, date, value);
	public void AppendOHLCVValues(string symbol, DateTime date, double open, double high, double low, double close, double volume, bool update) => chart.AppendOHLCVValues(symbol, date, open, high, low, close, volume, update);
	public void EditValue(string name, DateTime date, double? value) => chart.EditValue(name, date, value);
	public void EditValueByRecord(string name, int record, double? value) => chart.EditValueByRecord(name, record, value);
	public void DeleteTimestamps(DateTime[] timestamps, bool skipObjectsRemoving) => chart.DeleteTimestamps(timestamps, skipObjectsRemoving);
	public void ClearAll() => chart.ClearAll();
	public Series AddSeries(string name, int panelIndex) => chart.AddSeries(name, panelIndex);
	public Series AddVolumeSeries(string symbol, int panelIndex) => chart.AddVolumeSeries(symbol, panelIndex);
	public Series[] AddOHLCSeries(string symbol, int panelIndex) => chart.AddOHLCSeries(symbol, panelIndex);
	public void SeriesColor(string name, Color color) => chart.SeriesColor(name, color);
	public void MoveSeries(string name, int panelIndex) => chart.MoveSeries(name, panelIndex);
	public void RemoveSeries(string name) => chart.RemoveSeries(name);
	public void RemoveSeries(Series series) => chart.RemoveSeries(series);
	public Indicator AddIndicator(IndicatorType type, string name, ChartPanel panel, bool userParams) => chart.AddIndicator(type, name, panel, userParams);
	#endregion

	#region Panels
	public List<ChartPanel> PanelsCollection => chart.PanelsCollection;
	public int PanelsCount => chart.PanelsCount;
	public ChartPanel CurrentPanel => chart.CurrentPanel;
	public ChartPanel GetPanelByIndex(int index) => chart.GetPanelByIndex(index);
	public ChartPanel AddChartPanel(ChartPanel.PositionType position = ChartPanel.PositionType.None) => chart.AddChartPanel(position);
	public void SetYScale(int panelIndex, double min) => chart.SetYScale(panelIndex, min);
	public void SetYScale(int panelIndex, double max, double min) => chart.SetYScale(panelIndex, max, min);
	public void ResetYScale(int panelIndex) => chart.ResetYScale(panelIndex);
	public void SetPanelHeight(int panelIndex, double height) => chart.SetPanelHeight(panelIndex, height);
	public int PanelMinHeight { get { return chart.PanelMinHeight; } set { chart.PanelMinHeight = value; } }
	#endregion

	#region Visible range
	public int FirstVisibleRecord { get { return chart.FirstVisibleRecord; } set { chart.FirstVisibleRecord = value; } }
	public int LastScrollRecord { get { return chart.LastScrollRecord; } set { chart.LastScrollRecord = value; } }
	public int VisibleRecordCount => chart.VisibleRecordCount;
	public int MaxVisibleRecords => chart.MaxVisibleRecords;
	public int RightExtraBars { get { return chart.RightExtraBars; } set { chart.RightExtraBars = value; } }
	public bool ChartAutoScale { get { return chart.ChartAutoScale; } set { chart.ChartAutoScale = value; } }
	public bool DisableZoomArea { get { return chart.DisableZoomArea; } set { chart.DisableZoomArea = value; } }
	public void ZoomIn(int records) => chart.ZoomIn(records);
	public void ZoomOut(int records) => chart.ZoomOut(records);
	public void ResetZoom() => chart.ResetZoom();
	public double GetXPixel(double record) => chart.GetXPixel(record);
	public double GetReverseX(double pixel) => chart.GetReverseX(pixel);
	#endregion

	#region Line studies
	public List<LineStudy> LineStudiesCollection => chart.LineStudiesCollection;
	public List<object> SelectedObjectsCollection => chart.SelectedObjectsCollection;
	public LineStudy GetLineStudy(string key) => chart.GetLineStudy(key);
	public int GetLineStudyCountByType(LineStudy.StudyTypeEnum type) => chart.GetLineStudyCountByType(type);
	public string GenerateUniqueName(string prefix) => chart.GenerateUniqueName(prefix);
	public bool AutoABCDUpIsActive() => chart.AutoABCDUpIsActive();
	public LineStudy CreateLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex = 0, object[] args = null, bool raiseEvents = false) => chart.CreateLineStudy(type, key, stroke, panelIndex, args, raiseEvents);
	public virtual LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex, params object[] args) => chart.AddLineStudy(type, key, stroke, panelIndex, args);
	public virtual LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, params object[] args) => chart.AddLineStudy(type, key, stroke, args);
	public virtual LineStudy AddArtTool(ArtToolType type, string key, Brush stroke, ArtToolType arrowType) => chart.AddArtTool(type, key, stroke, arrowType);
	public LineStudy CreateArtTool(ArtToolType type, string key, Brush stroke, int panelIndex, ArtToolType arrowType) => chart.CreateArtTool(type, key, stroke, panelIndex, arrowType);
	public LineStudy CreateArtToolColor(ArtToolColorType type, string key, Brush stroke) => chart.CreateArtToolColor(type, key, stroke);
	public LineStudy AddStaticText(string text, string key, Brush stroke, int fontSize, int panelIndex) => chart.AddStaticText(text, key, stroke, fontSize, panelIndex);
	public void RemoveObject(string key) => chart.RemoveObject(key);
	public void RemoveObject(LineStudy study) => chart.RemoveObject(study);
	public virtual void CancelDrawing() => chart.CancelDrawing();
	public void UpdateEventMarkers() => chart.UpdateEventMarkers();
	public void RemoveEconomicEvents() => chart.RemoveEconomicEvents();
	public void AddEconomicalEvents(List<EconomicalEventMarkerArgs> events, EventHandler<EventArgs<string>> clicked, string key, int panelIndex) => chart.AddEconomicalEvents(events, clicked, key, panelIndex);
	public byte[] SaveLineStudies(TimeSpan timeFrame, Func<LineStudy, bool> filter = null) => chart.SaveLineStudies(timeFrame, filter);
	public void LoadLineStudies(byte[] data, TimeSpan shift = default(TimeSpan)) => chart.LoadLineStudies(data, shift);
	public byte[] Save(SerializationTypeEnum type, TimeSpan timeFrame, List<LineStudy.StudyTypeEnum> ignored) => chart.Save(type, timeFrame, ignored);
	public void Load(byte[] data, SerializationTypeEnum type, TimeSpan? shift) => chart.Load(data, type, shift);
	#endregion

	#region Dispatching
	public bool CheckAccess() => chart.CheckAccess();
	public void BeginInvoke(Action action) => chart.BeginInvoke(action);
	public void Invoke(Action action) => chart.Invoke(action);
	public void BeginInvokeIfNeeded(Action action) => chart.BeginInvokeIfNeeded(action);
	#endregion

	#region Appearance
	public Color UpColor { get { return chart.UpColor; } set { chart.UpColor = value; } }
	public Color DownColor { get { return chart.DownColor; } set { chart.DownColor = value; } }
	public Color? CandleUpOutlineColor { get { return chart.CandleUpOutlineColor; } set { chart.CandleUpOutlineColor = value; } }
	public Color? CandleDownOutlineColor { get { return chart.CandleDownOutlineColor; } set { chart.CandleDownOutlineColor = value; } }
	public Brush Background { get { return chart.Background; } set { chart.Background = value; } }
	public Brush GridStroke { get { return chart.GridStroke; } set { chart.GridStroke = value; } }
	public Brush FontForeground { get { return chart.FontForeground; } set { chart.FontForeground = value; } }
	public Brush BoxInfoForecolor { get { return chart.BoxInfoForecolor; } set { chart.BoxInfoForecolor = value; } }
	public Brush BoxInfoStrokeColor { get { return chart.BoxInfoStrokeColor; } set { chart.BoxInfoStrokeColor = value; } }
	public Brush CrossHairsStroke { get { return chart.CrossHairsStroke; } set { chart.CrossHairsStroke = value; } }
	public Brush InfoPanelLabelsForeground { get { return chart.InfoPanelLabelsForeground; } set { chart.InfoPanelLabelsForeground = value; } }
	public Brush InfoPanelLabelsBackground { get { return chart.InfoPanelLabelsBackground; } set { chart.InfoPanelLabelsBackground = value; } }
	public Brush InfoPanelValuesForeground { get { return chart.InfoPanelValuesForeground; } set { chart.InfoPanelValuesForeground = value; } }
	public Brush InfoPanelValuesBackground { get { return chart.InfoPanelValuesBackground; } set { chart.InfoPanelValuesBackground = value; } }
	public Brush CalendarBackground { get { return chart.CalendarBackground; } set { chart.CalendarBackground = value; } }
	public Brush HighlitedBarColor { get { return chart.HighlitedBarColor; } set { chart.HighlitedBarColor = value; } }
	public DoubleCollection VerticalGridLinePattern { get { return chart.VerticalGridLinePattern; } set { chart.VerticalGridLinePattern = value; } }
	public DoubleCollection HorizontalGridLinePattern { get { return chart.HorizontalGridLinePattern; } set { chart.HorizontalGridLinePattern = value; } }
	public bool XGrid { get { return chart.XGrid; } set { chart.XGrid = value; } }
	public bool YGrid { get { return chart.YGrid; } set { chart.YGrid = value; } }
	public bool ThreeDStyle { get { return chart.ThreeDStyle; } set { chart.ThreeDStyle = value; } }
	public bool IsChartScrollerVisible { get { return chart.IsChartScrollerVisible; } set { chart.IsChartScrollerVisible = value; } }
	public bool ShowIndicatorsTitle { get { return chart.ShowIndicatorsTitle; } set { chart.ShowIndicatorsTitle = value; } }
	public bool MagnetTool { get { return chart.MagnetTool; } set { chart.MagnetTool = value; } }
	public bool CrossHairs { get { return chart.CrossHairs; } set { chart.CrossHairs = value; } }
	public bool BoxInfo { get { return chart.BoxInfo; } set { chart.BoxInfo = value; } }
	public bool RealTimeXLabels { get { return chart.RealTimeXLabels; } set { chart.RealTimeXLabels = value; } }
	public InfoPanelPositionEnum InfoPanelPosition { get { return chart.InfoPanelPosition; } set { chart.InfoPanelPosition = value; } }
	public PriceStyleEnum PriceStyle { get { return chart.PriceStyle; } set { chart.PriceStyle = value; } }
	public double FontSize { get { return chart.FontSize; } set { chart.FontSize = value; } }
	public int YAxisWidth { get { return chart.YAxisWidth; } set { chart.YAxisWidth = value; } }
	public double ActualWidth => chart.ActualWidth;
	public double ActualHeight => chart.ActualHeight;
	public bool IsLoaded => chart.IsLoaded;
	public bool IsFocused => chart.IsFocused;
	public bool Focus() => chart.Focus();
	public void BarBrush(DateTime date, Brush brush) => chart.BarBrush(date, brush);
	public void Update() => chart.Update();
	public void LightUpdate() => chart.LightUpdate();
	public void ForceUpdate() => chart.ForceUpdate();
	public void RequestPreRender() => chart.RequestPreRender();
	public void Freeze() => chart.Freeze();
	public void Melt() => chart.Melt();
	public void Cleanup() => chart.Cleanup();
	public Image GetImage() => chart.GetImage();
	#endregion

	#region Events
	public event EventHandler ChartLoaded { add { chart.ChartLoaded += value; } remove { chart.ChartLoaded -= value; } }
	public event EventHandler ChartScroll { add { chart.ChartScroll += value; } remove { chart.ChartScroll -= value; } }
	public event EventHandler ChartZoom { add { chart.ChartZoom += value; } remove { chart.ChartZoom -= value; } }
	public event EventHandler LineStudiesLoad { add { chart.LineStudiesLoad += value; } remove { chart.LineStudiesLoad -= value; } }
	public event EventHandler<StockChartX.LineStudyBeforeDeleteEventArgs> LineStudyBeforeDelete { add { chart.LineStudyBeforeDelete += value; } remove { chart.LineStudyBeforeDelete -= value; } }
	public event EventHandler<DragDropLineStudyEventArgs> DragDropStarted { add { chart.DragDropStarted += value; } remove { chart.DragDropStarted -= value; } }
	public event EventHandler<DragDropLineStudyEventArgs> DragDropEnded { add { chart.DragDropEnded += value; } remove { chart.DragDropEnded -= value; } }
	public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingStarting { add { chart.UserDrawingStarting += value; } remove { chart.UserDrawingStarting -= value; } }
	public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingComplete { add { chart.UserDrawingComplete += value; } remove { chart.UserDrawingComplete -= value; } }
	public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingCanceled { add { chart.UserDrawingCanceled += value; } remove { chart.UserDrawingCanceled -= value; } }
	public event EventHandler<EditIndicatorEventArgs> EditIndicator { add { chart.EditIndicator += value; } remove { chart.EditIndicator -= value; } }
	public event EventHandler<EventArgs<Indicator>> EditIndicatorAlert { add { chart.EditIndicatorAlert += value; } remove { chart.EditIndicatorAlert -= value; } }
	public event EventHandler<EventArgs<Indicator>> AddIndicatorAlert { add { chart.AddIndicatorAlert += value; } remove { chart.AddIndicatorAlert -= value; } }
	public event EventHandler<EventArgs<Indicator>> RemoveIndicator { add { chart.RemoveIndicator += value; } remove { chart.RemoveIndicator -= value; } }
	public event EventHandler<EventArgs<string>> AlertIconDoubleClick { add { chart.AlertIconDoubleClick += value; } remove { chart.AlertIconDoubleClick -= value; } }
	public event Action<string> EditLineStudy { add { chart.EditLineStudy += value; } remove { chart.EditLineStudy -= value; } }
	public event Action SmartFibChanged { add { chart.SmartFibChanged += value; } remove { chart.SmartFibChanged -= value; } }
	public event MouseEventHandler MouseMove { add { chart.MouseMove += value; } remove { chart.MouseMove -= value; } }
	public event MouseButtonEventHandler PreviewMouseUp { add { chart.PreviewMouseUp += value; } remove { chart.PreviewMouseUp -= value; } }
	#endregion
}
