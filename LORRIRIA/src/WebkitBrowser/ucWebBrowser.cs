using System;
using System.Windows.Controls;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.WebkitBrowser
{
    /// <summary>
    /// A web page in a child window, shown by the system's browser control. Its saved state is
    /// the address of the page, so a workspace opens the page again.
    /// </summary>
    public class ucWebBrowser : UserControl, IMwiChildContent
    {
        private readonly string _url;
        private readonly WebBrowser _browser;

        public ucWebBrowser(string url)
        {
            _url = url;
            _browser = new WebBrowser();
            Content = _browser;
            _browser.Navigate(new Uri(url));
        }

        public MwiChild ParentWindow { get; set; }

        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return _url;
        }

        public bool OnClosing()
        {
            _browser.Dispose();
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }
    }
}
