/*
 * Holds one chart's saved state as a serializable object: selection, template, menu template,
 * alert XML strings, two display flags and the chart type.
 */
using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    [Serializable]
    public class ChartWorkspace
    {
        public ChartSelection Selection { get; set; }
        public ChartTemplate Template { get; set; }
        public string MenuTemplate { get; set; }
        public string ChartIndicatorsAlertsXML { get; set; }
        public string ChartObjectAlertsXML { get; set; }
        public bool ShowOrdersInfo { get; set; }
        public bool ShowSpreadInfo { get; set; }
        public EChartType ChartType { get; set; }

        /// <summary>
        /// Starts with empty objects and strings rather than nulls; the flags and ChartType keep
        /// their defaults.
        /// </summary>
        public ChartWorkspace()
        {
            Selection = new ChartSelection();
            Template = new ChartTemplate();
            MenuTemplate = string.Empty;
            ChartIndicatorsAlertsXML = string.Empty;
            ChartObjectAlertsXML = string.Empty;
        }
    }
}
