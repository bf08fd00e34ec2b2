using System.Linq;
using System.Windows;

namespace LORRIRIA.AppTemplate
{
    /// <summary>
    /// Edits the application layout: which side and bottom panels are shown and the windows their
    /// placeholders hold. The settings passed in are left as they are; Settings holds the edited
    /// copy once the dialog is confirmed.
    /// </summary>
    public partial class wndAppTemplate : Window
    {
        private readonly AppTemplateResoreSettings _settings;
        private readonly AppTemplatePanelViewModel _left;
        private readonly AppTemplatePanelViewModel _right;
        private readonly AppTemplatePanelViewModel _bottom;

        public wndAppTemplate(AppTemplateResoreSettings settings)
        {
            InitializeComponent();
            _settings = settings.Clone();
            _left = new AppTemplatePanelViewModel("Left", _settings.ShowLeftPnl, _settings.LftPlaceHolders);
            _right = new AppTemplatePanelViewModel("Right", _settings.ShowRightPnl, _settings.RghPlaceHolders);
            _bottom = new AppTemplatePanelViewModel("Bottom", _settings.ShowBtmPnl, _settings.BtmPlaceHolders);
            tcPanels.ItemsSource = new[] { _left, _right, _bottom };
            tcPanels.SelectedIndex = 0;
        }

        public AppTemplateResoreSettings Settings { get; private set; }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            _settings.ShowLeftPnl = _left.Show;
            _settings.ShowRightPnl = _right.Show;
            _settings.ShowBtmPnl = _bottom.Show;
            _settings.LftPlaceHolders = _left.PlaceHolders.ToList();
            _settings.RghPlaceHolders = _right.PlaceHolders.ToList();
            _settings.BtmPlaceHolders = _bottom.PlaceHolders.ToList();
            Settings = _settings;
            DialogResult = true;
        }
    }
}
