using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// One row of the trading ranges list: a time, day or price range and the group it is shown
    /// under.
    /// </summary>
    public class RangeItem
    {
        public AtsRange Range { get; set; }

        public string Description { get; set; }

        public string Title { get; set; }
    }
}
