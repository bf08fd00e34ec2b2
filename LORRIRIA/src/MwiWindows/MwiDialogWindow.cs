using System.Windows;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Modal window showing content that normally lives in a child window.
    /// </summary>
    public class MwiDialogWindow : Window
    {
        public MwiDialogWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public object ChildContent
        {
            get { return Content; }
            set { Content = value; }
        }
    }
}
