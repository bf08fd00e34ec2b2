/*
 * Hosts the market watch panel as an MWI child window: it builds its own view model, binds it as
 * DataContext, starts it once loaded and cleans it up on close; it saves and restores no state.
 */
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Classes;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// The market watch panel: the watched symbols' quotes from MarketWatchViewModel, which starts
    /// taking quotes once the view has loaded.
    /// </summary>
    public partial class MarketWatchView : UserControl, IMwiChildContent
    {
        private readonly MarketWatchViewModel _viewModel;

        public MarketWatchView(Core core)
        {
            InitializeComponent();
            _viewModel = new MarketWatchViewModel();
            DataContext = _viewModel;
        }

        public MwiChild ParentWindow { get; set; }

        private void MarketWatchView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs the view model's load command with a null parameter.
            _viewModel.ViewLoaded.Execute(null);
        }

        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        public bool OnClosing()
        {
            // The view model is cleaned up before the window goes, and closing is never refused.
            _viewModel.Cleanup();
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }
    }
}
