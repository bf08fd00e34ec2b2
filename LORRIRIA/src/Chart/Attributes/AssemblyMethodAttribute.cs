using System;

namespace LORRIRIA.Chart.Attributes.ChartSettingsAttribute
{
    /// <summary>
    /// What a marked chart method does to the chart when it runs.
    /// </summary>
    public enum AssemblyMethodType
    {
        /// <summary>
        /// The method reloads the chart's data and redraws it without rebuilding the chart.
        /// </summary>
        LightChartRedrawing
    }

    /// <summary>
    /// Marks a chart method with the kind of work it does to the chart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AssemblyMethodAttribute : Attribute
    {
        public AssemblyMethodAttribute(AssemblyMethodType type)
        {
            Type = type;
        }

        public AssemblyMethodType Type { get; private set; }
    }
}
