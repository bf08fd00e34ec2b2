/*
 * Keeps popup windows in a vertical column at a fixed left offset. Adding a popup to Popups sets
 * its Manager to this instance. ShowPopup and HidePopup re-queue themselves on the window's
 * dispatcher when called from another thread. Rebuild then walks down from YOffset, skipping each
 * visible popup that sits exactly at the current slot, and returns the first free top position.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LORRIRIA
{
  public class PopupManager
  {
    public double YOffset { get; set; }
    public double XOffset { get; set; }

    public ObservableCollection<IPopupWindow> Popups = new ObservableCollection<IPopupWindow>();

    public PopupManager()
    {
      YOffset = 3;
      XOffset = 3;
      Popups.CollectionChanged += PopupsOnCollectionChanged;
    }

    private void PopupsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // NewItems is null for Remove and Reset changes, so only Add and Replace assign a Manager.
      if (e.NewItems != null)
      {
        foreach (var popup in e.NewItems.Cast<IPopupWindow>())
        {
          popup.Manager = this;
        }
      }
    }

    internal void ShowPopup(IPopupWindow popup)
    {
      var window = popup as Window;
      if (window == null)
      {
        return;
      }
      if (!window.Dispatcher.CheckAccess())
      {
        // BeginInvoke queues the call without waiting, so ShowPopup can return before the window
        // is shown.
        window.Dispatcher.BeginInvoke((Action) (() =>
                                                {
          this.ShowPopup(popup);
                              }));
        return;
      }
      // Rebuild runs before Show, so the popup being shown is not yet visible and is not counted
      // as taking a slot.
      double newTopPosition = this.Rebuild();
      try
      {
        window.Top = newTopPosition;
        window.Left = this.XOffset;
        window.Show();
      }
      catch
      {
      }
    }

    internal void HidePopup(IPopupWindow popup)
    {
      var window = popup as Window;
      if (window == null)
      {
        return;
      }
      if (!window.Dispatcher.CheckAccess())
      {
        window.Dispatcher.BeginInvoke((Action)(() =>
        {
          this.HidePopup(popup);
        }));
        return;
      }

      window.Hide();
      // The returned position is discarded here, and popups left below the hidden one keep their
      // places.
      this.Rebuild();
    }

    private double Rebuild()
    {
      var visPopups = this.Popups.OfType<Window>()
          .Where(window => window.Visibility == Visibility.Visible).OrderBy(window => window.Top).ToList();

      double start = this.YOffset;
      while(true)
      {
        var replacement = visPopups
          .FirstOrDefault(window => window.Top.NearEquals(start) && window.Left.NearEquals(this.XOffset));
        if (replacement == null)
          break;
        // Example: with YOffset 3 and one visible popup of height 100 at Top 3, the next start is
        // 3 + 100 + 3 = 106.
        start = start + replacement.Height + this.YOffset;
      }
      return start;
    }
  }
}
