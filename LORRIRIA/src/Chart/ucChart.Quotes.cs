/*
 * Feeds each incoming quote into two places, the chart's in-memory Bars list and the StockChartX
 * series, and keeps them in step. ProcessQuote picks one of three paths by chart type. MPD and SSL
 * rebuild or replace the trailing bars through NonStandardPriceStylesHelper. Other types either
 * update the last bar or append a new one, depending on the BarState that GlobalHelper.IsNextBar
 * returns. The Edit, Append and Remove helpers write only to StockChartX, while Bars is changed
 * separately under a lock on Bars itself. The fields _lastQuoteTime, _lastBarTime and _lastClose
 * carry state from one quote to the next, and ReAskMDP_SSL_History resets _lastBarTime before
 * asking for history again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.DataManager;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using NLog;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;
using IChartDataProvider = LORRIRIA.Auto_Trading_System.IChartDataProvider;


namespace LORRIRIA.Chart
{
    public partial class ucChart
    {
        #region QuoteHandler
        /// <summary>
        /// Applies one quote to the bars and the chart. skipUpdate stops the work after alert
        /// handling, before NotifyBarsChanged, the template condition checks and the light refresh.
        /// Several branches return early, and these early returns also skip those final steps.
        /// </summary>
        private void ProcessQuote(QuoteData quote, bool skipUpdate = false)
        {
            // The previous quote time is kept so the MPD branch can later compare the minute or
            // day of the old quote with the new one.
            DateTime lastQuoteDate = this._lastQuoteTime;

            // An older quote is dropped before _lastQuoteTime is set, so the next
            // quote is compared against the newest time seen.
            if (quote.Date < lastQuoteDate)
                return;

            _lastQuoteTime = quote.Date;
            // dateOnChart starts as the last bar time, and IsNextBar receives it by ref and may
            // move it to this quote's bar time. The last argument is true only when the quote's
            // symbol matches one of the main symbols, ignoring case.
            var dateOnChart = _lastBarTime;
            BarState barState = GlobalHelper.IsNextBar(quote.Date, Periodicity, Interval, ref dateOnChart, Core.GlobalCore.DataManager.MainSymbols.Any(p => p.Name.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase)));

            if (SelectedChartType == EChartType.MPD)
            {
                // The box size is copied into a local, so both helper calls below use the same
                // value.
                double localBoxSize = _renkoBoxSize;
                if (!IsVisible && IsChartLoaded)
                    NotifyBarsChanged(true);

                BarData cloneBar = null;
                lock (Bars)
                {
                    // No base bar exists when Bars is empty or _lastBarTime holds a sentinel, such
                    // as the MinValue set by ReAskMDP_SSL_History. In that case the quote is
                    // dropped.
                    if (Bars.Count == 0 || _lastBarTime == DateTime.MaxValue || _lastBarTime == DateTime.MinValue)
                        return;

                    // Bars dated after _lastBarTime are the provisional bars built from earlier
                    // quotes in the current span. prev is the last settled bar they build on.
                    List<BarData> lastBars = Bars.Where(a => a.Date > _lastBarTime).ToList();
                    var prev = Bars.LastOrDefault(a => a.Date <= _lastBarTime);
                    if (prev == null)
                        return;

                    // Rebuilds the provisional bars from scratch for this price, starting from
                    // _lastClose and prev.
                    List<BarData> newBars = NonStandardPriceStylesHelper.ProcessQuoteOnRenko(quote.Price, _lastBarTime, _lastClose, prev, localBoxSize);
                    
                    // When the number of provisional bars changed, every old one is removed from
                    // both Bars and the chart and the new list is appended. For example, two old
                    // bars and three new ones give two removals and three appends. When the count
                    // is unchanged, nothing is replaced and only the chart's last record is edited
                    // from the newest computed bar.
                    if (lastBars.Count != newBars.Count)
                    {
                        foreach (BarData lastBar in lastBars)
                        {
                            Bars.Remove(lastBar);
                            RemoveBar(lastBar, false);
                        }
                        foreach (BarData newBar in newBars)
                        {
                            AppendBar(newBar);
                        }
                        Bars.AddRange(newBars);
                        cloneBar = newBars.LastOrDefault();
                        if (cloneBar != null)
                        {
                            // The chart record is edited before UpdateBar, so
                            // EditLastValueOnStockChartX compares open and close as the helper
                            // returned them when it picks high or low.
                            EditLastValueOnStockChartX(cloneBar, quote);
                            cloneBar.UpdateBar(quote.Price, quote.TradedVolume);
                        }
                    }
                    else
                    {
                        cloneBar = newBars.LastOrDefault();
                        if (cloneBar != null)
                        {
                            EditLastValueOnStockChartX(cloneBar, quote);
                            cloneBar.UpdateBar(quote.Price, quote.TradedVolume);
                        }
                    }

                    // Compares only the minute of the new and previous quote times, or the day of
                    // year for symbols in _specSymbols. For example, 10:04:59 followed by 10:05:00
                    // gives false, and the span is settled below.
                    bool areHoursEquals = _lastQuoteTime.Minute == lastQuoteDate.Minute;
                    if (_specSymbols.Contains(Symbol))
                        areHoursEquals = _lastQuoteTime.DayOfYear == lastQuoteDate.DayOfYear;
                    if (!areHoursEquals)
                    {
                        // On a new minute or day, the provisional bars are discarded and the
                        // settled bars are regenerated from this quote by GetNewOrigRenko.
                        foreach (BarData lastBar in Bars.Where(a => a.Date > _lastBarTime).ToList())
                        {
                            Bars.Remove(lastBar);
                            RemoveBar(lastBar, false);
                        }

                        {
                            var origRenko = NonStandardPriceStylesHelper.GetNewOrigRenko(quote.Price, _lastBarTime, quote.Price, prev, localBoxSize);
                            if (origRenko.Count > 0)
                            {
                                BarData cloned = null;
                                foreach (var bar in origRenko)
                                {
                                    cloned = bar;
                                    AppendBar(bar);
                                }
                                Bars.AddRange(origRenko);
                                Bars.Remove(cloned);
                                Bars.Add(cloned);
                                {
                                    var last = origRenko.Last();
                                    // _lastClose and the chart's LastOrigClose both take the
                                    // newest generated close, which is the base for the next call
                                    // to ProcessQuoteOnRenko.
                                    _lastClose = StockChartX.LastOrigClose = last.Close;
                                }
                            }
                            // _lastBarTime moves to the bar time from IsNextBar even when no bar
                            // was generated, so later quotes treat this span as settled.
                            _lastBarTime = StockChartX.LastOrigDate = dateOnChart;

                            // Bars is trimmed from the front down to BarsAmount. The chart series
                            // is not trimmed here.
                            while (Bars.Count > BarsAmount)
                            {
                                Bars.RemoveAt(0);
                            }
                        }
                    }

                    // Every MPD quote that reaches this point raises FireOnBarChanged, whether or
                    // not the span settled.
                    FireOnBarChanged();
                }
            }
            else if (SelectedChartType == EChartType.SSL)
            {
                if (!IsVisible && IsChartLoaded)
                    NotifyBarsChanged(true);
                lock (Bars)
                {
                    // The SSL path needs at least three bars; with two or fewer, the quote is
                    // ignored.
                    if (Bars.Count <= 2)
                        return;

                    // On the first quote after a load, a last bar that already has this quote's
                    // bar time becomes the live bar, and the bar before it becomes the base.
                    // Otherwise a new live bar is started with the current last bar as its base,
                    // and it is appended after the helper fills it.
                    if (_lastLightSSlBar == null)
                    {
                        bool isAdd = false;
                        var bar = Bars.Last();
                        if (bar.Date == dateOnChart)
                        {
                            _lastLightSSlBar = bar;
                            bar = Bars.LastOrDefault(a => a.Date < _lastLightSSlBar.Date);
                        }
                        else
                        {
                            isAdd = true;
                            _lastLightSSlBar = new BarData();
                            _lastLightSSlBar.Date = dateOnChart;
                        }
                        // _lastClose and LastOrigClose take the base bar's close.
                        StockChartX.LastOrigClose = _lastClose = bar.Close;
                        NonStandardPriceStylesHelper.ProcessQuoteOnLineBreak(quote.Price, bar, ref _lastLightSSlBar);
                        if (isAdd)
                        {
                            AppendBar(_lastLightSSlBar);
                            Bars.Add(_lastLightSSlBar);
                        }
                    }
                    else if (barState == BarState.Next)
                    {
                        // On a new bar time, the live bar is settled only if its high or low went
                        // outside the range held in _sslMax and _sslMin. Otherwise it is rebuilt
                        // in place under the new date.
                        _lastBarTime = dateOnChart;
                        if (_lastLightSSlBar.High > _sslMax || _lastLightSSlBar.Low < _sslMin)
                        {
                            // The range is reset, then recomputed from the open and close of the
                            // last _linesNumber bars, or of all bars when there are fewer. For
                            // example, with _linesNumber 3, closes 10, 12, 11 and opens 9, 12, 11,
                            // the range becomes 9 to 12. The live bar being settled is already in
                            // Bars, so it is included.
                            _sslMax = 0;
                            _sslMin = double.MaxValue;
                            List<BarData> list;
                            if (Bars.Count > _linesNumber)
                            {
                                list = Bars.Skip(Math.Max(0, Bars.Count() - _linesNumber)).ToList();
                            }
                            else
                            {
                                list = Bars.ToList();
                            }

                            for (int i = 0; i < list.Count; i++)
                            {
                                _sslMax = Math.Max(list[i].Close, _sslMax);
                                _sslMax = Math.Max(list[i].Open, _sslMax);
                                _sslMin = Math.Min(list[i].Close, _sslMin);
                                _sslMin = Math.Min(list[i].Open, _sslMin);
                            }
                            // The finished live bar is written to the chart's last record. A fresh
                            // live bar is then started with the last bar in Bars as its base.
                            EditLastValueOnStockChartX(_lastLightSSlBar);
                            FireOnBarChanged();
                            StockChartX.LastOrigClose = _lastClose = _lastLightSSlBar.Close;
                            _lastLightSSlBar = new BarData();
                            _lastLightSSlBar.Date = dateOnChart;
                            var lastBar = Bars.Last();
                            NonStandardPriceStylesHelper.ProcessQuoteOnLineBreak(quote.Price, lastBar, ref _lastLightSSlBar);
                            AppendBar(_lastLightSSlBar);
                            Bars.Add(_lastLightSSlBar);

                            while (Bars.Count > BarsAmount)
                            {
                                Bars.RemoveAt(0);
                            }
                        }
                        else
                        {
                            // barState is set to Current, so the alert container and
                            // NotifyBarsChanged below treat this quote as an update rather than a
                            // new bar.
                            Freeze();
                            barState = BarState.Current;
                            Bars.Remove(_lastLightSSlBar);
                            RemoveBar(_lastLightSSlBar, true);
                            _lastLightSSlBar.Date = dateOnChart;
                            var prev = Bars.LastOrDefault(a => a.Date < _lastLightSSlBar.Date);
                            NonStandardPriceStylesHelper.ProcessQuoteOnLineBreak(quote.Price, prev, ref _lastLightSSlBar);
                            AppendBar(_lastLightSSlBar);
                            Bars.Add(_lastLightSSlBar);
                            Melt();
                        }
                    }
                    else
                    {
                        // For a quote in the same bar time, the last bar in Bars is taken as live
                        // and recomputed against the bar before it.
                        _lastLightSSlBar = Bars.Last();
                        var cur1 = Bars.LastOrDefault(a => a.Date < _lastLightSSlBar.Date);
                        NonStandardPriceStylesHelper.ProcessQuoteOnLineBreak(quote.Price, cur1, ref _lastLightSSlBar);
                    }
                    // Every SSL quote that gets here ends by writing the live bar to the chart's
                    // last record and raising FireOnBarChanged.
                    EditLastValueOnStockChartX(_lastLightSSlBar);
                    FireOnBarChanged();
                }
            }
            else
            {
                // For other chart types, _lastBarTime follows the bar time from IsNextBar on every
                // quote, including quotes in the current bar.
                _lastBarTime = dateOnChart;
                if (barState == BarState.Current)
                {
                    EditLastValueOnStockChartX(quote);
                    lock (Bars)
                    {
                        if (Bars.Count > 0)
                        {
                            // When the close already equals the price, the bar is still updated.
                            // The method then returns inside the lock, which skips the alert
                            // container and every later refresh step.
                            bool hasPrice = Bars.Last().Close == quote.Price;
                            Bars.Last().UpdateBar(quote.Price, quote.TradedVolume);
                            if (hasPrice)
                                return;
                            FireOnBarChanged();
                        }
                    }

                    // A hidden, loaded chart skips alerts and the refresh unless NeedUpdate
                    // returns true.
                    if (!IsVisible && IsChartLoaded && !NeedUpdate())
                        return;
                }
                else if (barState == BarState.Next)
                {
                    if (!IsVisible && IsChartLoaded)
                        NotifyBarsChanged(true);
                    // The chart gets its new record first, then Bars gets a matching bar. Both
                    // open at the previous close, unless Bars is empty or the symbol is an
                    // additional symbol, in which case the open is the quote price.
                    AppendValueToStockChartX(quote);
                    lock (Bars)
                    {
                        var open = quote.Price;
                        var isAdditionalSymbol = _core.DataManager.IsAdditionalSymbol(Symbol);
                        if (Bars.Count != 0 && !isAdditionalSymbol)
                            open = Bars.Last().Close;
                        Bars.Add(new BarData
                        {
                            Date = _lastBarTime,
                            Open = open,
                            High = quote.Price,
                            Low = quote.Price,
                            Close = quote.Price,
                            Volume = quote.TradedVolume
                        });
                        // Bars is trimmed from the front down to BarsAmount before post-market
                        // coloring runs.
                        while (Bars.Count > BarsAmount)
                        {
                            Bars.RemoveAt(0);
                        }

                        ColorPostMarketBars();
                    }
                    // A hidden, loaded chart only notifies listeners and passes the quote to the
                    // alert container. It then returns before the shared tail, so the alert call
                    // is made once.
                    if (!IsVisible && IsChartLoaded)
                    {
                        NotifyBarsChanged(true);
                        _objectAlertContainer.OnNewQuote(quote.Date, quote.Price, barState == BarState.Next);

                        return;
                    }
                    // Smart fib levels are recomputed only when a new bar starts.
                    UpdateSmartFibs();
                }
            }
            // Only the Current and Next states reach the alert container. For MPD, any other state
            // still falls through to the refresh below.
            if (barState == BarState.Current || barState == BarState.Next)
                _objectAlertContainer.OnNewQuote(quote.Date, quote.Price, barState == BarState.Next);

            if (skipUpdate)
                return;

            // The argument tells listeners whether a new bar was added.
            NotifyBarsChanged(barState == BarState.Next);
            _templateSetter.CheckAllConditions();
            RefreshChartLight();
        }

        /// <summary>
        /// Converts a history reply with ConvertToRenko and appends only bars dated after the
        /// current last bar, so overlapping history is not duplicated. For example, a last bar at
        /// 10:05 and converted bars at 10:04, 10:05 and 10:06 append only 10:06. Nothing happens
        /// when Bars is empty.
        /// </summary>
        private void OnAdditionalRenkoHistoryCallBack(Request request, List<BarData> bars)
        {
            List<BarData> newBars = NonStandardPriceStylesHelper.ConvertToRenko(bars, _renkoBoxSize, BarsAmount, false);
            BarData last = Bars.LastOrDefault();
            if (last == null)
                return;
            var addBars = newBars.Where(p => p.Date > last.Date);
            // Bars and the chart are changed on the dispatcher thread. addBars is a lazy query, so
            // it is evaluated there.
            this.Dispatcher.Invoke(new Action(() =>
            {
                foreach (BarData barData in addBars)
                {
                    AppendBar(barData);
                    Bars.Add(barData);
                }
            }));
            // After the append, _lastBarTime, _lastClose and the chart's LastOrig values take the
            // new last bar, which becomes the base for the next MPD quote.
            _lastBarTime = StockChartX.LastOrigDate = Bars.Last().Date;
            _lastClose = StockChartX.LastOrigClose = Bars.Last().Close;
        }

        /// <summary>
        /// Collects the AutoABCDUpTool drawings on the chart that have fibo trades, and sends each
        /// one's current levels to the trading manager along with the last quote price.
        /// </summary>
        private void UpdateSmartFibs()
        {
            var fibs = StockChartX.LineStudiesCollection.ToList().Where(p => p is ModulusFE.LineStudies.AutoABCDUpTool && Core.GlobalCore.SmartFibsTradingManager.IsFiboTradesExist(p.AlertID)).Cast<ModulusFE.LineStudies.AutoABCDUpTool>().ToList();
            if(fibs.Count == 0)
                return;
            StockChartX.ForceUpdate();
            foreach (var item in fibs)
            {
                TradableSmartFibStyle style;
                // A style stored for the alert ID in _smartFibsStyle is used when present;
                // otherwise the template's default is used. The dictionary is read under its own
                // lock.
                lock (_smartFibsStyle)
                {
                    if (_smartFibsStyle.ContainsKey(item.AlertID))
                        style = _smartFibsStyle[item.AlertID];
                    else
                        style = this.LastTemplate.AppDrawingsStyle.GeTradableSmartFibStyle();
                }
                // An inactive tool has its trades cleared and is skipped.
                if (!item.IsActive())
                {
                    Core.GlobalCore.SmartFibsTradingManager.ClearFiboTrades(item.AlertID);
                    continue;
                }
                var number = item.GetLastNumbers();
                // A null list of numbers returns from the whole method, so later tools in the list
                // are not updated on this call.
                if (number == null)
                    return;

                var levels = number.Select(p => new SmartFibLevel
                {
                    Level = p.Number,
                    Price = p.Price
                }).ToList();

                Core.GlobalCore.SmartFibsTradingManager.UpdateFiboLevels(levels, item.AlertID, LastQuotePrice, style.IsCurrentSmartFib);
            }
        }

        /// <summary>
        /// Merges a quote into the chart's last record. High and low only widen to include the
        /// price, close becomes the price, and volume is set to the quote's traded volume. For
        /// example, high 10, low 8 and price 11 set high and close to 11 and leave low at 8.
        /// </summary>
        private void EditLastValueOnStockChartX(QuoteData quote)
        {
            if (StockChartX.RecordCount == 0)
                return;
            var high = StockChartX.GetValue(string.Concat(StockChartX.Symbol, ".high"), StockChartX.RecordCount - 1);
            var low = StockChartX.GetValue(string.Concat(StockChartX.Symbol, ".low"), StockChartX.RecordCount - 1);
            if (quote.Price > high)
                StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".high"), StockChartX.RecordCount - 1, quote.Price);
            if (quote.Price < low)
                StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".low"), StockChartX.RecordCount - 1, quote.Price);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".close"), StockChartX.RecordCount - 1, quote.Price);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".volume"), StockChartX.RecordCount - 1, quote.TradedVolume);
        }

        /// <summary>
        /// Edits the last chart record from a computed bar and a quote. A falling bar (open above
        /// close) gets its low set to the price, a rising bar gets its high set, and a flat bar
        /// gets neither. Open and volume come from the bar, and close comes from the quote.
        /// </summary>
        private void EditLastValueOnStockChartX(BarData bar, QuoteData quote)
        {
            if (StockChartX.RecordCount == 0 || bar == null)
                return;
            if (bar.Open > bar.Close)
                StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".low"), StockChartX.RecordCount - 1, quote.Price);
            else if (bar.Open < bar.Close)
                StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".high"), StockChartX.RecordCount - 1, quote.Price);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".open"), StockChartX.RecordCount - 1, bar.Open);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".close"), StockChartX.RecordCount - 1, quote.Price);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".volume"), StockChartX.RecordCount - 1, bar.Volume);
        }

        /// <summary>
        /// Writes all five values of a bar to the chart record found by the bar's own date, instead
        /// of by the last record index.
        /// </summary>
        private void EditValueByTimestamp(BarData bar)
        {
            if (StockChartX.RecordCount == 0 || bar == null)
                return;
            StockChartX.EditValue(string.Concat(StockChartX.Symbol, ".open"), bar.Date, bar.Open);
            StockChartX.EditValue(string.Concat(StockChartX.Symbol, ".high"), bar.Date, bar.High);
            StockChartX.EditValue(string.Concat(StockChartX.Symbol, ".low"), bar.Date, bar.Low);
            StockChartX.EditValue(string.Concat(StockChartX.Symbol, ".close"), bar.Date, bar.Close);
            StockChartX.EditValue(string.Concat(StockChartX.Symbol, ".volume"), bar.Date, bar.Volume);
        }
        /// <summary>
        /// Overwrites the last record with all five values of the bar, with no merging.
        /// </summary>
        private void EditLastValueOnStockChartX(BarData bar)
        {
            if (StockChartX.RecordCount == 0 || bar == null)
                return;
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".open"), StockChartX.RecordCount - 1, bar.Open);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".high"), StockChartX.RecordCount - 1, bar.High);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".low"), StockChartX.RecordCount - 1, bar.Low);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".close"), StockChartX.RecordCount - 1, bar.Close);
            StockChartX.EditValueByRecord(string.Concat(StockChartX.Symbol, ".volume"), StockChartX.RecordCount - 1, bar.Volume);
        }

        /// <summary>
        /// Appends the bar as a new record, one value in each of the five series at the bar's date.
        /// Bars itself is not changed.
        /// </summary>
        private void AppendBar(BarData bar)
        {
            StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Open, bar.Date, bar.Open);
            StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.High, bar.Date, bar.High);
            StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Low, bar.Date, bar.Low);
            StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Close, bar.Date, bar.Close);
            StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Volume, bar.Date, bar.Volume);
        }

        /// <summary>
        /// Deletes the chart record at the bar's date. Bars is not touched, so callers remove the
        /// bar from Bars themselves.
        /// </summary>
        private void RemoveBar(BarData bar, bool skipObjRemoving = false)
        {
            StockChartX.DeleteTimestamps(new[] { bar.Date }, skipObjRemoving);
        }
        /// <summary>
        /// Appends the chart record for a new bar at _lastBarTime, so _lastBarTime must be set
        /// first, as ProcessQuote does. Errors are logged and not rethrown.
        /// </summary>
        private void AppendValueToStockChartX(QuoteData quote)
        {
            try
            {
                // Normally the open is the previous close, and high and low widen to cover both
                // the open and the price. For example, a previous close of 10 and a price of 10.5
                // give open 10, high 10.5 and low 10. When IsGap is set and the quote comes from
                // the one feed name checked here, all four prices equal the quote price.
                if (!IsGap || quote.FeedName != "BarchartsBATS")
                {
                    double open = quote.Price;
                    var isAdditionalSymbol = _core.DataManager.IsAdditionalSymbol(Symbol);
                    if (Bars.Count != 0 && !isAdditionalSymbol)
                        open = Bars.Last().Close;
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Open, _lastBarTime, open);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.High, _lastBarTime, open > quote.Price ? open : quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Low, _lastBarTime, open < quote.Price ? open : quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Close, _lastBarTime, quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Volume, _lastBarTime, quote.TradedVolume);
                }
                else
                {
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Open, _lastBarTime, quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.High, _lastBarTime, quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Low, _lastBarTime, quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Close, _lastBarTime, quote.Price);
                    StockChartX.AppendValue(StockChartX.Symbol, ModulusFE.SeriesTypeOHLC.Volume, _lastBarTime, quote.TradedVolume);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        /// <summary>
        /// Requests history again for MPD and SSL charts. _lastBarTime is cleared first, and while
        /// it holds MinValue the MPD path drops quotes.
        /// </summary>
        private void ReAskMDP_SSL_History(int resultBarsCount, int mdpBarsCount)
        {
            _lastBarTime = DateTime.MinValue;
            // The requested count is resultBarsCount times twice the integer quotient of
            // BarsAmount by mdpBarsCount. For example, BarsAmount 500, mdpBarsCount 100 and
            // resultBarsCount 50 give 50 * (5 * 2) = 500. An mdpBarsCount of zero throws.
            Request request = new Request
            {
                Selection = new ChartSelection
                {
                    Symbol = Symbol,
                    Periodicity = Periodicity,
                    BarsAmount = resultBarsCount * (BarsAmount / mdpBarsCount * 2),
                    Interval = Interval,
                    StockRegularSession = !ShowPrePostMarket,
                    IsGap = IsGap
                },
                Callback = OnHistoryCallBack
            };

            if (SelectedChartType == EChartType.MPD)
            {
                // For MPD, a large tick request becomes a second request for a fiftieth of the
                // count, and a large second request becomes a minute request for a twentieth. The
                // checks run in order, so a tick request can be converted twice. For example,
                // 3,000,000 ticks become 60,000 seconds, then 3,000 minutes.
                if (request.Selection.Periodicity == EPeriodicity.Tick &&
                    request.Selection.BarsAmount > 20000)
                {
                    request.Selection.BarsAmount = request.Selection.BarsAmount / 50;
                    request.Selection.Periodicity = EPeriodicity.Second;
                }

                if (request.Selection.Periodicity == EPeriodicity.Second &&
                    request.Selection.BarsAmount > 20000)
                {
                    request.Selection.BarsAmount = request.Selection.BarsAmount / 20;
                    request.Selection.Periodicity = EPeriodicity.Minute;
                }
            }

            // Requests for every chart type are capped at 20000 bars after any conversion.
            if (request.Selection.BarsAmount > 20000)
                request.Selection.BarsAmount = 20000;

            // The reply is delivered to OnHistoryCallBack, which is set as the request's callback
            // above.
            _dataManager.GetHistory(request, false);
        }
        #endregion

    }
}
