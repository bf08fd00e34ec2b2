// Stand-in for IChart of the ModulusFE StockChartX charting library (global namespace, assembly ModulusFE.StockChartX):
// the chart interface that the StockChartX control implements and that ChartDecorator wraps.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;

/// <summary>
/// The chart surface that indicators and the program work on: the members of the StockChartX
/// control they use. StockChartX implements it; ChartDecorator forwards it to another chart.
/// </summary>
public interface IChart
{
    #region Data

    string Symbol { get; set; }

    int RecordCount { get; }

    int MaxRecords { get; set; }

    int ScalePrecision { get; set; }

    double Pips { get; }

    double LastOrigClose { get; set; }

    DateTime LastOrigDate { get; set; }

    List<Series> SeriesCollection { get; }

    List<Indicator> IndicatorsCollection { get; }

    Series this[SeriesTypeOHLC type] { get; }

    Series GetSeriesByName(string name);

    DateTime? GetTimestampByIndex(int index);

    int GetTimeStampIndex(DateTime date);

    double? GetValue(string name, int record);

    void AppendValue(string symbol, SeriesTypeOHLC type, DateTime date, double? value);

    void AppendValue(string name, DateTime date, double? value);

    void AppendOHLCVValues(string symbol, DateTime date, double open, double high, double low, double close, double volume, bool update);

    void EditValue(string name, DateTime date, double? value);

    void EditValueByRecord(string name, int record, double? value);

    void DeleteTimestamps(DateTime[] timestamps, bool skipObjectsRemoving);

    void ClearAll();

    Series AddSeries(string name, int panelIndex);

    Series AddVolumeSeries(string symbol, int panelIndex);

    Series[] AddOHLCSeries(string symbol, int panelIndex);

    void SeriesColor(string name, Color color);

    void MoveSeries(string name, int panelIndex);

    void RemoveSeries(string name);

    void RemoveSeries(Series series);

    Indicator AddIndicator(IndicatorType type, string name, ChartPanel panel, bool userParams);

    #endregion

    #region Panels

    List<ChartPanel> PanelsCollection { get; }

    int PanelsCount { get; }

    ChartPanel CurrentPanel { get; }

    ChartPanel GetPanelByIndex(int index);

    ChartPanel AddChartPanel(ChartPanel.PositionType position = ChartPanel.PositionType.None);

    void SetYScale(int panelIndex, double min);

    void SetYScale(int panelIndex, double max, double min);

    void ResetYScale(int panelIndex);

    void SetPanelHeight(int panelIndex, double height);

    int PanelMinHeight { get; set; }

    #endregion

    #region Visible range

    int FirstVisibleRecord { get; set; }

    int LastScrollRecord { get; set; }

    int VisibleRecordCount { get; }

    int MaxVisibleRecords { get; }

    int RightExtraBars { get; set; }

    bool ChartAutoScale { get; set; }

    bool DisableZoomArea { get; set; }

    void ZoomIn(int records);

    void ZoomOut(int records);

    void ResetZoom();

    double GetXPixel(double record);

    double GetReverseX(double pixel);

    #endregion

    #region Line studies

    List<LineStudy> LineStudiesCollection { get; }

    List<object> SelectedObjectsCollection { get; }

    LineStudy GetLineStudy(string key);

    int GetLineStudyCountByType(LineStudy.StudyTypeEnum type);

    string GenerateUniqueName(string prefix);

    bool AutoABCDUpIsActive();

