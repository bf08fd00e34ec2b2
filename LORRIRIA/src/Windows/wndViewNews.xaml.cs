using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Shows a message as plain text, under its subject.
    /// </summary>
    public partial class wndViewNews : Window
    {
        public wndViewNews(string text, string subject)
        {
            InitializeComponent();
            Title = subject;
            tbText.Text = text;
        }
    }
}
