// Stand-in for the enumerations of the ModulusFE StockChartX charting library (namespace ModulusFE), with the values the code uses.
namespace ModulusFE
{
	public enum LinePattern { Solid, Dash, DashThin, Dot, Normal, Dashed, Dotted, DashDot }

	public enum ParameterType
	{
		Numeric, Integer, Price, Source, Symbol, Period, Percent, Multiplier, Bands, Length, Offset, Smoothing, Inputs, Outputs, Plots, Gradients,
		RadioButton, HeikinAshiYesNo, DisplayTypes, FibLineTypes, BOPSmoothingTypes, IndexBasedOn, SignalLineSmoothing, MovingAverageMethod, MovingAverageType,
		BaseSeries, ChartSeries, HighSeries, LowSeries, CustomPrice, VolumeSeries, Cloud1, Cloud2, DataSeries, DateInputType, InputType, Custom3, Custom4, Custom5, Custom6,
		OTHERS, ViewLineBidBarsSource, ViewLineBidOpenBarsSource, ViewLineBidHighBarsSource, ViewLineBidLowBarsSource, ViewLineBidCloseBarsSource, SymbolSelectionBox,
		IndicatorSeries, Series, DoubleSeries, SortedSeries, IntSeries, CustomIndicatorDisplayType
	}

	public enum ArtToolType
	{
		None, ARROWUP01, ARROWDOWN01, ARROWRECTANGLE, VerticalArrowUp, Up, VerticalArrowDown, Down, ATBuyArrow, ATDownArrow, ATHoldArrow, ATAMarker, ATBMarker, ATCMarker,
		ATDMarker, ATLeftArrow, ATRightArrow, ATSellArrow, ATUpArrow, ArrowUp, ArrowDown, CustomPoint1, Custom, CheckMark, UpLabel, DownLabel, LeftLabel, RightLabel,
		BuyLabel, SellLabel, BuyAnnotation, SellAnnotation, ProfitLossAnnotation
	}

	public enum ArtToolColorType { ArrowUp, GenericArrow, CustomArrow1, GreenArrow, RedArrow, RedDot }

	public enum SeriesTypeOHLC { Open, High, Low, Close, Volume, OHLC }

	public enum SeriesTypeEnum { CurrentData, Candle, Bar, HeikenAshi, Line }

	public enum IndicatorDisplayType { SimpleLine, Area, Histogram, Accumulator, Spectrum, MovingAverage, BreakOutLine, RibbonUp, RibbonDown, ChannelUp, ChannelDown, IndependentPane }

	public enum IndicatorDrawType { Line, Lines, FillArea, Histogram, Steps }

	public enum CustomIndicatorDisplayType { SimpleLine, Histogram, Block, SpectrumAccumulator }

	public enum EncapsulationRepeatType { Simple, Daily, Weekly, Monthly, EveryYears }

	public enum PivotsTimeFrame { DailyPivots, WeeklyPivots, MonthlyPivots, YearlyPivots }

	public enum PriceStyleEnum { CandlestickPrice, HeikinAshi, ModulusPrice, SSLPrice }

	public enum SeriesTitleType { None, Title, Value }

	public enum TickBoxPosition { None, Right }

	public enum InfoPanelPositionEnum { TopLeft }

	public enum SerializationTypeEnum { WPF }
}
