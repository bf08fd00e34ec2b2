using System.ComponentModel;
using System.Windows.Controls;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, INotifyPropertyChanged, IIdleConsumer, IChartDataProvider, IAlertDataProvider, IBarsSource
    {

    }
}
