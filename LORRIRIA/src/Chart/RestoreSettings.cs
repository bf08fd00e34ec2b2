/*
 * A plain settings bag of auto-properties. Apart from the constructor, no member does any work.
 * Anything not filled by the constructor keeps its type's default until it is set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LORRIRIA.Chart.TimeframeOverlay;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// The chart's own settings that travel with a template but are not StockChartX settings: bar
    /// count, what is shown on the chart (orders, alerts, event markers, candlestick patterns,
    /// encapsulations, the timeframe overlay), watermark, tick size and price style.
    /// </summary>
    public class RestoreSettings
    {
        /// <summary>
        /// Fills the three reference-typed members so that a new instance starts with an empty
        /// ATSSymbols list and default style objects instead of nulls. Id and chartTimeZoneInfo
        /// still start as null, numbers at zero and flags at false.
        /// </summary>
        public RestoreSettings()
        {
            ATSSymbols = new List<ATSSymbolsWrapper>();
            PriceStyleSettings = new PriceStyleSettings();
            BarsOverlayStyle = new OverlayBarStyle();
        }

        public string Id { get; set; }
        public int BarsAmount { get; set; }
        public bool UseBoxesMaxCount { get; set; }
        public bool IsGap { get; set; }
        public string chartTimeZoneInfo { get; set; }

        /// <summary>
        /// Time frame of the chart the drawings were taken from.
        /// </summary>
        public TimeSpan DrawingTimeFrame { get; set; }

        public bool ShowOrders { get; set; }
        public bool ShowPendingOrders { get; set; }
        public bool ShowAlerts { get; set; }
        public bool ShowEventMarkers { get; set; }
        public bool ShowHistoricalEventMarkers { get; set; }
        public ECEventVolatilityFilter EventVolatilityFilter { get; set; }
        public List<ATSSymbolsWrapper> ATSSymbols { get; set; }

        public bool ToolsAutoSelect { get; set; }
        public int FontSize { get; set; }
        public bool UseWatermark { get; set; }
        public Color Watermark { get; set; }
        public bool ShowPostMarket { get; set; }
        public Color PostMarketColor { get; set; }
        public bool AnchoredObjects { get; set; }
        /// <summary>
        /// An unset value is Default, the enum's first member, because an enum field starts at
        /// zero.
        /// </summary>
        public EConfigurablePipSize TickSize { get; set; }

        public bool DailyEncapsulation { get; set; }
        public bool WeeklyEncapsulation { get; set; }

        public bool BearishEngulfing { get; set; }
        public bool BearishShootingStar { get; set; }
        public bool BearishDarkCloudCover { get; set; }
        public bool BearishTweezerTops { get; set; }
        public bool BearishEveningStars { get; set; }
        public bool BullishEngulfing { get; set; }
        public bool BullishShootingStar { get; set; }
        public bool BullishPiercingLine { get; set; }
        public bool BullishTweezerBottoms { get; set; }
        public bool BullishMorningStars { get; set; }

        public PriceStyleSettings PriceStyleSettings { get; set; }

        public bool ShowBarsOverlay { get; set; }
        public int BarsOverlayInterval { get; set; }
        public EPeriodicity BarsOverlayPeriodicity { get; set; }
        /// <summary>
        /// Starts as a new OverlayBarStyle, the same default that TimeframeOverlayBuilder takes in
        /// its constructor and goes back to in StopAndClear.
        /// </summary>
        public OverlayBarStyle BarsOverlayStyle { get; set; }
    }
}
