// Stand-in for the ModulusFE StockChartX WPF chart control (class ModulusFE.StockChartX, assembly ModulusFE.StockChartX).
// It works as a data store: timestamps, series values, panels, indicators and line studies with their geometry,
// settings and anchors, which it saves to bytes and loads back. A drawing the user starts (AddLineStudy, AddArtTool)
// waits for mouse clicks, which never come here: it stays in progress until CancelDrawing takes it away.
// Each update raises the panels' BeforPanelPaintedEvent, as a chart paints after it; bar brushes are kept.
// Rendering, colours, zoom, scrolling, printing and the mouse are inert properties and no-ops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;

namespace ModulusFE
{
	public partial class StockChartX : Control, IChart
	{
		readonly List<DateTime> dates = new List<DateTime>();
		readonly List<Series> series = new List<Series>();
		readonly List<ChartPanel> panels = new List<ChartPanel>();
		readonly List<LineStudy> lineStudies = new List<LineStudy>();
		readonly Dictionary<DateTime, Brush> barBrushes = new Dictionary<DateTime, Brush>();
		int? lastScrollRecord;
		internal LineStudy drawing;
		int uniqueName, seriesCounter;

		public StockChartX() { Loaded += (s, e) => ChartLoaded?.Invoke(this, System.EventArgs.Empty); }

		#region Data store
		public string Symbol { get; set; }
		public int RecordCount => dates.Count;
		public int MaxRecords { get; set; }
		public int ScalePrecision { get; set; } = 2;
		public double Pips => Math.Pow(10, -ScalePrecision);
		public double LastOrigClose { get; set; }
		public DateTime LastOrigDate { get; set; }
		public List<Series> SeriesCollection => series.ToList();
		public List<Indicator> IndicatorsCollection => series.OfType<Indicator>().ToList();
		public Series this[SeriesTypeOHLC type] => GetSeriesByName(Symbol + "." + type);

		public Series GetSeriesByName(string name) => series.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
		public DateTime? GetTimestampByIndex(int index) => index >= 0 && index < dates.Count ? dates[index] : (DateTime?)null;
		public int GetTimeStampIndex(DateTime date) => Math.Max(dates.BinarySearch(date), -1);
		public double? GetValue(string name, int record) => record >= 0 && record < dates.Count ? GetSeriesByName(name)?.Data[record] : null;

		int Record(DateTime date)
		{
			var index = dates.BinarySearch(date);
			if (index >= 0) return index;
			dates.Insert(~index, date);
			series.ForEach(s => s.Data.Insert(~index, null));
			return ~index;
		}

		public void AppendValue(string symbol, SeriesTypeOHLC type, DateTime date, double? value) => AppendValue(symbol + "." + type, date, value);

		public void AppendValue(string name, DateTime date, double? value)
		{
			var target = GetSeriesByName(name);
			if (target == null) return;
			var isNewBar = dates.BinarySearch(date) < 0;
			var record = Record(date);
			target.Data[record] = value;
			target.OnDataChanged(record == dates.Count - 1, isNewBar, value);
		}

		public void AppendOHLCValues(string symbol, DateTime date, double open, double high, double low, double close)
		{
			AppendValue(symbol, SeriesTypeOHLC.Open, date, open);
			AppendValue(symbol, SeriesTypeOHLC.High, date, high);
			AppendValue(symbol, SeriesTypeOHLC.Low, date, low);
			AppendValue(symbol, SeriesTypeOHLC.Close, date, close);
		}

		public void AppendVolumeValue(string symbol, DateTime date, double volume) => AppendValue(symbol, SeriesTypeOHLC.Volume, date, volume);

		public void AppendOHLCVValues(string symbol, DateTime date, double open, double high, double low, double close, double volume, bool update)
		{
			AppendOHLCValues(symbol, date, open, high, low, close);
			AppendVolumeValue(symbol, date, volume);
		}

		public void EditValue(string name, DateTime date, double? value) => EditValueByRecord(name, GetTimeStampIndex(date), value);

