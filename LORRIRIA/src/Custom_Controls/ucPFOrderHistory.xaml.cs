/*
 * Shows the history of event-triggered trade orders in a grid, sums their amount and net profit
 * into a status line, and exports the rows to CSV or PDF. The constructor binds the grid to an
 * observable collection and subscribes Refresh to the calendar manager's HistoricalOrdersUpdated
 * event, and OnClosing removes that subscription. Refresh runs on the UI thread and pulls the list
 * from the manager. When a symbol filter is stored, it keeps only matching rows. It then sorts the
 * rows by close time, newest first, refills the collection and recomputes the summary. Both
 * exports first copy the collection under its lock, then write each copied row into the same
 * eighteen columns.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.Helpers;
using LORRIRIA.MwiWindows;
using NLog;

namespace LORRIRIA.Custom_Controls
{
    using System.Windows.Markup;

    /// <summary>
    /// Interaction logic for ucPFOrderHistory.xaml
    /// </summary>
    public partial class ucPFOrderHistory : UserControl, IMwiChildContent, IComponentConnector
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Taken from Core.GlobalCore; it supplies the calendar manager, the order info manager and
        /// the main window used throughout this control.
        /// </summary>
        private readonly Core _core;

        /// <summary>
        /// Item source of the grid, so clearing or adding here updates the view directly. Refresh
        /// and both export handlers lock on this collection while they refill or copy it.
        /// </summary>
        private readonly ObservableCollection<HistoricalEventTradeOrder> _sourceInfo; 
        /// <summary>
        /// Set by Reload_OnClick so that a second click during a refresh returns at once; it is
        /// cleared at the end of Refresh and again after the click handler's try block.
        /// </summary>
        private bool _isReloading;

        /// <summary>
        /// Assigned in OnClosing to the orders window that the tab of this control's type is
        /// attached to.
        /// </summary>
        public ucOrders.ucOrders ParentOrdersControl { get; set; }
        /// <summary>
        /// When true, OnClosing skips attaching a tab to the orders window.
        /// </summary>
        public bool IsChartAttachedControl { get; set; }

        /// <summary>
        /// Symbol filter; an empty string means no filter, so Refresh and UpdateSummery take every
        /// row. Matching goes through CurrencyHelper.AreSymbolsEqual, not plain string equality.
        /// </summary>
        private string _symbolOrig = String.Empty;

        public ucPFOrderHistory()
        {
            _core = Core.GlobalCore;
            _sourceInfo = new ObservableCollection<HistoricalEventTradeOrder>();

            InitializeComponent();
            // Set after InitializeComponent because dgClosedOrders is only created when the XAML
            // content is loaded.
            dgClosedOrders.ItemsSource = _sourceInfo;

           
            // The first fill happens before subscribing, so the grid shows data even if no update
            // event ever arrives.
            Refresh();
            // This subscription keeps the control reachable from the manager until OnClosing
            // removes it.
            _core.EconomicCalendarManager.HistoricalOrdersUpdated += EconomicCalendarManagerOnHistoricalOrdersUpdated;
        }

        /// <summary>
        /// Refresh checks the calling thread itself, so this handler works whichever thread raises
        /// the event.
        /// </summary>
        private void EconomicCalendarManagerOnHistoricalOrdersUpdated(object sender, EventArgs eventArgs)
        {
            Refresh();
               
        }

        /// <summary>
        /// Stores the symbol and asks the order info manager for history. This method does not call
        /// Refresh, so the grid and summary use the new filter only on the next Refresh.
        /// </summary>
        public void SetSymbolFilter(string Symbol)
        {
            _symbolOrig = Symbol;
            _core.OrderInfoManager.GetHistory();
        }

        public void NarrowStatusBar()
        {
            // Only the left padding changes; it becomes 30 units.
            stbClosedOrders.Padding = new Thickness(30, 0, 0, 0);
        }

        #region IMwiChildContent Members

        public MwiChild ParentWindow { get; set; }

        /// <summary>
        /// No state is kept for this window, so restoring does nothing and SaveState returns null.
        /// </summary>
        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }


        /// <summary>
        /// Unless the control sits in a chart, an open orders window gets a tab of this control's
        /// type attached and becomes ParentOrdersControl. The update handler is then removed so the
        /// closed control no longer refreshes. Every path returns true.
        /// </summary>
        public bool OnClosing()
        {
            var ordersWindow = _core.MainWindow.GetOrdersWindow();
            if (ordersWindow != null && !IsChartAttachedControl)
            {
                ordersWindow.AttachOrderTab(typeof (ucPFOrderHistory));
                ParentOrdersControl = ordersWindow;
            }
           
            _core.EconomicCalendarManager.HistoricalOrdersUpdated -= EconomicCalendarManagerOnHistoricalOrdersUpdated;
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion

        private void DgOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks with the right button, or with no row selected, are ignored. Any other
            // double click opens the details for the selected order.
            var historicalOrder = dgClosedOrders.SelectedItem as HistoricalEventTradeOrder;
            if (historicalOrder == null || e.ChangedButton == MouseButton.Right)
            {
                return;
            }

            _core.EconomicCalendarManager.ViewHistoricalDetails(historicalOrder);
        }

        private void btnToCSV_OnClick(object sender, RoutedEventArgs e)
        {
            // The suggested name is only the default in the dialog; the user may pick any path.
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = @"CSV Files | *.csv", FileName = @"Power Fundy history.csv" };

            if (dlg.ShowDialog() == true)
            {
                List<HistoricalEventTradeOrder> exportItems = new List<HistoricalEventTradeOrder>();

                // The rows are copied while holding the lock, so Refresh cannot clear or refill
                // the collection while the copy is taken. The CSV is then built from this separate
                // list.
                lock (_sourceInfo)
                {
                    foreach (HistoricalEventTradeOrder info in _sourceInfo)
                    {
                        exportItems.Add(info);
                    }
                }

                var csv = getCSVTable(exportItems);
               
                // Path.Combine returns its second argument unchanged when that argument is rooted.
                // The dialog's full path is therefore used as is, and only a relative name would
                // land on the Desktop. Passing false overwrites an existing file.
                using (var writer = new StreamWriter(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), dlg.FileName), false))
                {
                    writer.Write(csv);
                }
            }
        }

        private void btnToPDF_OnClick(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog { Filter = @"PDF Files | *.pdf", FileName = @"Power Fundy history.pdf" };

            if (dlg.ShowDialog() == true)
            {
                List<HistoricalEventTradeOrder> exportItems = new List<HistoricalEventTradeOrder>();

                lock (_sourceInfo)
                {
                    foreach (HistoricalEventTradeOrder info in _sourceInfo)
                    {
                        exportItems.Add(info);
                    }
                }

                var table = getPDFTable(exportItems);
             
                using (var fs = new FileStream(dlg.FileName, FileMode.Create))
                {
                    // The document starts with a small 288 by 144 page and margins of 10 left and
                    // right and 20 top and bottom. SetPageSize before Open replaces the page with
                    // landscape A4 for the first page.
                    iTextSharp.text.Document document = new iTextSharp.text.Document(new Rectangle(288f, 144f), 10, 10, 20, 20);
                    document.SetPageSize(PageSize.A4.Rotate());
                    // GetInstance must come before Open so that the writer receives the document's
                    // content. Closing the document writes the table into the stream before the
                    // using block closes the file.
                    PdfWriter writer = PdfWriter.GetInstance(document, fs);
                    document.Open();
                    document.Add(table);
                    document.Close();
                    writer.Close();
                }    
            }
        }

        /// <summary>
        /// Builds the whole CSV text: one header line of eighteen names, then one line per item in
        /// list order. An empty list yields only the header line.
        /// </summary>
        private string getCSVTable(List<HistoricalEventTradeOrder> Items)
        {
            StringBuilder csv = new StringBuilder();

            csv.Append("Event Time,");
            csv.Append("Event Name,");
            csv.Append("Broker ID,");
            csv.Append("Ticket,");
            csv.Append("B/S,");
            csv.Append("Instrument,");
            csv.Append("Amount,");
            csv.Append("Open price,");
            csv.Append("Close price,");
            csv.Append("Open time,");
            csv.Append("Close time,");
            csv.Append("SL,");
            csv.Append("TP,");
            csv.Append("NetPL,");
            csv.Append("PipPL,");
            csv.Append("Spread Protector,");
            csv.Append("Zone Entry Protector,");
            csv.Append("Comments");
            csv.Append(Environment.NewLine);

            foreach (HistoricalEventTradeOrder item in Items)
            {
                // Any side other than Buy or Sell, including None, is shown as "-".
                string strSide = "-";

                if (item.Side == EOrderSide.Buy)
                    strSide = "B";
                else if (item.Side == EOrderSide.Sell)
                    strSide = "S";
            
                csv.Append(String.Format("{0},", item.EventDateTime));
                csv.Append(String.Format("{0},", item.EventName));
                csv.Append(String.Format("{0},", item.BrokerID));
                // A FilledOrderID of 0 prints "-" in the Ticket column. Open and close prices of
                // exactly 0.0 get the same placeholder, for example an open price of 1.1 prints
                // 1.10000 and 0 prints "-".
                csv.Append(String.Format("{0},", (item.FilledOrderID == 0) ? "-" : item.FilledOrderID.ToString()));
                csv.Append(String.Format("{0},", strSide));
                csv.Append(String.Format("{0},", item.OrderInfo.Symbol));
                // "F" with the invariant culture writes no group separator and a dot as the decimal
                // mark, so no value is split into two CSV columns. For example, 1234.5 becomes
                // 1234.5, not 1.234.5.
                csv.Append(String.Format("{0},", item.OrderInfo.Amount.ToString("F1", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", (item.OpenPrice == 0.0) ? "-" : item.OpenPrice.ToString("F5", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", (item.ClosePrice == 0.0) ? "-" : item.ClosePrice.ToString("F5", CultureInfo.InvariantCulture)));
                // "g" gives the short date and short time of the current culture, so hours and
                // minutes appear but no seconds.
                csv.Append(String.Format("{0},", item.OpenTime.ToString("g")));
                csv.Append(String.Format("{0},", item.CloseTime.ToString("g")));
                // For rows with side None, SL and TP come from the order settings as a pip shift,
                // for example "20 pips shift". Other rows show the actual price level to 5
                // decimals.
                csv.Append(String.Format("{0},", (item.Side == EOrderSide.None) ? item.OrderInfo.StopLoss + " pips shift" : item.SL.ToString("F5", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", (item.Side == EOrderSide.None) ? item.OrderInfo.TakeProfit + " pips shift" :item.TP.ToString("F5", CultureInfo.InvariantCulture)));
                // NetPL and PipPL have no meaning without a side, so None rows show "-".
                csv.Append(String.Format("{0},", (item.Side == EOrderSide.None) ? "-" : item.NetPL.ToString("F5", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", (item.Side == EOrderSide.None) ? "-" : item.PipPL.ToString("F2", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", item.OrderInfo.SpreadProtector.ToString("F1", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0},", item.OrderInfo.ZoneEntryProtector.ToString("F1", CultureInfo.InvariantCulture)));
                csv.Append(String.Format("{0}", item.Comment));
                csv.Append(Environment.NewLine);
            }
          
            return csv.ToString();
        }

        /// <summary>
        /// Builds an 18-column table: a gray header row, then one row per item with the same
        /// placeholders and side-None rules as the CSV. Numbers here use N formats, and any comma
        /// in the result is replaced with a dot.
        /// </summary>
        private PdfPTable getPDFTable(List<HistoricalEventTradeOrder> Items)
        {

            PdfPTable table = new PdfPTable(18);
            table.WidthPercentage = 100;
            // Eighteen widths, one per column. With WidthPercentage at 100 they act as proportions
            // of the page width. They sum to 101, so for example Instrument gets 7/101 of the
            // width and B/S gets 3/101.
            table.SetTotalWidth(new float[] { 6, 6, 6, 6, 3, 7, 4, 6, 6, 6, 6, 6, 6, 6, 5, 5, 5, 6 });

            Font fontContent = FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black);
            Font fontHeader = FontFactory.GetFont("Arial", 12, Font.NORMAL, BaseColor.Black);

            // One cell object serves every header. iTextSharp's AddCell adds a copy of the given
            // cell, so changing the phrase afterwards does not alter cells already added.
            PdfPCell cell = new PdfPCell();

            cell.PaddingBottom = 5.0f;
            cell.PaddingTop = 5.0f;

            cell.Phrase = new Phrase("Event Time", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Event Name", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Broker ID", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Ticket", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("B/S", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Instrument", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Amount", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Open price", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Close price", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Open time", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Close time", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("SL", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("TP", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("NetPL", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("PipPL", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Spread Protector", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Zone Entry Protector", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);
            cell.Phrase = new Phrase("Comments", fontHeader);
            cell.BackgroundColor = BaseColor.Gray;
            cell.HorizontalAlignment = Element.ALIGN_CENTER;
            cell.VerticalAlignment = Element.ALIGN_CENTER;
            table.AddCell(cell);

            // irow is incremented before the color test, so the first data row (irow 1) is white,
            // the second light gray, and so on in alternation.
            int irow = 0;
            // Reused for every data cell. SetCell sets color, alignment and padding again on each
            // call, so every cell carries its own row's color.
            PdfPCell cell1 = new PdfPCell();
            foreach (HistoricalEventTradeOrder item in Items)
            {
                irow++;
                BaseColor backGroundColor = (irow % 2 == 0) ? BaseColor.LightGray : BaseColor.White;
                string strSide = "-";

                if (item.Side == EOrderSide.Buy)
                    strSide = "B";
                else if (item.Side == EOrderSide.Sell)
                    strSide = "S";

                cell1.Phrase = new Phrase(String.Format("{0}", item.EventDateTime));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.EventName));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.BrokerID));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.FilledOrderID == 0) ? "-" : item.FilledOrderID.ToString()));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", strSide));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.OrderInfo.Symbol));
                SetCell(cell1, backGroundColor, table);
                
                // For example, under a culture with a decimal comma, 2.5 gives "2,5" with N1 and
                // prints as 2.5.
                cell1.Phrase = new Phrase(String.Format("{0}", item.OrderInfo.Amount.ToString("N1").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.OpenPrice == 0.0) ? "-" : item.OpenPrice.ToString("N5").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.ClosePrice == 0.0) ? "-" : item.ClosePrice.ToString("N5").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.OpenTime.ToString("g")));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.CloseTime.ToString("g")));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.Side == EOrderSide.None) ? item.OrderInfo.StopLoss + " pips shift" : item.SL.ToString("N5").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.Side == EOrderSide.None) ? item.OrderInfo.TakeProfit + " pips shift" : item.TP.ToString("N5").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);

                cell1.Phrase = new Phrase(String.Format("{0}", (item.Side == EOrderSide.None) ? "-" : item.NetPL.ToString("N5").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", (item.Side == EOrderSide.None) ? "-" : item.PipPL.ToString("N2").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.OrderInfo.SpreadProtector.ToString("N1").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.OrderInfo.ZoneEntryProtector.ToString("N1").Replace(',', '.')));
                SetCell(cell1, backGroundColor, table);
                
                cell1.Phrase = new Phrase(String.Format("{0}", item.Comment));
                SetCell(cell1, backGroundColor, table);
            }

            return table;
        }

        /// <summary>
        /// Applies the row background, right alignment and 2-point padding, then adds the cell. The
        /// table fills its eighteen columns left to right, so the calls must come in header order.
        /// </summary>
        private void SetCell(PdfPCell cell, BaseColor backGroundColor, PdfPTable table)
        {
            cell.BackgroundColor = backGroundColor;
            cell.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell.Padding = 2.0f;
            table.AddCell(cell);
        }

        /// <summary>
        /// Manual reload. The flag makes a repeated click during a refresh a no-op. Any exception
        /// from Refresh is logged and shown to the user instead of escaping the handler.
        /// </summary>
        private void Reload_OnClick(object sender, RoutedEventArgs e)
        {
            if (_isReloading)
            {
                return;
            }

            try
            {
                _isReloading = true;
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.WarnException("Failed to reload orders in History orders window", ex);
                // The message box must be shown on the control's UI thread. When called from
                // another thread, Dispatcher.Invoke runs it there and waits until the box is
                // closed.
                if (this.Dispatcher.CheckAccess())
                {
                    MessageBox.Show(_core.MainWindow, "Failed to reload historical orders. " + ex.Message, "Info",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                        MessageBox.Show(_core.MainWindow, "Failed to reload historical orders. " + ex.Message, "Info",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk)));
                }
            }

            // Cleared here as well, so the flag is reset even when Refresh threw before reaching
            // its own reset.
            _isReloading = false;
        }

        /// <summary>
        /// Sums OrderInfo.Amount and NetPL over the rows in the collection. When a symbol is
        /// stored, only the matching rows count. Rows of every side are summed, including side None
        /// rows, whose NetPL the exports print as "-".
        /// </summary>
        private void UpdateSummery()
        {
            double amount = 0;
            double profit = 0;
            if (String.IsNullOrEmpty(_symbolOrig))
            {
                foreach (var listElement in _sourceInfo)
                {
                    amount += listElement.OrderInfo.Amount;
                    profit += listElement.NetPL;
                }

            }
            else
            {
                foreach (var listElement in _sourceInfo)
                {
                    if (CurrencyHelper.AreSymbolsEqual(listElement.OrderInfo.Symbol, _symbolOrig))
                    {
                        amount += listElement.OrderInfo.Amount;
                        profit += listElement.NetPL;
                    }
                }
            }
            // For example, amounts 1.0 and 2.5 with NetPL 10.456 and -3.2 give "Total: Amount
            // 3.50, Profit  7.26".
            txtSummery.Text = String.Format("Total: Amount  {0:0.00}, Profit  {1:0.00}", amount, profit);
        }

        /// <summary>
        /// Reloads the grid from the calendar manager and recomputes the summary. The list is
        /// filtered by the stored symbol, null entries are dropped, and the rest is sorted newest
        /// close first.
        /// </summary>
        private void Refresh()
        {
            // Invoke is synchronous, so a caller on another thread returns only after the refresh
            // has finished on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(Refresh));
                return;
            }

            var ordersList = _core.EconomicCalendarManager.GetHistoricalEventOrders();
            lock (_sourceInfo)
            {
                var filtered = ordersList;
                if (!String.IsNullOrEmpty(_symbolOrig))
                {
                    // The null check comes before x.OrderInfo is read, because the list may
                    // contain null entries; ToList makes the filtered rows a new list.
                    filtered = ordersList.Where(x => (x != null && CurrencyHelper.AreSymbolsEqual(x.OrderInfo.Symbol, _symbolOrig))).ToList();
                }    

                _sourceInfo.Clear();

                // Nulls must be gone before the sort, because the comparer reads CloseTime from
                // both arguments and would throw on a null.
                filtered.RemoveAll(p => p == null);

                // The parameters are taken in the order (b, a) and the comparison is a against b,
                // so the order is descending. For example, close times 10:00 and 12:00 sort as
                // 12:00, then 10:00.
                filtered.Sort(delegate(HistoricalEventTradeOrder b, HistoricalEventTradeOrder a)
                {
                    return a.CloseTime.CompareTo(b.CloseTime);
                });

                foreach (HistoricalEventTradeOrder listElement in filtered)
                {
                    if (listElement != null)
                    {
                        _sourceInfo.Add(listElement);
                    }
                }

                // Runs inside the lock, after the collection is refilled, so the totals match
                // exactly the rows now shown.
                UpdateSummery();
            }
            _isReloading = false;
        }

    }
}
