/*
 * Code-behind for a WPF window that adds no behaviour beyond loading its XAML markup.
 */
using System.Windows;

namespace LORRIRIA.Chart.NeuralNetwork
{
    /// <summary>
    /// Interaction logic for wndNeuralNetworkProcessingProgress.xaml
    /// </summary>
    public partial class wndNeuralNetworkProcessingProgress : Window
    {
        public wndNeuralNetworkProcessingProgress()
        {
            // Loads the window's markup; without this call the window opens empty.
            InitializeComponent();
        }
    }
}
