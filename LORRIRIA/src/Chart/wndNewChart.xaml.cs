using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Opens one chart per selected symbol, all with the time frame, bar count and template chosen
    /// here. The workspace's chart limit is checked for the whole selection first.
    /// </summary>
    public partial class wndNewChart : Window
    {
        /// <summary>
        /// Template preselected the next time the window opens.
        /// </summary>
        public static string LastSelectedUserTemplate;

        private readonly SymbolsViewModel _symbols;

        public wndNewChart()
        {
            InitializeComponent();
            _symbols = new SymbolsViewModel();
            DataContext = _symbols;

            cbPeriodicity.ItemsSource = Enum.GetValues(typeof(EPeriodicity));
            cbPeriodicity.SelectedItem = EPeriodicity.Day;

            var templates = Core.GlobalCore.DefaultTemplateManager.Templates;
            cbTemplate.ItemsSource = templates;
            cbTemplate.SelectedItem = templates.FirstOrDefault(info => info.Name == LastSelectedUserTemplate) ??
                                      templates.FirstOrDefault(info => info.IsDefault);
        }

        public Core Core { get; set; }

        private void LstSymbols_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnOk_OnClick(sender, e);
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            _symbols.SelectedForexSymbols = lstForex.SelectedItems;
            _symbols.SelectedStockSymbols = lstStock.SelectedItems;
            _symbols.SelectedCryptoSymbols = lstCrypto.SelectedItems;
            _symbols.SelectedFavoriteSymbols = lstFavorite.SelectedItems;
            var symbols = _symbols.SelectedSymbols;
            if (symbols.Count == 0)
            {
                MessageBox.Show(this, "Please select a symbol.");
                return;
            }

            int interval;
            int bars;
            if (!int.TryParse(txtInterval.Text, out interval) || interval < 1 ||
                !int.TryParse(txtBars.Text, out bars) || bars < 1)
            {
                MessageBox.Show(this, "Time frame and bars must be whole numbers above 0.");
                return;
            }

            if (!Core.MainWindow.ValidateChartsCount(symbols.Count))
                return;

            var templateInfo = (ITemplateInfo)cbTemplate.SelectedItem;
            if (templateInfo != null)
                LastSelectedUserTemplate = templateInfo.Name;

            var periodicity = (EPeriodicity)cbPeriodicity.SelectedItem;
            foreach (var symbol in symbols)
            {
                var selection = new ChartSelection
                                    {
                                        Symbol = symbol.Name,
                                        Interval = interval,
                                        Periodicity = periodicity,
                                        BarsAmount = bars
                                    };
                // Each chart gets its own copy of the template.
                var template = templateInfo != null ? Core.DefaultTemplateManager.GetTemplate(templateInfo) : null;
                var chart = new ucChart(Core, selection, template);
                Core.MainWindow.AddChart(chart, string.Format("{0} - {1} - {2}", selection.Symbol, selection.Interval, selection.Periodicity));
            }

            DialogResult = true;
        }
    }
}