		public void EditValueByRecord(string name, int record, double? value)
		{
			var target = GetSeriesByName(name);
			if (target == null || record < 0 || record >= dates.Count) return;
			target.Data[record] = value;
			target.OnDataChanged(record == dates.Count - 1, false, value);
		}

		public void DeleteTimestamps(DateTime[] timestamps, bool skipObjectsRemoving)
		{
			foreach (var index in timestamps.Select(GetTimeStampIndex).Where(i => i >= 0).OrderByDescending(i => i))
			{
				dates.RemoveAt(index);
				series.ForEach(s => s.Data.RemoveAt(index));
			}
		}

		public void ClearAll()
		{
			dates.Clear();
			series.Clear();
			lineStudies.Clear();
			drawing = null;
			panels.Clear();
			lastScrollRecord = null;
			FirstVisibleRecord = 0;
		}

		T Register<T>(T added) where T : Series
		{
			added.SeriesIndex = seriesCounter++;
			added.Data.AddRange(new double?[dates.Count]);
			series.Add(added);
			return added;
		}

		public Series AddSeries(string name, int panelIndex) => Register(new Series(name, SeriesTypeEnum.Line, SeriesTypeOHLC.Close, GetPanelByIndex(panelIndex)));
		public Series AddVolumeSeries(string symbol, int panelIndex) => Register(new Series(symbol + "." + SeriesTypeOHLC.Volume, SeriesTypeEnum.CurrentData, SeriesTypeOHLC.Volume, GetPanelByIndex(panelIndex)));

		public Series[] AddOHLCSeries(string symbol, int panelIndex) =>
			new[] { SeriesTypeOHLC.Open, SeriesTypeOHLC.High, SeriesTypeOHLC.Low, SeriesTypeOHLC.Close }
				.Select(t => Register(new Series(symbol + "." + t, SeriesTypeEnum.Candle, t, GetPanelByIndex(panelIndex)))).ToArray();

		public void SeriesColor(string name, Color color) { var s = GetSeriesByName(name); if (s != null) s.StrokeColor = color; }
		public void MoveSeries(string name, int panelIndex) { var s = GetSeriesByName(name); if (s != null) s.Panel = GetPanelByIndex(panelIndex); }
		public void RemoveSeries(string name) => RemoveSeries(GetSeriesByName(name));
		public void RemoveSeries(Series removed) => series.Remove(removed);

		public Indicator AddIndicator(IndicatorType type, string name, ChartPanel panel, bool userParams)
		{
			if (GetSeriesByName(name) != null) return null;
			return Register(new CustomIndicator(name, panel) { IndicatorType = type });
		}

		/// <summary>Asks the owner for every indicator's values and keeps those given, one per record.</summary>
		public void RecalculateIndicators()
		{
			foreach (var indicator in IndicatorsCollection)
			{
				var e = new CustomIndicatorNeedsDataEventArgs(indicator);
				CustomIndicatorNeedsData?.Invoke(this, e);
				if (e.Values == null) continue;
				indicator.Data.Clear();
				indicator.Data.AddRange(e.Values.Concat(new double?[Math.Max(0, dates.Count - e.Values.Length)]).Take(dates.Count));
			}
		}
		#endregion

		#region Panels
		public List<ChartPanel> PanelsCollection => panels.ToList();
		public int PanelsCount => panels.Count;
		public ChartPanel CurrentPanel => panels.FirstOrDefault();
		public ChartPanel GetPanelByIndex(int index) => panels.FirstOrDefault(p => p.Index == index);

		public ChartPanel AddChartPanel(ChartPanel.PositionType position = ChartPanel.PositionType.None)
		{
			var panel = new ChartPanel(this, position) { Index = panels.Count == 0 ? 0 : panels.Max(p => p.Index) + 1 };
			panels.Add(panel);
			return panel;
		}

