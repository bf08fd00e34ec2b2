/*
 * Holds the MPDSettings and SSLSettings groups, which a property grid shows as "Renko Settings"
 * and "Line Break Settings". Clone copies both groups through their own Clone methods.
 * AreCurrentApplicableSettingsChanged compares another instance with this one, looking only at the
 * group the current chart type uses.
 */
using LORRIRIA.Interfaces;
using LORRIRIA.PropertyGrid;
using System.ComponentModel;

namespace LORRIRIA.Chart
{
    public class PriceStyleSettings
    {
        /// <summary>
        /// Both groups are created here, so Clone and the comparison can read them without null
        /// checks.
        /// </summary>
        public PriceStyleSettings()
        {
            MPDSettings = new MPDSettings();
            SSLSettings = new SSLSettings();
        }

        [DisplayName("Renko Settings")]
        [AggregateObject, Category("Renko Settings")]
        public MPDSettings MPDSettings { get; set; }  
        [DisplayName("Line Break Settings")]
        [AggregateObject, Category("Line Break Settings")]
        public SSLSettings SSLSettings { get; set; }

        public PriceStyleSettings Clone()
        {
            return new PriceStyleSettings() { MPDSettings = this.MPDSettings.Clone(), SSLSettings = this.SSLSettings.Clone() };
        }

        public bool AreCurrentApplicableSettingsChanged(PriceStyleSettings newPriceStyleSettings, EChartType currentChartType)
        {
            // A null argument, or a chart type other than MPD or SSL, reports no change.
            if (newPriceStyleSettings != null)
            {
                if (currentChartType == EChartType.MPD)
                {
                    if (newPriceStyleSettings.MPDSettings.SelectedRenkoStyle != this.MPDSettings.SelectedRenkoStyle)
                        return true;

                    // The box size matters only for Fixed style, and the ATR length only for
                    // ATR style, so a change to an unused value is ignored.
                    if (newPriceStyleSettings.MPDSettings.SelectedRenkoStyle == RenkoStyle.Fixed &&
                        newPriceStyleSettings.MPDSettings.BoxSize != this.MPDSettings.BoxSize)
                        return true;

                    if (newPriceStyleSettings.MPDSettings.SelectedRenkoStyle == RenkoStyle.ATR &&
                        newPriceStyleSettings.MPDSettings.ATRLength != this.MPDSettings.ATRLength)
                        return true;
                }
                else if (currentChartType == EChartType.SSL)
                {
                    // Line break charts depend only on NumberOfLines.
                    if (newPriceStyleSettings.SSLSettings.NumberOfLines != this.SSLSettings.NumberOfLines)
                        return true;
                }
                
            }

            return false;
        }

    }
}
