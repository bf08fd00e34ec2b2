using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Views
{
	/// <summary>
	/// Interaction logic for SymbolsView.xaml
	/// </summary>
	public partial class SymbolsView : UserControl
	{
		/// <summary>
		/// Loads the XAML markup, which declares an empty control.
		/// </summary>
		public SymbolsView()
		{
			this.InitializeComponent();
		}
	}
}