		public void SetYScale(int panelIndex, double min) { var p = GetPanelByIndex(panelIndex); if (p != null) p.YMin = min; }
		public void SetYScale(int panelIndex, double max, double min) { var p = GetPanelByIndex(panelIndex); if (p != null) { p.YMax = max; p.YMin = min; } }
		public void ResetYScale(int panelIndex) => GetPanelByIndex(panelIndex)?.ResetYScale();
		public void SetPanelHeight(int panelIndex, double height) { var p = GetPanelByIndex(panelIndex); if (p != null) p.Height = height; }
		#endregion

		#region Visible range
		public int FirstVisibleRecord { get; set; }
		public int LastScrollRecord { get { return lastScrollRecord ?? RecordCount; } set { lastScrollRecord = value; } }
		public int VisibleRecordCount => LastScrollRecord - FirstVisibleRecord;
		public int MaxVisibleRecords => RecordCount;
		public int RightExtraBars { get; set; }
		public bool ChartAutoScale { get; set; } = true;
		public bool DisableZoomArea { get; set; }
		public void ZoomIn(int records) { FirstVisibleRecord = Math.Min(FirstVisibleRecord + records, LastScrollRecord - 1); ChartZoom?.Invoke(this, System.EventArgs.Empty); }
		public void ZoomOut(int records) { FirstVisibleRecord = Math.Max(FirstVisibleRecord - records, 0); ChartZoom?.Invoke(this, System.EventArgs.Empty); }
		public void ResetZoom() { FirstVisibleRecord = 0; lastScrollRecord = null; ChartZoom?.Invoke(this, System.EventArgs.Empty); }
		/// <summary>
		/// Here a record index and an x pixel are the same number, both ways, because nothing is
		/// drawn; the real chart control converts between a bar's record and its horizontal screen
		/// position.
		/// </summary>
		public double GetXPixel(double record) => record;
		public double GetReverseX(double pixel) => pixel;
		#endregion

		#region Line studies
		public List<LineStudy> LineStudiesCollection => lineStudies.ToList();
		public List<object> SelectedObjectsCollection => lineStudies.Where(s => s.Selected).Cast<object>().ToList();
		public LineStudy GetLineStudy(string key) => lineStudies.FirstOrDefault(s => s.Key == key);
		public int GetLineStudyCountByType(LineStudy.StudyTypeEnum type) => lineStudies.Count(s => s.StudyType == type);
		public string GenerateUniqueName(string prefix) => prefix + "_" + ++uniqueName;
		public bool AutoABCDUpIsActive() => lineStudies.OfType<AutoABCDUpTool>().Any(s => s.IsActive());

		public LineStudy CreateLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex = 0, object[] args = null, bool raiseEvents = false) => Add(type, key, stroke, panelIndex, args);

		LineStudy Add(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex, object[] args, Type studyClass = null)
		{
			if (GetLineStudy(key) != null) return null;
			var study = LineStudy.Create(type, key, stroke, GetPanelByIndex(panelIndex), studyClass);
			if (args != null) study.SetArgs(args);
			lineStudies.Add(study);
			return study;
		}

