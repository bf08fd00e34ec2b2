using System.Collections.Generic;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Application-wide registry of data studies: series from outside the chart that an indicator
    /// parameter may name, by name or by id.
    /// </summary>
    public static class LORRIRIAApp
    {
        private static readonly List<DataStudy> DataStudies = new List<DataStudy>();

        public static List<DataStudy> GetDataStudyList()
        {
            return DataStudies;
        }
    }

    public class DataStudy
    {
        public string Name { get; set; }

        public string Id { get; set; }
    }
}
