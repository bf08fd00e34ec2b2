using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.Windows;
using ModulusFE;
using ModulusFE.LineStudies;

namespace LORRIRIA.CompareSymbolsManager
{
    /// <summary>
    /// Draws other symbols over a chart's price panel as lines, on the chart's dates and scaled to
    /// start at the chart's first close, so their moves can be compared with the chart's symbol.
    /// Their history is asked for with the chart's time frame once the chart's own history is in.
    /// </summary>
    public class CompareSymbolsManager
    {
        private const string SeriesPrefix = "Compare_";

        private static readonly Color[] Palette =
            {
                Colors.DodgerBlue, Colors.DarkOrange, Colors.Purple, Colors.Teal, Colors.Brown, Colors.Magenta
            };

        private readonly List<Symbol> _symbols;
        private readonly IDataManager _dataManager;
        private readonly IChart _chart;
        private readonly ChartPanel _panel;
        private readonly List<string> _compared = new List<string>();
        private ChartSelection _selection;
        private BarData _mainFirstBar;

        /// <summary>
        /// Answers to requests made before the last Pause, Reload or Clear carry an older id and
        /// are dropped.
        /// </summary>
        private Guid _requestsId = Guid.NewGuid();

        public CompareSymbolsManager(List<Symbol> symbols, IDataManager dataManager, IChart chart, ChartPanel panel, ChartSelection selection)
        {
            _symbols = symbols;
            _dataManager = dataManager;
            _chart = chart;
            _panel = panel;
            _selection = selection;
        }

        /// <summary>
        /// True while at least one symbol is compared on the chart.
        /// </summary>
        public bool HasSymbols
        {
            get { return _compared.Count > 0; }
        }

        /// <summary>
        /// Lets the user choose the compared symbols in the symbol picker, which starts with the
        /// compared ones; the chart's own symbol is left out. Symbols taken off are removed from
        /// the chart; new ones are loaded.
        /// </summary>
        public void ShowDialog()
        {
            var dialog = new wndSelectSymbols { Owner = Application.Current.MainWindow };
            var symbolsVm = (SelectSymbolsViewModel)dialog.DataContext;
            foreach (var symbol in (_symbols ?? Core.GlobalCore.DataManager.AllSymbols.ToList()).Where(s => _compared.Contains(s.Name)))
            {
                symbolsVm.SelectedSymbolsCollection.Add(symbol);
            }
            if (dialog.ShowDialog() != true)
                return;

            var selected = symbolsVm.SelectedSymbolsCollection.Select(s => s.Name).Where(s => s != _selection.Symbol).ToList();
            foreach (var removed in _compared.Except(selected).ToList())
            {
                _compared.Remove(removed);
                _chart.RemoveSeries(SeriesPrefix + removed);
            }
            foreach (var added in selected.Except(_compared).ToList())
            {
                _compared.Add(added);
                RequestHistory(added);
            }
            _chart.Update();
        }

        /// <summary>
        /// The chart is about to reload: answers still on their way are dropped.
        /// </summary>
        public void Pause()
        {
            _requestsId = Guid.NewGuid();
        }

        /// <summary>
        /// The chart reloaded with a new selection (its series were cleared). The compared symbols
        /// are loaded again once SetMainFirstBar gives the chart's first bar.
        /// </summary>
        public void Reload(ChartSelection selection)
        {
            _requestsId = Guid.NewGuid();
            _selection = selection;
            _mainFirstBar = null;
        }

        /// <summary>
        /// The chart's history is in; its first bar sets the start value of the compared lines.
        /// </summary>
        public void SetMainFirstBar(BarData bar)
        {
            _mainFirstBar = bar;
            if (bar == null)
                return;
            _requestsId = Guid.NewGuid();
            foreach (var symbol in _compared)
            {
                RequestHistory(symbol);
            }
        }

        /// <summary>
        /// Removes every compared symbol from the chart.
        /// </summary>
        public void Clear()
        {
            _requestsId = Guid.NewGuid();
            foreach (var symbol in _compared)
            {
                _chart.RemoveSeries(SeriesPrefix + symbol);
            }
            _compared.Clear();
        }

        private void RequestHistory(string symbol)
        {
            if (_mainFirstBar == null)
                return;
            var requestsId = _requestsId;
            _dataManager.GetHistory(new Request
                                        {
                                            Id = Guid.NewGuid(),
                                            Selection = new ChartSelection
                                                            {
                                                                Symbol = symbol,
                                                                Periodicity = _selection.Periodicity,
                                                                Interval = _selection.Interval,
                                                                BarsAmount = _selection.BarsAmount,
                                                                IsGap = _selection.IsGap,
                                                                StockRegularSession = _selection.StockRegularSession
                                                            },
                                            Callback = (request, bars) => _chart.BeginInvokeIfNeeded(() =>
                                                {
                                                    if (requestsId == _requestsId && _compared.Contains(symbol) && bars != null)
                                                        Draw(symbol, bars);
                                                })
                                        });
        }

        private void Draw(string symbol, List<BarData> bars)
        {
            var name = SeriesPrefix + symbol;
            _chart.RemoveSeries(name);
            var values = CompareSeriesAligner.Align(AnchorDetails.GetChartDates(_chart), _mainFirstBar.Close, bars.OrderBy(b => b.Date).ToList());
            _chart.AddSeries(name, _panel.Index);
            _chart.SeriesColor(name, Palette[_compared.IndexOf(symbol) % Palette.Length]);
            for (var i = 0; i < values.Count; i++)
            {
                _chart.EditValueByRecord(name, i, values[i]);
            }
            _chart.Update();
        }
    }
}