		public LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, int panelIndex, params object[] args) => StartDrawing(CreateLineStudy(type, key, stroke, panelIndex, args));
		public LineStudy AddLineStudy(LineStudy.StudyTypeEnum type, string key, Brush stroke, params object[] args) => StartDrawing(CreateLineStudy(type, key, stroke, 0, args));
		public LineStudy AddArtTool(ArtToolType type, string key, Brush stroke, ArtToolType arrowType) => StartDrawing(CreateArtTool(type, key, stroke, 0, arrowType));

		/// <summary>The user now places the study with the mouse (whose clicks start and complete the drawing).</summary>
		LineStudy StartDrawing(LineStudy study)
		{
			if (study != null) drawing = study;
			return study;
		}

		public LineStudy CreateArtTool(ArtToolType type, string key, Brush stroke, int panelIndex, ArtToolType arrowType) => CreateLineStudy(LineStudy.StudyTypeEnum.ArtTool, key, stroke, panelIndex, new object[] { type, arrowType });
		public LineStudy CreateArtToolColor(ArtToolColorType type, string key, Brush stroke) => Add(LineStudy.StudyTypeEnum.ArtTool, key, stroke, 0, new object[] { type }, typeof(ArtToolColor));
		public LineStudy AddStaticText(string text, string key, Brush stroke, int fontSize, int panelIndex)
		{
			var study = CreateLineStudy(LineStudy.StudyTypeEnum.StaticText, key, stroke, panelIndex);
			if (study is StaticText staticText) { staticText.Text = text; staticText.FontSize = fontSize; }
			return study;
		}

		public void RemoveObject(string key) => RemoveObject(GetLineStudy(key));

		public void RemoveObject(LineStudy study)
		{
			if (study == null || !lineStudies.Contains(study)) return;
			LineStudyBeforeDelete?.Invoke(this, new LineStudyBeforeDeleteEventArgs { LineStudy = study });
			lineStudies.Remove(study);
			if (study == drawing) drawing = null;
		}

		/// <summary>Takes away the drawing in progress, which has no point placed, and tells that it was cancelled.</summary>
		public void CancelDrawing()
		{
			var study = drawing;
			if (study == null) return;
			drawing = null;
			lineStudies.Remove(study);
			UserDrawingCanceled?.Invoke(this, new UserDrawingCompleteEventArgs());
		}
		public void UpdateEventMarkers() { }
		public void RemoveEconomicEvents() => lineStudies.RemoveAll(s => s.StudyType == LineStudy.StudyTypeEnum.HistoricalEventsTool);

		public void AddEconomicalEvents(List<EconomicalEventMarkerArgs> events, EventHandler<EventArgs<string>> clicked, string key, int panelIndex)
		{
			foreach (var item in events)
			{
				var marker = CreateLineStudy(LineStudy.StudyTypeEnum.HistoricalEventsTool, key + item.IdUnique, null, panelIndex, new object[] { item });
				if (marker != null) marker.IsSaveable = false;
			}
		}

		/// <summary>
		/// Saves the saveable line studies: type, key, id, panel, points (X as dates, so they can be placed again on other bars),
		/// tags, lock, hidden and anchor state, creation arguments, dialog settings and a picture's image.
		/// </summary>
		public byte[] SaveLineStudies(TimeSpan timeFrame, Func<LineStudy, bool> filter = null)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			var dates = AnchorDetails.GetChartDates(this);
			var saved = lineStudies.Where(s => s.IsSaveable && s != drawing && (filter == null || filter(s))).ToList();
			writer.Write(timeFrame.Ticks);
			writer.Write(saved.Count);
			foreach (var s in saved)
			{
				writer.Write((int)s.StudyType);
				writer.Write(s.Key);
				writer.Write(s.Panel?.Index ?? 0);
				writer.Write(s.GetType().FullName);
				StudyValues.Write(writer, s.AlertID);
				writer.Write(s.PlotedPoints.Count);
				foreach (var p in s.PlotedPoints)
				{
					writer.Write((AnchorDetails.IndexToDate(dates, timeFrame, p.X) ?? DateTime.MinValue).Ticks);
					writer.Write(p.Y);
				}
				writer.Write(s.SaveableTags.Count);
				foreach (var tag in s.SaveableTags) { writer.Write(tag.Key); writer.Write(tag.Value); }
				writer.Write(s.IsLock);
				writer.Write(s.isLineStudyHidden);
				writer.Write(s.IsAnchored);
				writer.Write(s.AnchorDetails != null);
				if (s.AnchorDetails != null)
				{
					writer.Write(s.AnchorDetails.FormattedDetails);
					writer.Write(s.AnchorDetails.IsVisible);
					StudyValues.Write(writer, s.AnchorDetails.StrokeColor);
				}
				StudyValues.Write(writer, s.ExtraArgs);
				var properties = StudyValues.DialogProperties(s);
				writer.Write(properties.Count);
				foreach (var property in properties)
				{
					writer.Write(property.Name);
					StudyValues.Write(writer, property.GetValue(s, null));
				}
				StudyValues.Write(writer, (s as CustomImage)?.GetSource());
			}
			return stream.ToArray();
		}

		/// <summary>Adds the saved line studies whose keys the chart does not hold yet, their dates moved by the shift.</summary>
		public void LoadLineStudies(byte[] data, TimeSpan shift = default(TimeSpan))
		{
			var reader = new BinaryReader(new MemoryStream(data));
			var dates = AnchorDetails.GetChartDates(this);
			var timeFrame = new TimeSpan(reader.ReadInt64());
			for (var count = reader.ReadInt32(); count > 0; count--)
			{
				var type = (LineStudy.StudyTypeEnum)reader.ReadInt32();
				var key = reader.ReadString();
				var panel = reader.ReadInt32();
				var study = LineStudy.Create(type, key, null, GetPanelByIndex(panel), typeof(LineStudy).Assembly.GetType(reader.ReadString()));
				study.AlertID = (string)StudyValues.Read(reader);
				study.PlotedPoints = Enumerable.Range(0, reader.ReadInt32()).Select(i =>
				{
					double? x;
					AnchorDetails.DateToIndex(new DateTime(reader.ReadInt64()) + shift, dates, timeFrame, out x);
					return new System.Windows.Point(x ?? 0, reader.ReadDouble());
				}).ToList();
				for (var tags = reader.ReadInt32(); tags > 0; tags--) study.SaveableTags[reader.ReadString()] = reader.ReadString();
				study.IsLock = reader.ReadBoolean();
				study.isLineStudyHidden = reader.ReadBoolean();
				study.IsAnchored = reader.ReadBoolean();
				if (reader.ReadBoolean())
					study.AnchorDetails = new AnchorDetails { FormattedDetails = reader.ReadString(), IsVisible = reader.ReadBoolean(), StrokeColor = (Color?)StudyValues.Read(reader) };
				var args = StudyValues.Read(reader) as object[];
				if (args != null) study.SetArgs(args);
				var properties = StudyValues.DialogProperties(study).GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.First());
				for (var values = reader.ReadInt32(); values > 0; values--)
				{
					var name = reader.ReadString();
					var value = StudyValues.Read(reader);
					if (properties.TryGetValue(name, out var property) && (value == null ? !property.PropertyType.IsValueType : property.PropertyType.IsInstanceOfType(value)))
						property.SetValue(study, value, null);
				}
				var image = StudyValues.Read(reader) as byte[];
				if (image != null) (study as CustomImage)?.SetSource(image);
				if (GetLineStudy(key) == null) lineStudies.Add(study);
			}
			LineStudiesLoad?.Invoke(this, System.EventArgs.Empty);
		}

		public byte[] Save(SerializationTypeEnum type, TimeSpan timeFrame, List<LineStudy.StudyTypeEnum> ignored) => SaveLineStudies(timeFrame, s => ignored == null || !ignored.Contains(s.StudyType));
		public void Load(byte[] data, SerializationTypeEnum type, TimeSpan? shift) => LoadLineStudies(data, shift ?? TimeSpan.Zero);
		#endregion

		#region Dispatching
		public void BeginInvoke(Action action) => Dispatcher.BeginInvoke(action);
		public void Invoke(Action action) => Dispatcher.Invoke(action);
		public void BeginInvokeIfNeeded(Action action) { if (CheckAccess()) action(); else BeginInvoke(action); }
		#endregion

		#region Appearance (inert)
		public Color UpColor { get; set; } = Colors.Green;
		public Color DownColor { get; set; } = Colors.Red;
		public Color? CandleUpOutlineColor { get; set; }
		public Color? CandleDownOutlineColor { get; set; }
		public Brush GridStroke { get; set; }
		public Brush FontForeground { get; set; }
		public Brush BoxInfoForecolor { get; set; }
		public Brush BoxInfoStrokeColor { get; set; }
		public Brush CrossHairsStroke { get; set; }
		public Brush InfoPanelLabelsForeground { get; set; }
		public Brush InfoPanelLabelsBackground { get; set; }
		public Brush InfoPanelValuesForeground { get; set; }
		public Brush InfoPanelValuesBackground { get; set; }
		public Brush CalendarBackground { get; set; }
		public Brush HighlitedBarColor { get; set; }
		public DoubleCollection VerticalGridLinePattern { get; set; }
		public DoubleCollection HorizontalGridLinePattern { get; set; }
		public bool XGrid { get; set; }
		public bool YGrid { get; set; }
		public bool ThreeDStyle { get; set; }
		public bool IsChartScrollerVisible { get; set; }
		public bool ShowIndicatorsTitle { get; set; }
		public bool MagnetTool { get; set; }
		public bool CrossHairs { get; set; }
		public bool BoxInfo { get; set; }
		public bool RealTimeXLabels { get; set; }
		public InfoPanelPositionEnum InfoPanelPosition { get; set; }
		public PriceStyleEnum PriceStyle { get; set; }
		public int YAxisWidth { get; set; }
		public int PanelMinHeight { get; set; }
		/// <summary>Keeps the bar's brush (nothing is painted).</summary>
		public void BarBrush(DateTime date, Brush brush) => barBrushes[date] = brush;
		public void Update() { RecalculateIndicators(); Paint(); }
		public void LightUpdate() => Paint();
		public void ForceUpdate() { RecalculateIndicators(); Paint(); }
		/// <summary>A chart paints after each update: each panel is told before it would be painted.</summary>
		void Paint() => panels.ToList().ForEach(p => p.OnBeforPanelPainted());
		public void RequestPreRender() { }
		public void Freeze() { }
		public void Melt() { }
		public void Cleanup() { }
		/// <summary>The control rendered to a bitmap of its size (blank: the stand-in draws nothing), which the chart prints.</summary>
		public Image GetImage()
		{
			var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(this);
			return new Image { Source = bitmap };
		}
		#endregion

		#region Events
		public event EventHandler ChartLoaded;
		public event EventHandler ChartScroll;
		public event EventHandler ChartZoom;
		public event EventHandler LineStudiesLoad;
		public event EventHandler<LineStudyBeforeDeleteEventArgs> LineStudyBeforeDelete;
		public event EventHandler<CustomIndicatorNeedsDataEventArgs> CustomIndicatorNeedsData;
		public event EventHandler<DragDropLineStudyEventArgs> DragDropStarted;
		public event EventHandler<DragDropLineStudyEventArgs> DragDropEnded;
		public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingStarting;
		public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingComplete;
		public event EventHandler<UserDrawingCompleteEventArgs> UserDrawingCanceled;
		public event EventHandler<EditIndicatorEventArgs> EditIndicator;
		public event EventHandler<EventArgs<Indicator>> EditIndicatorAlert;
		public event EventHandler<EventArgs<Indicator>> AddIndicatorAlert;
		public event EventHandler<EventArgs<Indicator>> RemoveIndicator;
		public event EventHandler<EventArgs<string>> AlertIconDoubleClick;
		public event Action<string> EditLineStudy;
		public event Action SmartFibChanged;

		public class CustomIndicatorNeedsDataEventArgs : System.EventArgs
		{
			public CustomIndicatorNeedsDataEventArgs(Indicator indicator) { Indicator = indicator; Values = indicator.Data.ToArray(); }
			public Indicator Indicator { get; }
			/// <summary>The indicator's values, one per record; the handler replaces them.</summary>
			public double?[] Values { get; set; }
		}

		public class LineStudyBeforeDeleteEventArgs : System.EventArgs
		{
			public LineStudy LineStudy { get; set; }
		}
		#endregion
	}
}
