/*
 * Describes one saved chart: its template, symbol, interval, periodicity, bar count, display flags
 * and alert XML. GetStockChartSettings fills the template and the gap and time zone values from a
 * live chart. The static GetChartBars reads the chart's OHLCV series into plain bar records.
 */
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using ModulusFE;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#nullable disable
namespace LORRIRIA.Chart
{
  [Serializable]
  public class ChartSaveItem
  {
    public ChartTemplate ChartTemplate { get; set; }

    /// <summary>
    /// Version is written to XML as an XmlVersion element.
    /// </summary>
    [XmlElement(typeof (XmlVersion))]
    public Version Version { get; set; }

    public string Symbol { get; set; }

    public int Interval { get; set; }

    public EPeriodicity Periodicity { get; set; }

    public int BarsAmount { get; set; }

    public bool Gap { get; set; }

    public string chartTimeZoneInfo { get; set; }

    public string ChartIndicatorsAlertsXML { get; set; }

    public string ChartObjectAlertsXML { get; set; }

    public bool ShowOrdersInfo { get; set; }

    public bool ShowSpreadInfo { get; set; }

    public EChartType ChartType { get; set; }

    public ChartSaveItem()
    {
      // Alert XML starts empty, so a new item has no alerts rather than null strings.
      this.Version = ucChart.CurrentVersion;
      this.ChartIndicatorsAlertsXML = string.Empty;
      this.ChartObjectAlertsXML = string.Empty;
    }

    public void GetStockChartSettings(
      IChart stockChartX,
      List<CustomCalculatedIndicator> indicators,
      RestoreSettings settings)
    {
      // A new template replaces any earlier one on each call, stamped with the current version.
      this.ChartTemplate = new ChartTemplate()
      {
        Version = ucChart.CurrentVersion
      };
      this.ChartTemplate.GetStockChartTemplate(ChartTemplateItems.All, stockChartX, indicators, settings, null);
      this.Gap = settings.IsGap;
      this.chartTimeZoneInfo = settings.chartTimeZoneInfo;
    }

    /// <summary>
    /// The bar count comes from the Open series. High, Low, Close and Volume are read at the same
    /// indexes, so each must hold at least as many values.
    /// </summary>
    public static List<BarData> GetChartBars(StockChartX stockChartX)
    {
      double?[] array1 = stockChartX[SeriesTypeOHLC.Open].AllValues.ToArray<double?>();
      double?[] array2 = stockChartX[SeriesTypeOHLC.High].AllValues.ToArray<double?>();
      double?[] array3 = stockChartX[SeriesTypeOHLC.Low].AllValues.ToArray<double?>();
      double?[] array4 = stockChartX[SeriesTypeOHLC.Close].AllValues.ToArray<double?>();
      double?[] array5 = stockChartX[SeriesTypeOHLC.Volume].AllValues.ToArray<double?>();
      List<BarData> chartBars = new List<BarData>();
      for (int index = 0; index < array1.Length; ++index)
      {
        List<BarData> barDataList = chartBars;
        BarData barData = new BarData();
        DateTime? timestampByIndex = stockChartX.GetTimestampByIndex(index);
        // A bar with no timestamp gets DateTime.MinValue, and each missing price or volume below
        // becomes 0.
        barData.Date = timestampByIndex.HasValue ? timestampByIndex.GetValueOrDefault() : DateTime.MinValue;
        double? nullable = array1[index];
        barData.Open = nullable.HasValue ? nullable.GetValueOrDefault() : 0.0;
        nullable = array2[index];
        barData.High = nullable.HasValue ? nullable.GetValueOrDefault() : 0.0;
        nullable = array3[index];
        barData.Low = nullable.HasValue ? nullable.GetValueOrDefault() : 0.0;
        nullable = array4[index];
        barData.Close = nullable.HasValue ? nullable.GetValueOrDefault() : 0.0;
        nullable = array5[index];
        barData.Volume = nullable.HasValue ? nullable.GetValueOrDefault() : 0.0;
        barDataList.Add(barData);
      }
      return chartBars;
    }
  }
}
