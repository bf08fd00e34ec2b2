using System.Windows;

namespace LORRIRIA.Chart.NeuralNetwork
{
    /// <summary>
    /// Interaction logic for wndRunNeuralNetwork.xaml
    /// </summary>
    public partial class wndRunNeuralNetwork : Window
    {
        public wndRunNeuralNetwork()
        {
            // Creates the btnAdd, btnRemove and btnRemoveAll fields; must run before they are
            // used.
            InitializeComponent();
        }
    }
}
