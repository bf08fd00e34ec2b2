/*
 * Shows closed and deleted orders in a grid, with a running total of size and profit, and can
 * export the visible rows to CSV or PDF. The grid is bound to one ObservableCollection that is
 * only changed under a lock on itself: HistoryIsReady replaces its whole contents, OrderUpdate
 * appends single orders, and BrokerDisconnected empties it. Handlers raised off the UI thread are
 * re-queued through the Dispatcher before they touch the collection. An optional symbol filter
 * narrows both the rows and the summary, and OnClosing removes every subscription the constructor
 * made.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NLog;
using System.Linq;
using System.Text;
using System.Globalization;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls
{
    public partial class ucClosedOrders : IMwiChildContent
    {
        /// <summary>
        /// Static, so every instance of this control writes to one NLog logger named after the
        /// class.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared application core, taken from Core.GlobalCore once in the constructor; every
        /// broker and order-history call goes through it.
        /// </summary>
        private readonly Core _core;
        /// <summary>
        /// The grid's ItemsSource. It is changed and read under lock(_sourceInfo), so a full
        /// history refill, a single appended order, a clear and an export copy cannot overlap.
        /// </summary>
        private readonly ObservableCollection<Order> _sourceInfo;

        public MwiChild ParentWindow { get; set; }

        public ucOrders.ucOrders ParentOrdersControl { get; set; }

        public bool IsChartAttachedControl { get; set; }

        /// <summary>
        /// Symbol filter with '/' already removed; an empty string means no filter, so all orders
        /// are shown and counted.
        /// </summary>
        private string _symbolOrig = string.Empty;
        /// <summary>
        /// Set only while Reload_OnClick is running, so a second click during the reload returns
        /// without doing anything.
        /// </summary>
        private bool _isReloading;

        /// <summary>
        /// Wires up five event handlers, binds the grid and then asks for history. The binding
        /// comes first so that whatever HistoryIsReady delivers goes into a collection the grid is
        /// already showing.
        /// </summary>
        public ucClosedOrders()
        {
            InitializeComponent();
            _core = Core.GlobalCore;
            _sourceInfo = new ObservableCollection<Order>();
            // OnClosing unsubscribes each of these five handlers, so a handler added here needs a
            // matching removal there.
            _core.OrderInfoManager.BrokerConnected += OrderInfoManager_BrokerConnected;
            _core.OrderInfoManager.BrokerDisconnected += OrderInfoManager_BrokerDisconnected;
            _core.OrderInfoManager.OrderUpdate += OrderInfoManager_OrderUpdate;
            _core.OrderInfoManager.HistoryIsReady += OrderInfoManager_HistoryIsReady;
            _core.Broker.ConnectionsCollectionChenged += BrokerOnConnectionsCollectionChenged;
            dgClosedOrders.ItemsSource = _sourceInfo;
            // Only a request: the grid is filled later, when OrderInfoManager raises
            // HistoryIsReady and UpdateUIAfterCallBack runs.
            _core.OrderInfoManager.GetHistory();
        }

        /// <summary>
        /// A change in the broker connection collection asks for the full history again, which
        /// replaces the grid contents.
        /// </summary>
        private void BrokerOnConnectionsCollectionChenged(object sender, EventArgs eventArgs)
        {
            _core.OrderInfoManager.GetHistory();
        }

        /// <summary>
        /// Sets the filter and asks for the history again, because only a full reload applies the
        /// filter to orders already in the grid. An empty string removes the filter; a null
        /// argument throws on Replace.
        /// </summary>
        public void SetSymbolFilter(string Symbol)
        {
            // For example "EUR/USD" is stored as "EURUSD"; the stored value is then compared
            // through CurrencyHelper.AreSymbolsEqual.
            _symbolOrig = Symbol.Replace("/", string.Empty);

            _core.OrderInfoManager.GetHistory();
        }

        /// <summary>
        /// Adds 30 units of left padding to the status bar and leaves the other three sides at
        /// zero.
        /// </summary>
        public void NarrowStatusBar()
        {
            stbClosedOrders.Padding = new Thickness(30, 0, 0, 0);
        }

        /// <summary>
        /// OrderUpdate may be raised on a non-UI thread; in that case the work is queued with
        /// BeginInvoke and this handler returns before it runs.
        /// </summary>
        private void OrderInfoManager_OrderUpdate(object sender, OrderUpdateEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ProcessOrderUpdate(e)));
                return;
            }
            ProcessOrderUpdate(e);
        }

        private void OrderInfoManager_BrokerConnected(object sender, EventArgs e)
        {
            _core.OrderInfoManager.GetHistory();
        }

        /// <summary>
        /// Empties the grid when the broker disconnects, on the UI thread, queuing the clear
        /// asynchronously when called from another thread.
        /// </summary>
        private void OrderInfoManager_BrokerDisconnected(object sender, EventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    lock (_sourceInfo)
                    {
                        _sourceInfo.Clear();
                    }
                }));
                return;
            }
            lock (_sourceInfo)
            {
                _sourceInfo.Clear();
            }
        }

        /// <summary>
        /// Receives a complete history list and hands it to UpdateUIAfterCallBack on the UI thread,
        /// queued without waiting when called from another thread.
        /// </summary>
        private void OrderInfoManager_HistoryIsReady(List<Order> orders)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateUIAfterCallBack(orders)));
                return;
            }
            UpdateUIAfterCallBack(orders);
        }

        /// <summary>
        /// Replaces all rows with the received history: filter by symbol, drop nulls, sort by close
        /// time, newest first, then recompute the summary.
        /// </summary>
        private void UpdateUIAfterCallBack(List<Order> orders)
        {
            lock (_sourceInfo)
            {
                // With no filter this is the caller's own list, so the RemoveAll and Sort below
                // change that list in place; with a filter, ToList makes a new list.
                List<Order> sortedOrdes = orders;
                if (!string.IsNullOrEmpty(_symbolOrig))
                    sortedOrdes = orders.Where(x => x != null && CurrencyHelper.AreSymbolsEqual(x.Symbol, _symbolOrig)).ToList();
                _sourceInfo.Clear();
                // Removes null entries before sorting, since the sort comparison reads CloseTime
                // from each item.
                sortedOrdes.RemoveAll(p => p == null);
                // The parameters are swapped (b, a), which reverses the order: an order closed at
                // 14:00 comes before one closed at 09:00.
                sortedOrdes.Sort((b, a) => a.CloseTime.CompareTo(b.CloseTime));
                foreach (var item in sortedOrdes.Where(item => item != null))
                {
                    _sourceInfo.Add(item);
                }
                // Runs inside the lock, so the totals match exactly the rows just added.
                UpdateSummery();
            }
        }

        /// <summary>
        /// Handles a single order change. Only Closed and Deleted actions add a row; any other
        /// action and a null payload are ignored.
        /// </summary>
        private void ProcessOrderUpdate(OrderUpdateEventArgs data)
        {
            if (data == null || data.Order == null) return;
            lock (_sourceInfo)
            {
                // The new order is appended at the end without re-sorting, and an order already in
                // the grid is added again if it arrives twice.
                if (data.Action == EUpdateAction.Closed || data.Action == EUpdateAction.Deleted)
                {
                    if (data.Order != null)
                    {
                        var order = data.Order;
                        // With no filter every closed or deleted order is added; otherwise only
                        // orders whose symbol matches the filter.
                        if (string.IsNullOrEmpty(_symbolOrig))
                            _sourceInfo.Add(order);
                        else
                            if (CurrencyHelper.AreSymbolsEqual(order.Symbol, _symbolOrig))
                                _sourceInfo.Add(order);
                    }
                    // Recomputed for every Closed or Deleted update, even when the filter kept the
                    // order out of the grid.
                    UpdateSummery();
                }
            }
        }

        /// <summary>
        /// No state is restored; SaveState returns null, so nothing is saved for this control.
        /// </summary>
        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        /// <summary>
        /// Called before the window closes. Unless this control is attached to a chart, it puts a
        /// closed-orders tab back into the main orders window and records that window as
        /// ParentOrdersControl. It always returns true, so closing goes ahead.
        /// </summary>
        public bool OnClosing()
        {
            var ucOrders = _core.MainWindow.GetOrdersWindow();
            if (ucOrders != null && !IsChartAttachedControl)
            {
                ucOrders.AttachOrderTab(typeof(ucClosedOrders));
                ParentOrdersControl = ucOrders;
            }

            // Removes the same five handlers the constructor added, so the core no longer calls
            // into this control after it closes.
            _core.Broker.ConnectionsCollectionChenged -= BrokerOnConnectionsCollectionChenged;
            _core.OrderInfoManager.BrokerConnected -= OrderInfoManager_BrokerConnected;
            _core.OrderInfoManager.BrokerDisconnected -= OrderInfoManager_BrokerDisconnected;
            _core.OrderInfoManager.OrderUpdate -= OrderInfoManager_OrderUpdate;
            _core.OrderInfoManager.HistoryIsReady -= OrderInfoManager_HistoryIsReady;

            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        /// <summary>
        /// Sums Size and Profit over the grid rows into the status text. Example: rows with sizes
        /// 1000 and 2500 and profits 12.5 and -3 give "Total: Amount  3500.00, Profit  9.50".
        /// </summary>
        private void UpdateSummery()
        {
            double totalAmount = 0.00;
            double totalProfit = 0.00;

            // With a filter set, only rows whose symbol matches are counted, using the same check
            // as the one that fills the grid.
            if (string.IsNullOrEmpty(_symbolOrig))
                foreach (Order order in _sourceInfo)
                {
                    totalAmount += order.Size;
                    totalProfit += order.Profit;
                }
            else
                foreach (Order order in _sourceInfo)
                    if (CurrencyHelper.AreSymbolsEqual(order.Symbol, _symbolOrig))
                    {
                        totalAmount += order.Size;
                        totalProfit += order.Profit;
                    }

            // The "0.00" format uses the current culture, so the decimal mark can differ from the
            // invariant-culture CSV export.
            txtSummery.Text = $"Total: Amount  {totalAmount:0.00}, Profit  {totalProfit:0.00}";
        }

        /// <summary>
        /// Exports the rows to CSV after the user picks a file. Nothing is written if the dialog is
        /// cancelled.
        /// </summary>
        private void btnToCSV_OnClick(object sender, RoutedEventArgs e)
        {
            // "FileName" pre-fills the dialog's name box with just the extension.
            var sfO = new SaveFileDialog { Filter = "CSV Files | *.csv", FileName = ".csv" };
            if (sfO.ShowDialog() == true)
            {
                // Copies the rows under the lock, then builds the text and writes the file outside
                // it, so collection updates are not held up by file I/O.
                var items1 = new List<Order>();
                lock (_sourceInfo)
                {
                    foreach (var item in _sourceInfo)
                    {
                        items1.Add(item);
                    }
                }
                var csvText = getCSVTable(items1);
                // FileName from the dialog is a full path, and Path.Combine returns its second
                // argument when that argument is rooted, so the file goes to the chosen location.
                // The file is overwritten if it exists (append = false).
                using (var outFile = new StreamWriter(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), sfO.FileName), false))
                {
                    outFile.Write(csvText);
                }
            }
        }

        /// <summary>
        /// Exports the rows as a single-table PDF on a landscape A4 page. Nothing is written if the
        /// dialog is cancelled.
        /// </summary>
        private void btnToPDF_OnClick(object sender, RoutedEventArgs e)
        {
            var sfO = new SaveFileDialog { Filter = "PDF Files | *.pdf" };
            if (sfO.ShowDialog() == true)
            {
                var items1 = new List<Order>();
                lock (_sourceInfo)
                {
                    foreach (var item in _sourceInfo)
                    {
                        items1.Add(item);
                    }
                }
                var pdftable = getPDFTable(items1);
                using (var fs = new FileStream(sfO.FileName, FileMode.Create))
                {
                    // The 288x144 page given here is replaced by SetPageSize before Open; the
                    // margins are 10 left, 10 right, 20 top and 20 bottom.
                    var document = new iTextSharp.text.Document(new Rectangle(288.0f, 144.0f), 10f, 10f, 20f, 20f);
                    // Must run before document.Open(), because the page size is set from this call
                    // when the document opens.
                    document.SetPageSize(PageSize.A4.Rotate());
                    var writer = PdfWriter.GetInstance(document, fs);
                    document.Open();

                    document.Add(pdftable);
                    document.Close();
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Builds one header line and one line per order, 14 fields each, every field followed by a
        /// comma. Numbers use the invariant culture; times use their default ToString. The pip
        /// column uses the same formula as the PDF export and is left empty when OpenPrice is 0.
        /// </summary>
        private string getCSVTable(List<Order> Items)
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append("Broker,");
            strBuilder.Append("Ticket,");
            strBuilder.Append("Instrument,");
            strBuilder.Append("Amount,");
            strBuilder.Append("B/S,");
            strBuilder.Append("Open price,");
            strBuilder.Append("Open time,");
            strBuilder.Append("Close price,");
            strBuilder.Append("Close time,");
            strBuilder.Append("Pip P/L,");
            strBuilder.Append("Net P/L,");
            strBuilder.Append("Opened By,");
            strBuilder.Append("Closed By,");
            // AppendLine ends the header row; each data row ends the same way in the loop below.
            strBuilder.AppendLine("Comment,");
            foreach (var item in Items)
            {
                strBuilder.Append($"{item.BrokerID},");
                strBuilder.Append($"{item.Ticket},");
                strBuilder.Append($"{item.Symbol},");
                // "F2" with the invariant culture writes no group separator and a dot as the
                // decimal mark, so 1234.5 becomes "1234.50" whatever the current culture is.
                strBuilder.Append($"{item.Size.ToString("F2", CultureInfo.InvariantCulture)},");
                // Any side other than Buy is written as "S".
                strBuilder.Append($"{((item.Side == EOrderSide.Buy) ? "B" : "S")},");
                // Prices always have five decimals, so 1.1 is written as "1.10000".
                strBuilder.Append($"{item.OpenPrice.ToString("F5", CultureInfo.InvariantCulture)},");
                strBuilder.Append($"{item.OpenTime},");
                strBuilder.Append($"{item.ClosePrice.ToString("F5", CultureInfo.InvariantCulture)},");
                strBuilder.Append($"{item.CloseTime},");
                //pips
                if (item.OpenPrice == 0) strBuilder.Append($",");
                else
                    if (item.Side == EOrderSide.Buy)
                    strBuilder.Append($"{((item.ClosePrice - item.OpenPrice) / item.PipSize / 10).ToString("F1", CultureInfo.InvariantCulture)},");
                else
                        strBuilder.Append($"{((item.OpenPrice - item.ClosePrice) / item.PipSize / 10).ToString("F1", CultureInfo.InvariantCulture)},");

                strBuilder.Append($"{item.Profit.ToString("F2", CultureInfo.InvariantCulture)},");
                strBuilder.Append($"{item.NamePlacedBy},");
                strBuilder.Append($"{item.NameClosedBy},");
                strBuilder.AppendLine($"{item.Comment},");
            }
            return strBuilder.ToString();
        }

        private PdfPTable getPDFTable(List<Order> Items)
        {
            // Fourteen columns, one for each header cell and each per-row cell added below; a row
            // is only complete after all fourteen cells are added.
            var pdfTable = new PdfPTable(14) { WidthPercentage = 100 };
            // Fourteen widths, one per column, in the same order as the headers.
            pdfTable.SetTotalWidth(new float[] { 8f, 8f, 10f, 8f, 10f, 10f, 10f, 10f, 10f, 10f, 10f, 10f, 10f, 10f });
            // Body text is 9-point Arial and headers are 12-point, both black.
            var font = FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black);
            var fontHead = FontFactory.GetFont("Arial", 12, Font.NORMAL, BaseColor.Black);

            // This one cell object is set up for each header in turn: its phrase changes before
            // each AddCell, and its padding and colors stay the same.
            var pcell1 = new PdfPCell
            {
                PaddingBottom = 5f,
                PaddingTop = 5f,
                Phrase = new Phrase("Broker", fontHead),
                BackgroundColor = BaseColor.Gray,
                HorizontalAlignment = Element.ALIGN_CENTER,
                VerticalAlignment = Element.ALIGN_CENTER
            };
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Ticket", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Instrument", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Amount", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("B/S", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Open price", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Open time", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Close price", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Close time", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Pip P/L", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Net P/L", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Opened By", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Closed By", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);
            pcell1.Phrase = new Phrase("Comment", fontHead);
            pcell1.BackgroundColor = BaseColor.Gray;
            pcell1.HorizontalAlignment = Element.ALIGN_CENTER;
            pcell1.VerticalAlignment = Element.ALIGN_CENTER;
            pdfTable.AddCell(pcell1);

            // i counts data rows from 1, so it sets the alternating row color.
            var i = 0;
            var pcell = new PdfPCell();
            foreach (var item in Items)
            {
                i++;
                // Odd rows (1, 3, ...) are white and even rows light gray, so the first data row
                // is white.
                var bColor = ((i % 2 == 0) ? BaseColor.LightGray : BaseColor.White);
                pcell.Phrase = new Phrase(item.BrokerID.ToString(), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.Ticket.ToString(), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.Symbol, font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                // "N2" and "N5" use the current culture and include group separators, for example
                // 1,234.50, unlike the invariant "F" formats in the CSV export.
                pcell.Phrase = new Phrase(item.Size.ToString("N2"), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(((item.Side == EOrderSide.Buy) ? "B" : "S"), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.OpenPrice.ToString("N5"), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase($"{item.OpenTime}", font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.ClosePrice.ToString("N5"), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase($"{item.CloseTime}", font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                // A zero OpenPrice leaves the pip cell empty, the same rule the CSV export
                // applies.
                if (item.OpenPrice == 0)
                    pcell.Phrase = new Phrase("", font);
                else
                {
                    // Price move in the order's favour divided by PipSize and then by 10. Example:
                    // Buy, open 1.10000, close 1.10250, PipSize 0.00001 gives 0.0025 / 0.00001 =
                    // 250, / 10 = 25.0. For a sell the same prices give -25.0.
                    pcell.Phrase = new Phrase((((item.Side == EOrderSide.Buy) ? item.ClosePrice - item.OpenPrice : item.OpenPrice - item.ClosePrice) / item.PipSize / 10).ToString("N1"), font);
                }
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.Profit.ToString("N2"), font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);

                pcell.Phrase = new Phrase(item.NamePlacedBy, font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.NameClosedBy, font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
                pcell.Phrase = new Phrase(item.Comment, font);
                pcell.BackgroundColor = bColor;
                pcell.HorizontalAlignment = Element.ALIGN_RIGHT;
                pcell.Padding = 2f;
                pdfTable.AddCell(pcell);
            }

            // The caller adds this table to an open document.
            return pdfTable;
        }

        /// <summary>
        /// Clears the broker's stored order history and requests it again. Any exception is logged
        /// as a warning and shown in a message box, and the flag is reset in every case.
        /// </summary>
        private void Reload_OnClick(object sender, RoutedEventArgs e)
        {
            // Blocks a second reload while one is still running.
            if (_isReloading) return;
            try
            {
                _isReloading = true;
                RefreshSource();
            }
            catch (Exception ex)
            {
                Logger.WarnException("Failed to reload orders in History orders window", ex);
                if (Dispatcher.CheckAccess())
                {
                    MessageBox.Show(_core.MainWindow, "Failed to reload historical orders. " + ex.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // Dispatcher.Invoke waits until the message box is closed before the handler
                    // continues.
                    Dispatcher.Invoke(new Action(() => { MessageBox.Show(_core.MainWindow, "Failed to reload historical orders. " + ex.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk); }));
                }
            }
            // Runs after both the normal path and the catch path, so the next click can reload
            // again.
            _isReloading = false;
        }

        /// <summary>
        /// The history is cleared first so that the GetHistory call in ResetOrders fetches it
        /// again.
        /// </summary>
        private void RefreshSource()
        {
            _core.Broker.CurrentBroker.ClearOrdersHistory();

            // ResetOrders shows message boxes, so it must run on the UI thread. Invoke is
            // synchronous, so exceptions raised there come back to Reload_OnClick's catch.
            if (Dispatcher.CheckAccess())
            {
                ResetOrders();
            }
            else
            {
                Dispatcher.Invoke(new Action(ResetOrders));
            }
        }

        /// <summary>
        /// When the broker is not connected, only a notice is shown and nothing is requested.
        /// </summary>
        private void ResetOrders()
        {
            if (!_core.Broker.CurrentBroker.IsConnected)
            {
                MessageBox.Show(_core.MainWindow, "Broker not connected", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // Only requests the history; the grid is refilled when HistoryIsReady reaches
                // UpdateUIAfterCallBack. The success message appears as soon as this call returns.
                _core.OrderInfoManager.GetHistory();

                MessageBox.Show(_core.MainWindow, "Historical orders reload succeeded.", "Info", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }
    }
}
