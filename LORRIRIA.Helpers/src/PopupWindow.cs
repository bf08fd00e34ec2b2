using System.ComponentModel;
using System.Windows;

namespace LORRIRIA
{
  /// <summary>
  /// A pop-up window that is shown and hidden through its PopupManager, which stacks the pop-ups
  /// down the screen. Closing only hides it until IsClosing is set, so it can be shown again.
  /// </summary>
  public class PopupWindow : Window, IPopupWindow
  {
    public bool IsShown
    {
      get { return Visibility == Visibility.Visible; }
      set
      {
        if (IsShown == value)
          return;
        if (value)
          Manager.ShowPopup(this);
        else
          Manager.HidePopup(this);
      }
    }

    public PopupManager Manager { get; set; }

    public bool IsClosing { get; set; }

    public new void Show()
    {
      IsShown = true;
    }

    public new void Hide()
    {
      IsShown = false;
    }

    /// <summary>
    /// The pop-ups' XAML wires their Closing event here.
    /// </summary>
    protected void PopupWindow_OnClosing(object sender, CancelEventArgs e)
    {
      if (IsClosing)
        return;
      e.Cancel = true;
      Hide();
    }
  }
}