    LineStudy CreateLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex = 0, object[] args = null, bool raiseEvents = false);

    LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex, params object[] args);

    LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, params object[] args);

    LineStudy AddArtTool(ArtToolType type, string key, Brush stroke, ArtToolType arrowType);

    LineStudy CreateArtTool(ArtToolType type, string key, Brush stroke, int panelIndex, ArtToolType arrowType);

    LineStudy CreateArtToolColor(ArtToolColorType type, string key, Brush stroke);

    LineStudy AddStaticText(string text, string key, Brush stroke, int fontSize, int panelIndex);

    void RemoveObject(string key);

    void RemoveObject(LineStudy study);

    void CancelDrawing();

    void UpdateEventMarkers();

    void RemoveEconomicEvents();

    void AddEconomicalEvents(List<EconomicalEventMarkerArgs> events, EventHandler<EventArgs<string>> clicked, string key, int panelIndex);

    byte[] SaveLineStudies(TimeSpan timeFrame, Func<LineStudy, bool> filter = null);

    void LoadLineStudies(byte[] data, TimeSpan shift = default(TimeSpan));

    byte[] Save(SerializationTypeEnum type, TimeSpan timeFrame, List<LineStudy.StudyTypeEnum> ignored);

    void Load(byte[] data, SerializationTypeEnum type, TimeSpan? shift);

    #endregion

    #region Dispatching

    bool CheckAccess();

    void BeginInvoke(Action action);

    void Invoke(Action action);

    void BeginInvokeIfNeeded(Action action);

    #endregion

    #region Appearance

    Color UpColor { get; set; }

    Color DownColor { get; set; }

    Color? CandleUpOutlineColor { get; set; }

    Color? CandleDownOutlineColor { get; set; }

    Brush Background { get; set; }

    Brush GridStroke { get; set; }

    Brush FontForeground { get; set; }

    Brush BoxInfoForecolor { get; set; }

    Brush BoxInfoStrokeColor { get; set; }

    Brush CrossHairsStroke { get; set; }

    Brush InfoPanelLabelsForeground { get; set; }

    Brush InfoPanelLabelsBackground { get; set; }

    Brush InfoPanelValuesForeground { get; set; }

    Brush InfoPanelValuesBackground { get; set; }

    Brush CalendarBackground { get; set; }

    Brush HighlitedBarColor { get; set; }

    DoubleCollection VerticalGridLinePattern { get; set; }

    DoubleCollection HorizontalGridLinePattern { get; set; }

    bool XGrid { get; set; }

    bool YGrid { get; set; }

    bool ThreeDStyle { get; set; }

    bool IsChartScrollerVisible { get; set; }

    bool ShowIndicatorsTitle { get; set; }

    bool MagnetTool { get; set; }

    bool CrossHairs { get; set; }

    bool BoxInfo { get; set; }

    bool RealTimeXLabels { get; set; }

    InfoPanelPositionEnum InfoPanelPosition { get; set; }

    PriceStyleEnum PriceStyle { get; set; }

    double FontSize { get; set; }

    int YAxisWidth { get; set; }

    double ActualWidth { get; }

    double ActualHeight { get; }

    bool IsLoaded { get; }

    bool IsFocused { get; }

    bool Focus();

    void BarBrush(DateTime date, Brush brush);

    void Update();

    void LightUpdate();

    void ForceUpdate();

    void RequestPreRender();

    void Freeze();

    void Melt();

    void Cleanup();

    Image GetImage();

    #endregion

    #region Events

    event EventHandler ChartLoaded;

    event EventHandler ChartScroll;

    event EventHandler ChartZoom;

    event EventHandler LineStudiesLoad;

    event EventHandler<StockChartX.LineStudyBeforeDeleteEventArgs> LineStudyBeforeDelete;

    event EventHandler<DragDropLineStudyEventArgs> DragDropStarted;

    event EventHandler<DragDropLineStudyEventArgs> DragDropEnded;

    event EventHandler<UserDrawingCompleteEventArgs> UserDrawingStarting;

    event EventHandler<UserDrawingCompleteEventArgs> UserDrawingComplete;

    event EventHandler<UserDrawingCompleteEventArgs> UserDrawingCanceled;

    event EventHandler<EditIndicatorEventArgs> EditIndicator;

    event EventHandler<EventArgs<Indicator>> EditIndicatorAlert;

    event EventHandler<EventArgs<Indicator>> AddIndicatorAlert;

    event EventHandler<EventArgs<Indicator>> RemoveIndicator;

    event EventHandler<EventArgs<string>> AlertIconDoubleClick;

    event Action<string> EditLineStudy;

    event Action SmartFibChanged;

    event MouseEventHandler MouseMove;

    event MouseButtonEventHandler PreviewMouseUp;

    #endregion
}
