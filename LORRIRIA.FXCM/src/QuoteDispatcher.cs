/*
 * Turns each offers table response from the session into single offer rows and passes each row, in
 * reader order, to the main dispatcher's quote callback.
 */
using fxcore2;
using NLog;

namespace LORRIRIA.FXCM
{
    internal class QuoteDispatcher : DispatcherBase
    {
        private readonly O2GResponseReaderFactory _readerFactory;

        private Logger _logger = LogManager.GetCurrentClassLogger();

        internal QuoteDispatcher(FXCMDispatcher dispatcher, O2GSession session)
            : base(dispatcher, session)
        {
            _readerFactory = _session.getResponseReaderFactory();
        }

        /// <summary>
        /// An empty response makes no callbacks at all.
        /// </summary>
        internal void ProcessResponse(O2GResponse response)
        {
            O2GOffersTableResponseReader offersTable = _readerFactory.createOffersTableReader(response);
            for (var i = 0; i < offersTable.Count; i++)
            {
                O2GOfferRow offerRow = offersTable.getRow(i);

                _logger.Trace("Quote {0} ", offerRow.Instrument);
                _FxcmDispatcher.OnQuoteCallback(offerRow);
            }
        }

        /// <summary>
        /// Never claims a failed request, unlike the history dispatcher, which returns true when it
        /// owns the id.
        /// </summary>
        internal override bool ProcessRequestFailure(string requestId, string errorMsg)
        {
            return false;
        }
    }
}
