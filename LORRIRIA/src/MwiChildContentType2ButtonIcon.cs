/*
 * Converts an MWI child window into the icon image for its button by checking the runtime type of
 * its Content. Each known content type maps to one image in the resources assembly. Anything else
 * gets the generic window image, and the conversion works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using LORRIRIA.Chart;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.Journal;
using LORRIRIA.MwiWindows;
using LORRIRIA.WebkitBrowser;
using LORRIRIA.Windows;

namespace LORRIRIA
{
  public class MwiChildContentType2ButtonIcon : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Values that are not an MwiChild, including null, produce no icon.
      var mwiChild = value as MwiChild;
      if (mwiChild == null)
      {
        return null;
      }
      try
      {
        // Default image, kept when Content matches none of the type checks below, including when
        // Content is null.
        var icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_MwiWindow.png");
        // The checks run in order and the first match wins. A content object that passes more than
        // one is check gets the image of the earliest branch.
        if (mwiChild.Content is ucChart)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Chart.png");
        }
        else if (mwiChild.Content is MarketWatchView)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_MarketInfoSimple.png");
        }
        else if (mwiChild.Content is ucMarketRatesAdvanced)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_MarketInfoAdvanced.png");
        }
        else if (mwiChild.Content is ucOpenOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Orders.png");
        }
        else if (mwiChild.Content is ucPFActualOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Orders.png");
        }
        else if (mwiChild.Content is ucPFOrderHistory)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Orders.png");
        }
        else if (mwiChild.Content is ucPendingOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_PendingIcons.png");
        }
        else if (mwiChild.Content is ucClosedOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ClosedOrders.png");
        }
        else if (mwiChild.Content is ucAccountInfo)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Account.png");
        }
        else if (mwiChild.Content is ucWebBrowser)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_WebBrowser.png");
        }
        else if (mwiChild.Content is ucJournal)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Journal.png");
        }
        else if (mwiChild.Content is ucOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Orders.png");
        }
        else if (mwiChild.Content is ucBasketOrders)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Cash.png");
        }
        else if (mwiChild.Content is ucNewPosition)
        {
          icon = new Uri("pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Trade.png");
        }

        // Building the BitmapImage from a pack URI can throw, for example if the resource cannot
        // be found. The catch turns that into a null result.
        return new BitmapImage(icon);
      }
      catch (Exception)
      {
        return null;
      }
    }


    /// <summary>
    /// Only one-way bindings are supported, because any call back throws.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
