using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Shows a message as styled HTML, under its subject.
    /// </summary>
    public partial class wndSimpleHTMLVisualizer : Window
    {
        private readonly string _html;

        public wndSimpleHTMLVisualizer(string html, string subject)
        {
            InitializeComponent();
            Title = subject;
            _html = html;
        }

        private void WndSimpleHTMLVisualizer_OnLoaded(object sender, RoutedEventArgs e)
        {
            // NavigateToString refuses an empty document.
            browser.NavigateToString(string.IsNullOrEmpty(_html) ? " " : _html);
        }
    }
}
