using System.Windows.Controls;

namespace LORRIRIA.Views
{
	/// <summary>
	/// Interaction logic for BrokerSymbolsView.xaml
	/// </summary>
	public partial class BrokerSymbolsView : UserControl
	{
		/// <summary>
		/// Loads the XAML markup, which declares an empty control.
		/// </summary>
		public BrokerSymbolsView()
		{
			this.InitializeComponent();
		}
	}
}
