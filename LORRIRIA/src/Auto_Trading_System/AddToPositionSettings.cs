using System;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Used with EntryFrequency.AddToPosition: once the system's position has moved Distance pips
    /// in its favour, Size more is bought or sold at the market.
    /// </summary>
    [Serializable]
    public class AddToPositionSettings
    {
        public double Distance { get; set; }

        public double Size { get; set; }

        public AddToPositionSizeUnits SizeUnit { get; set; }

        public AddToPositionSettings()
        {
            Distance = 10;
            Size = 0.1;
        }
    }
}
