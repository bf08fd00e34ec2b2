using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using fxcore2;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// Builds a bar history from repeated snapshot requests, each ending at the earliest bar seen
    /// so far, until BarsAmount distinct bars arrive or the server stops giving new ones.
    /// </summary>
    internal class HistoryDispatcher : DispatcherBase
    {
        #region Properties and Fields

        /// <summary>
        /// This is a way to compense error 20 - receive corrupt response.
        /// The problem that fxcore feed all history responses into the responseListener, 
        /// and we get not matched data.
        /// This inner class keep together original request data: 
        /// bars amount per request, time frame, and states are we included weekends in request.
        /// Also this class contains response data: just raw income bars, and missed sub requests id
        /// </summary>
        private class HistoryRequest
        {
            /// <summary>
            /// Id handed back to the caller and passed to OnHistoryCallback. One Id may own several
            /// sub requests.
            /// </summary>
            public Guid Id { get; set; }
            public string Symbol { get; set; }
            public uint BarsAmount { get; set; }
            public FXCMTimeFrame TimeFrame { get; set; }
            public bool IsIncludedWeekends { get; set; }
            public DateTime LastBarTime { get; set; }
            /// <summary>
            /// Every sub request id ever sent for this request. Responses and failures are matched
            /// back to the request through this list.
            /// </summary>
            public List<string> SubRequestList { get; set; }
            /// <summary>
            /// Kept sorted by Date and distinct after each response. It may hold more than
            /// BarsAmount until TransformBarsAndSend trims it.
            /// </summary>
            public List<Bar> IncomeBars { get; set; }

            public HistoryRequest()
            {
                SubRequestList = new List<string>();
                IncomeBars = new List<Bar>();
            }
        }

        private readonly O2GResponseReaderFactory _factory;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by the caller's thread and the response callbacks, so it is touched only under
        /// its own lock. Their sub request id lists are changed under it too; the rest of each
        /// HistoryRequest is changed without the lock.
        /// </summary>
        private readonly List<HistoryRequest> _requests = new List<HistoryRequest>();

        #endregion

        internal HistoryDispatcher(FXCMDispatcher dispatcher, O2GSession session)
            : base(dispatcher, session)
        {
            _factory = _session.getResponseReaderFactory();
        }

        /// <summary>
        /// Share public method, to use this Dispatcher. 
        /// Symbol - all FXCM supported symbols. Example, "GBP/USD";
        /// bars amount - the amount of bars that plugin will return;
        /// time frame - FXCM support: Min1, Min5, Min15, Min30, Hour1, Hour2, Hour3, Hour4, Hour6, Hour8, Day1, Week1, Month1
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="barsAmount"></param>
        /// <param name="timeFrame"></param>
        /// <param name="isIncludeWeekends">Do you want to include weekends in returned data? </param>
        /// <returns></returns>
        internal Guid GetHistory(string symbol, uint barsAmount, FXCMTimeFrame timeFrame, bool isIncludeWeekends = true)
        {
            // An empty Guid means nothing was queued and no callback will come for this call.
            if (string.IsNullOrWhiteSpace(symbol))
            {
                _logger.Warn("Symbol equals null");
                return Guid.Empty;
            }

            _logger.Trace("GetHistory by bars amount: {0} Bars {1} ", symbol, barsAmount);
            var historyRequest = new HistoryRequest
            {
                Id = Guid.NewGuid(),
                Symbol = symbol,
                BarsAmount = barsAmount,
                TimeFrame = timeFrame,
                IsIncludedWeekends = isIncludeWeekends,
                LastBarTime = DateTime.Now // Start RateDown from now
            };

            lock (_requests)
            {
                // Added before the first send so a response that comes back at once can still find
                // its request.
                _requests.Add(historyRequest);    
            }

            // Send initial request
            if (!SendSubRequest(historyRequest))
            {
                _logger.Warn("Failed to send sub request. History request Id:" + historyRequest.Id);
                // The request is already in the list, so it goes through the normal callback path
                // with an error and is removed.
                TransformBarsAndSend(historyRequest, "Error while sending history request");
                return Guid.Empty;
            }
            return historyRequest.Id;
        }

        /// <summary>
        /// Sends one snapshot chunk from ZERODATE up to LastBarTime. Returns false, and records no
        /// id, if the request could not be built or sent.
        /// </summary>
        private bool SendSubRequest(HistoryRequest historyRequest)
        {
            O2GRequest request;

            try
            {
                O2GRequestFactory factory = _session.getRequestFactory();
                // The factory is null while there is no logged-in session.
                if (factory == null)
                {
                    _logger.Warn("Trying to request history while not logged");
                    return false;
                }

                O2GTimeframeCollection timeframes = factory.Timeframes;

                var timeFrame = ToFXCMTimeFrame(historyRequest.TimeFrame);
                O2GTimeframe pO2GTimeframe = timeframes[timeFrame];
                if (pO2GTimeframe == null)
                {
                    _logger.Warn("Bad timeframe format:'{0}'. O2GTimeframe returns null", timeFrame);
                    return false;
                }
                request = factory.createMarketDataSnapshotRequestInstrument(historyRequest.Symbol, pO2GTimeframe, (int)historyRequest.BarsAmount);
                int interval;
                string unit;
                GetIntervalAndTimeUnit(historyRequest.TimeFrame, out interval, out unit);
                // The computed date only drives this warning. The request itself always starts
                // from ZERODATE.
                if (CalculateFromDate(historyRequest.LastBarTime, unit, interval) == DateTime.MinValue)
                {
                    _logger.Warn("CalculateFromDate returned min date"); 
                }
                factory.fillMarketDataSnapshotRequestTime(request, factory.ZERODATE, historyRequest.LastBarTime, historyRequest.IsIncludedWeekends);
            }
            catch (Exception e)
            {
                _logger.Error("Error while forming request: " + e);
                return false;
            }

            // Recorded before sending, as the response may arrive before sendRequest returns. A
            // failed send takes the id out again, so it cannot be matched later.
            lock (_requests)
            {
                historyRequest.SubRequestList.Add(request.RequestID);
            }
            // Send request
            try
            {
                _session.sendRequest(request);
            }
            catch (Exception ex)
            {
                lock (_requests)
                {
                    historyRequest.SubRequestList.Remove(request.RequestID);
                }
                _logger.Error("Error while sending request: " + ex);
                return false;
            }
            
            _logger.Trace("Sending request id: {0}, timefrom: ZERODATE, timeto: {1}, Is include weekends {2}", request.RequestID, historyRequest.LastBarTime, historyRequest.IsIncludedWeekends);
            return true;
        }

        /// <summary>
        /// Return FXCM time frame depended on input value
        /// </summary>
        /// <param name="timeFrame"></param>
        /// <returns></returns>
        private static string ToFXCMTimeFrame(FXCMTimeFrame timeFrame)
        {
            switch (timeFrame)
            {
                case FXCMTimeFrame.Min_1:
                    return "m1";
                case FXCMTimeFrame.Min_5:
                    return "m5";
                case FXCMTimeFrame.Min_15:
                    return "m15";
                case FXCMTimeFrame.Min_30:
                    return "m30";
                case FXCMTimeFrame.Hour_1:
                    return "H1";
                case FXCMTimeFrame.Hour_2:
                    return "H2";
                case FXCMTimeFrame.Hour_3:
                    return "H3";
                case FXCMTimeFrame.Hour_4:
                    return "H4";
                case FXCMTimeFrame.Hour_6:
                    return "H6";
                case FXCMTimeFrame.Hour_8:
                    return "H8";
                case FXCMTimeFrame.Day_1:
                    return "D1";
                case FXCMTimeFrame.Week_1:
                    return "W1";
                case FXCMTimeFrame.Month_1:
                    return "M1";
            }
            // Thrown for any enum value without a case. A new FXCMTimeFrame member needs a case
            // here and in GetIntervalAndTimeUnit.
            throw new InvalidOperationException();
        }

        private void GetIntervalAndTimeUnit(FXCMTimeFrame timeFrame, out int interval, out string frame)
        {
            switch (timeFrame)
            {
                case FXCMTimeFrame.Min_1:
                    interval = 1;
                    frame = FXCMTimeUnits.Minutes;
                    return;
                case FXCMTimeFrame.Min_5:
                    interval = 5;
                    frame = FXCMTimeUnits.Minutes;
                    return;
                case FXCMTimeFrame.Min_15:
                    interval = 15;
                    frame = FXCMTimeUnits.Minutes;
                    return;
                case FXCMTimeFrame.Min_30:
                    interval = 30;
                    frame = FXCMTimeUnits.Minutes;
                    return;
                case FXCMTimeFrame.Hour_1:
                    interval = 1;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Hour_2:
                    interval = 2;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Hour_3:
                    interval = 3;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Hour_4:
                    interval = 4;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Hour_6:
                    interval = 6;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Hour_8:
                    interval = 8;
                    frame = FXCMTimeUnits.Hour;
                    return;
                case FXCMTimeFrame.Day_1:
                    interval = 1;
                    frame = FXCMTimeUnits.Day;
                    return;
                case FXCMTimeFrame.Week_1:
                    interval = 1;
                    frame = FXCMTimeUnits.Week;
                    return;
                case FXCMTimeFrame.Month_1:
                    interval = 1;
                    frame = FXCMTimeUnits.Month;
                    return;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Goes back 300 intervals from 'to'. For example, H4 gives 4*300 = 1200 hours, which is 50
        /// days. An unknown unit returns DateTime.MinValue.
        /// </summary>
        private static DateTime CalculateFromDate(DateTime to, string timeUnit, int interval)
        {
            var from = DateTime.MinValue;
            if (timeUnit.Equals(FXCMTimeUnits.Minutes)) 
            {
                from = to.Subtract(TimeSpan.FromMinutes(interval*300));
            }
            else if (timeUnit.Equals(FXCMTimeUnits.Hour))
            {
                from = to.Subtract(TimeSpan.FromHours(interval*300));
            }
            else if (timeUnit.Equals(FXCMTimeUnits.Day))
            {
                from = to.Subtract(TimeSpan.FromDays(interval*300));
            }
            else if (timeUnit.Equals(FXCMTimeUnits.Week))
            {
                from = to.Subtract(TimeSpan.FromDays(7*interval*300));
            }
            else if (timeUnit.Equals(FXCMTimeUnits.Month))
            {
                from = to.Subtract(TimeSpan.FromDays(217*interval*300));
            }

            return from;
        }

        /// <summary>
        /// Called for every history response, because fxcore sends them all to one listener. The
        /// response is matched to its request by sub request id.
        /// </summary>
        internal void ProcessResponse(string requestId, O2GResponse response)
        {
            _logger.Trace("New server response. Response Id: " + requestId);


            HistoryRequest historyRequest;
            lock (_requests)
            {
                // A case-insensitive match on any sub request id of any pending request.
                historyRequest = _requests
                    .FirstOrDefault(request => request.SubRequestList.FirstOrDefault(s => s.Equals(requestId, StringComparison.OrdinalIgnoreCase)) != null);
            }

            if (historyRequest == null)
            {
                _logger.Warn("SubRequest id {0} was not in the list.", requestId);
                return;
            }

            var bars = new List<Bar>();

            O2GMarketDataSnapshotResponseReader reader;
            int i;
            try
            {
                reader = _factory.createMarketDataSnapshotReader(response);

                for (i = 0; i < reader.Count; i++)
                {
                    bars.Add(new Bar
                    {
                        Date = reader.getDate(i),
                        Ask = reader.getAsk(i),
                        AskOpen = reader.getAskOpen(i),
                        AskHigh = reader.getAskHigh(i),
                        AskLow = reader.getAskLow(i),
                        AskClose = reader.getAskClose(i),

                        Bid = reader.getBid(i),
                        BidOpen = reader.getBidOpen(i),
                        BidHigh = reader.getBidHigh(i),
                        BidLow = reader.getBidLow(i),
                        BidClose = reader.getBidClose(i),

                        Volume = reader.getVolume(i)
                    });
                }
            }
            catch (Exception e)
            {
                // If reading fails part way, the bars read so far are still used below.
                _logger.Error("Error while converting history bars: " + e);
            }

            // We make a few request to the server. After each request we normally get last bar.
            // Add this 'last' bar to the Income bars.
            _logger.Trace("Income bars cout: {0}; first: {1}; last: {2}", 
                bars.Count,
                bars.Count >2 ? bars.First().Date : DateTime.MinValue, 
                bars.Count > 2 ? bars.Last().Date : DateTime.MinValue);
            historyRequest.IncomeBars.AddRange(bars);
            // Order by date, and select distinct
            historyRequest.IncomeBars = historyRequest.IncomeBars.OrderBy(bar => bar.Date).ToList();
            // Distinct depends on Bar.Equals and GetHashCode. A bar sent again with the same
            // fields in two chunks collapses to one entry. Sorting first keeps the list ordered by
            // date.
            historyRequest.IncomeBars = historyRequest.IncomeBars.Distinct().ToList();
            

            // We have enough bars or response does not contains new bars.
            if (historyRequest.IncomeBars.Count >= historyRequest.BarsAmount || bars.Count <= 1)
            {
                // Fxcm return 1 or zero bars for 2 reasons: 
                // 1. we have got all bars
                // 2. we try to get more bars than FXCM display 
                // https://groups.google.com/forum/?fromgroups=#!searchin/devguildfxcm/too$20many$20requested$20bars$20exception%7Csort:date/devguildfxcm/cWPwT3oEaBY/DXHGXP0KurgJ
                if (bars.Count == 0)
                {
                    _logger.Warn("Was requested maximum history data.");
                }
                _logger.Trace("...Last bar arrived - send to user");
                TransformBarsAndSend(historyRequest);
                return;
            }
            // We need more bars. Get minimum bar time for the next request.
            _logger.Trace("...Still less than needed bars amount- send next bars");
            // The list is sorted, so the first bar is the earliest. The next chunk ends at its
            // time.
            Bar firstBar = historyRequest.IncomeBars.FirstOrDefault();
            historyRequest.LastBarTime = firstBar == null ? DateTime.Now : firstBar.Date;
            // A failed send ends the request with an error, as a failed first send does.
            if (!SendSubRequest(historyRequest))
            {
                TransformBarsAndSend(historyRequest, "Error while sending history request");
            }
        }

        /// <summary>
        /// Removes the request and always calls OnHistoryCallback once, with the newest BarsAmount
        /// bars. An empty error string means success.
        /// </summary>
        private void TransformBarsAndSend(HistoryRequest historyRequest, string error = "")
        {
            lock (_requests)
            {
                _requests.Remove(historyRequest);
            }
            // Remove duplicated bars. Remove very old. Select exact bars amount (larger part)
            historyRequest.IncomeBars = historyRequest.IncomeBars.Distinct().ToList();
            // Keeps only the newest bars. For example, 1250 bars with BarsAmount 1000 skips 250. A
            // negative count, when there are fewer bars than asked for, skips none.
            historyRequest.IncomeBars = historyRequest.IncomeBars.Skip(historyRequest.IncomeBars.Count - (int)historyRequest.BarsAmount).ToList();
            _FxcmDispatcher.OnHistoryCallback(historyRequest.Id, historyRequest.IncomeBars, error);
        }

        /// <summary>
        /// Returns true only when the failed id belongs to a pending history request. The whole
        /// request then ends with an error and keeps any bars gathered so far.
        /// </summary>
        internal override bool ProcessRequestFailure(string requestId, string errorMsg)
        {
            HistoryRequest historyRequest;

            lock (_requests)
            {
                historyRequest = _requests
                    .FirstOrDefault(request => request.SubRequestList.FirstOrDefault(s => s.Equals(requestId, StringComparison.OrdinalIgnoreCase)) != null);
            }

            if (historyRequest == null)
            {
                return false;
            }
            
            _logger.Info("Server returned error for sub request: '{0}', HistoryRequest id '{1}', message: '{2}'", requestId, historyRequest.Id, errorMsg);
            TransformBarsAndSend(historyRequest, "Server returned error for id: " + requestId);

            return true;
        }
    }
}
