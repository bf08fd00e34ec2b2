/*
 * Holds a serializable snapshot of an indicator's display settings for saving a theme.
 * GetIndicatorState fills it from a custom indicator's wrapped indicator. For calculated
 * indicators it also records parameter values, periodicity, interval and line properties, and
 * recurses into twins, saving each as a nested item. The XML serializer skips Parameters, which
 * travels through SerializableParameters as an XmlParameters object instead. EnsurePanelExists is
 * a static helper that returns the chart panel at an index, adding panels when the chart has too
 * few.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Indicators;
using static ModulusFE.StockChartX_IndicatorsParameters;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// This class for serialize the indicator on save theme.
    /// </summary>
    [Serializable]
    public class IndicatorSaveItem
    {
        /// <summary>
        /// Name of the indicator
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Type of graph.
        /// </summary>
        public IndicatorDrawType DrawType { get; set; }
        /// <summary>
        /// Style of indicator  (only for Custom indicators)
        /// </summary>
        public IndicatorDisplayType  DisplayType { get; set; }
        public int CustomDrawTypeIndex { get; set; }
        public byte ShadePanelOpacity { get; set; }
        public byte FillAreaOpacity { get; set; }
        //SDZone Opacity
        public byte SDActiveZoneOpacity { get; set; }
        public byte SDExpiredZoneOpacity { get; set; }
        /// <summary>
        /// Indicator Title Type       
        /// </summary>
        public SeriesTitleType Titletype { get; set; }
        /// <summary>
        /// Indicator id
        /// </summary>
        public ModulusFE.IndicatorType IndicatorType { get; set; }
        /// <summary>
        /// index of panel where indicator is drawing     
        /// </summary>
        public int PanelIndex { get; set; }
        /// <summary>
        /// line color after save
        /// </summary>
        public System.Windows.Media.Color StrokeColor { get; set; }
        /// <summary>
        /// Demand color
        /// </summary>
        public System.Windows.Media.Color DemandColor { get; set; }
        /// <summary>
        /// Supply color
        /// </summary>
        public System.Windows.Media.Color SupplyColor { get; set; }
        /// <summary>
        /// line thickness after save
        /// </summary>
        public double StrokeThickness { get; set; }
        /// <summary>
        /// line pattern after save
        /// </summary>
        public LinePattern StrokePattern { get; set; }
        /// <summary>
        /// Show
        /// </summary>
        public bool Show { get; set; }
        /// <summary>
        /// DisplayIndicator
        /// </summary>
        public bool DisplayIndicator { get; set; }

        /// <summary>
        /// Indicator Parameters     
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<object> Parameters { get; set; }
        /// <summary>
        /// For XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Parameters", Type = typeof(XmlParameters))]
        public XmlParameters SerializableParameters
        {
            // Builds a new XmlParameters from the current Parameters on every read.
            get
            {
                var xmlParameters = new XmlParameters();
                xmlParameters.OnSerializing(this.Parameters);
                return xmlParameters;
            }
            set
            {
                // Replaces Parameters with the list rebuilt from the XML value.
                this.Parameters = value.OnDeserialized();
            }
        }

        /// <summary>
        /// periodicity
        /// </summary>
        public EPeriodicity? EPeriodicity { get; set; }

        /// <summary>
        /// actual interval value
        /// </summary>
        public int? Interval { get; set; }

        public bool RestoreNeeded { get; set; }

        /// <summary>
        /// Saved twin indicators, one nested item each, filled recursively by GetIndicatorState.
        /// </summary>
        public List<IndicatorSaveItem> Twins { get; set; }

        public List<IndicatorLineProperty> Lines { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so GetIndicatorState can append directly.
        /// RestoreNeeded, Show and DisplayIndicator default to true.
        /// </summary>
        public IndicatorSaveItem()
        {
            this.Parameters = new List<object>();
            this.Twins = new List<IndicatorSaveItem>();
            this.Lines = new List<IndicatorLineProperty>();
            this.RestoreNeeded = true;
            this.Show = true;
            this.DisplayIndicator = true;
        }

        /// <param name="customIndicator"></param>
        public void GetIndicatorState(LORRIRIA.Indicators.CustomIndicator customIndicator)
        {
            // Appends to Parameters, Twins and Lines rather than replacing them, so this is meant
            // for a freshly built item; a second call on the same item would repeat entries.
            Indicator indicator = customIndicator.WrappedIndicator;

            this.Name = customIndicator.Name;
            this.DrawType = customIndicator.WrappedIndicator.DrawType;
            this.DisplayType = customIndicator.WrappedIndicator.DisplayType;
            this.CustomDrawTypeIndex = customIndicator.WrappedIndicator.CustomDrawTypeIndex;
            this.ShadePanelOpacity = customIndicator.WrappedIndicator.ShadePanelOpacity;
            this.FillAreaOpacity = customIndicator.WrappedIndicator.FillAreaOpacity;
            this.Titletype = customIndicator.WrappedIndicator.TitleType;
            // UpColor and DownColor are checked for null before the cast; when either is null, the
            // saved color keeps its default.
            if (customIndicator.WrappedIndicator.UpColor != null)
                this.DemandColor = (System.Windows.Media.Color)customIndicator.WrappedIndicator.UpColor;
            if (customIndicator.WrappedIndicator.DownColor != null)
                this.SupplyColor = (System.Windows.Media.Color)customIndicator.WrappedIndicator.DownColor;
            // The zone opacities reuse the indicator's own values: the active zone takes Opacity
            // cast to byte, and the expired zone takes the same FillAreaOpacity saved above.
            this.SDActiveZoneOpacity = (byte)customIndicator.WrappedIndicator.Opacity;
            this.SDExpiredZoneOpacity = customIndicator.WrappedIndicator.FillAreaOpacity;
            // A fixed type is written for every indicator and is replaced below only when the
            // indicator is a calculated one.
            this.IndicatorType = (ModulusFE.IndicatorType)94;
            this.PanelIndex = indicator.Panel.Index;
            this.StrokeColor = indicator.StrokeColor;
            this.StrokePattern = indicator.StrokePattern;
            this.StrokeThickness = indicator.StrokeThickness;
            this.Show = indicator.Visible;
            this.DisplayIndicator = indicator.DisplayIndicator;
            
            if (customIndicator is CustomCalculatedIndicator)
            {
                CustomCalculatedIndicator item = customIndicator as CustomCalculatedIndicator;
                this.IndicatorType = item.IndicatorType;
                // The number of values comes from the parameter definitions for the indicator's
                // type, and each value is read from the wrapped indicator by its position.
                List<IndicatorParameter> parameters = StockChartX_IndicatorsParameters.GetIndicatorParameters(item.IndicatorType);
                for (int i = 0; i < parameters.Count; i++)
                {
                    this.Parameters.Add(indicator.GetParameterValue(i));
                }

                this.EPeriodicity = item.Periodicity;
                this.Interval = item.Interval;

                // Each twin is saved into its own new item, so twins of twins nest the same way.
                foreach (LORRIRIA.Indicators.CustomIndicator internalID in item.Twins)
                {
                    IndicatorSaveItem savedTwin = new IndicatorSaveItem();
                    savedTwin.GetIndicatorState(internalID);
                    this.Twins.Add(savedTwin);
                }

                // A null line list leaves Lines empty.
                if (item.Lines != null)
                {
                    foreach (var line in item.Lines)
                    {
                        this.Lines.Add(new IndicatorLineProperty(line));
                    }
                }
            }
            
        }

        /// <param name="chart"></param>
        /// <param name="panelIndex"></param>
        /// <returns></returns>
        public static ChartPanel EnsurePanelExists(IChart chart, int panelIndex)
        {
            ChartPanel returnPanel = null;

            // Adds panels from the current count up to panelIndex inclusive. Example: with 2
            // panels and panelIndex 4, it adds three (i = 2, 3, 4) and returns the last one added.
            if (panelIndex >= chart.PanelsCount)
            {
                for (int i = chart.PanelsCount; i <= panelIndex; i++)
                {
                    returnPanel = chart.AddChartPanel();
                    // Each new panel takes the first panel's background. A null return from
                    // AddChartPanel is skipped here and may be what the method returns.
                    if (returnPanel != null && chart.PanelsCount > 0)
                        returnPanel.Background = chart.PanelsCollection.First().Background;
                }
            }
            else
            {
                // When the index is already in range, the existing panel is returned and nothing
                // is added.
                returnPanel = chart.GetPanelByIndex(panelIndex);
            }

            return returnPanel;

        } 
    }
}
