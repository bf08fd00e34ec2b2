using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.CompareSymbolsManager
{
    /// <summary>
    /// Picks the symbols compared on a chart.
    /// </summary>
    public partial class wndCompareSymbols : Window
    {
        public wndCompareSymbols(IEnumerable<Symbol> symbols, ICollection<string> compared)
        {
            InitializeComponent();
            var list = symbols.ToList();
            lstSymbols.ItemsSource = list;
            foreach (var symbol in list.Where(s => compared.Contains(s.Name)))
            {
                lstSymbols.SelectedItems.Add(symbol);
            }
        }

        public List<string> SelectedSymbols
        {
            get { return lstSymbols.SelectedItems.Cast<Symbol>().Select(s => s.Name).ToList(); }
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
