using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Ties a chart selection to the callback that receives its history; Id is the key used to find
    /// the chart again.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// INTERNAL USE === Unique ID for Chart (Helps us quicky retrieve charts by id)
        /// </summary>
        private Guid _id;
        /// <summary>
        /// INTERNAL USE === ChartSelection instance
        /// </summary>
        private ChartSelection _selection;
        /// <summary>
        /// INTERNAL USE === Delegate for History Callback
        /// </summary>
        private HistoryCallback _callback;

        /// <summary>
        /// All fields start at default: an empty Guid and null selection and callback, until a
        /// caller sets them.
        /// </summary>
        public Request()
        {
        }

        /// <summary>
        /// INTERNAL USE === Unique ID for Chart (Helps us quicky retrieve charts by id)
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// INTERNAL USE === ChartSelection instance
        /// </summary>
        public ChartSelection Selection
        {
            get { return _selection; }
            set { _selection = value; }
        }

        /// <summary>
        /// INTERNAL USE === Delegate for History Callback
        /// </summary>
        public HistoryCallback Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }
    }
}
